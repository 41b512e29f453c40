#!/usr/bin/env bash
# Sustituto de la PKI del banco: crea, si faltan, la clave y el certificado del banco
# (banco.key, banco.cer) y los del cliente (cliente.key, cliente.cer, cliente.pfx) con openssl.
# El sujeto del cliente lleva X509StoreName y X509StoreNameCuit del App.config de ejemplo.
# Uso: certificados.sh [carpeta] [clave-del-pfx]
set -euo pipefail
dir=${1:-datos/certificados}
pass=${2:-norderen}
mkdir -p "$dir"
cd "$dir"
if [ ! -f banco.key ] || [ ! -f banco.cer ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout banco.key -outform DER -out banco.cer \
    -subj "/C=AR/O=BANCO/CN=Banco Web Service" 2>/dev/null
fi
if [ ! -f cliente.pfx ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout cliente.key -out cliente.pem \
    -subj "/C=AR/O=EMPRESA SA/serialNumber=CUIT 20123456786/CN=EMPRESA SA ABCD12345678" 2>/dev/null
  openssl x509 -in cliente.pem -outform DER -out cliente.cer
  openssl pkcs12 -export -in cliente.pem -inkey cliente.key -out cliente.pfx -passout "pass:$pass" \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
  rm -f cliente.pem
fi
