#!/usr/bin/env bash
# Corre NordeRen contra el sustituto del banco (no es el servicio real): compila, crea los
# certificados si faltan y las carpetas del App.config, inicia el sustituto en localhost con la
# encripción del App.config, corre NordeRen.exe con los argumentos dados y detiene el sustituto.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build src/NordeRen.csproj -c Release -nologo -v q >/dev/null
dotnet build stubs/BancoSustituto/BancoSustituto.csproj -c Release -nologo -v q >/dev/null
config=src/bin/Release/net48/NordeRen.exe.config
valor() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$config"; }

certificados=$(dirname "$(valor Certificado)")
bash stubs/certificados.sh "$certificados" "$(valor ClaveCertificado)"
for clave in PathPublicacion PathMoverArchivoPublicacion PathRendicion PathMoverArchivoRendicion PathRechazos PathMoverArchivoRechazo PathLog; do
  mkdir -p "$(valor $clave)"
done
mkdir -p datos/banco/recibidos datos/banco/rendiciones datos/banco/rechazos

puerto=$(valor url | sed -E 's#^[a-z]+://[^:/]+:([0-9]+).*#\1#')
mono stubs/BancoSustituto/bin/Release/net48/BancoSustituto.exe puerto="$puerto" carpeta=datos/banco \
  claveBanco="$(dirname "$(valor certificadoBanco)")/banco.key" certificadoCliente="$certificados/cliente.cer" \
  encripta="$(valor encripta)" desencripcion_automatica="$(valor desencripcion_automatica)" > datos/banco/banco.log 2>&1 &
banco=$!
trap 'kill $banco 2>/dev/null' EXIT
for _ in $(seq 100); do
  (exec 3<>"/dev/tcp/localhost/$puerto") 2>/dev/null && break
  sleep 0.1
done

MONO_IOMAP=all mono src/bin/Release/net48/NordeRen.exe "$@"
