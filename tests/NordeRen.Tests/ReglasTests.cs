/*
 * Calls the signing, encryption, contingency and request-parsing helpers directly inside the test
 * process. Certificates are read from the relative certificados folder, and the client's key comes
 * through X509Class from the certificate store. Each test checks a round trip or a rejection: sign
 * and verify, seal and open, encrypt and decrypt in several formats, and the 46 response to text
 * that is not a request.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using NordeRen.RSABCHelper;
using Xunit;

namespace NordeRen.Tests
{
    /// <summary>
    /// Reglas de firma, encripción y validación, llamadas dentro del proceso con el App.config de las pruebas
    /// </summary>
    public class ReglasTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test method, so this call runs before every test.
        /// </summary>
        public ReglasTests()
        {
            Ejecucion.Certificados("certificados");
        }

        static X509Class Cliente()
        {
            // Builds the client from the certificate store with the CUIT 20123456786, the same
            // CUIT as the test files' headers.
            return new X509Class("CUIT 20123456786", "ABCD12345678", "20123456786", X509CertificateType.X509CertificateStore);
        }

        [Fact]
        public void FirmaConClavePrivadaSeVerificaConElCertificadoPublicoYRechazaOtroTexto()
        {
            X509Class cliente = Cliente();
            // The signature is the lowercase MD5 hash of the XML, encrypted with the client's
            // private key and written as hex.
            string firma = RSABCHelper.RSABCHelper.EncryptRSA(cliente, cliente.MD5HashCreate("<datos><archivo>a.txt</archivo></datos>").ToLower(), TypeKey.PrivateKey, StringType.Hex);

            X509Class publico = new X509Class("certificados/cliente.cer");
            // Decrypting with the public cliente.cer gives back the hash. MD5HashCompare then
            // accepts the same XML and rejects it with a.txt changed to b.txt.
            string hash = RSABCHelper.RSABCHelper.DecryptRSA(publico, firma, TypeKey.PublicKey, StringType.Hex);

            Assert.True(cliente.MD5HashCompare("<datos><archivo>a.txt</archivo></datos>", hash));
            Assert.False(cliente.MD5HashCompare("<datos><archivo>b.txt</archivo></datos>", hash));
        }

        [Fact]
        public void ClaveTripleDesSelladaConElCertificadoSoloLaAbreLaClavePrivada()
        {
            X509Class cliente = Cliente();
            // Seals the text with the client's public certificate.
            string sellada = RSABCHelper.RSABCHelper.EncryptRSA(new X509Class("certificados/cliente.cer"), "clave3des", TypeKey.PublicKey, StringType.Hex);

            Assert.Equal("clave3des", RSABCHelper.RSABCHelper.DecryptRSA(cliente, sellada, TypeKey.PrivateKey, StringType.Hex));
            // Only the client's private key opens it. Trying the bank's public certificate must
            // throw, and any exception type passes.
            Assert.ThrowsAny<System.Exception>(() => RSABCHelper.RSABCHelper.DecryptRSA(new X509Class("certificados/banco.cer"), sellada, TypeKey.PublicKey, StringType.Hex));
        }

        [Fact]
        public void RsaDescifraVariosBloquesTextoAsciiYLoCifradoConElConstructorDeSoloCertificado()
        {
            X509Class cliente = Cliente();
            // 600 ASCII bytes exceed what one block holds for RSA keys up to 4096 bits, so
            // decryption must join several blocks.
            string largo = new string('x', 600);
            // Encrypts through the RSA constructor that takes only a certificate, then decrypts
            // with the private key held by X509Class.
            string cifrado = new X509Application.RSA(new X509Certificate2("certificados/cliente.cer")).RSAEncrypt(Encoding.ASCII.GetBytes(largo), StringType.Hex, TypeKey.PublicKey);
            Assert.Equal(largo, cliente.RSADecrypt(cifrado, StringType.Hex, TypeKey.PrivateKey));

            // The same round trip in the other direction: private key in, public key out, with
            // ASCII output instead of hex.
            string ascii = cliente.RSAEncrypt(Encoding.ASCII.GetBytes("clave3des"), StringType.ASCII, TypeKey.PrivateKey);
            Assert.Equal("clave3des", new X509Class("certificados/cliente.cer").RSADecrypt(ascii, StringType.ASCII, TypeKey.PublicKey));
        }

        [Fact]
        public void ContingenciaGuardaElArchivoConSusLineasYAcentos()
        {
            // Writes the file in the working folder with accents and CRLF line ends. The request
            // names it by that relative path.
            File.WriteAllText("contingencia.txt", "Línea ñ\r\nSegunda\r\n");
            FileHelper.FileHelper.generarXmlContingencia("<pedido><archivo>contingencia.txt</archivo></pedido>");

            XmlDocument contingencia = new XmlDocument();
            contingencia.Load("contingencia.xml");
            // The archivo node must hold Base64 of the UTF-8 text with accents kept and each CRLF
            // turned into LF.
            Assert.Equal("Línea ñ\nSegunda\n", Encoding.UTF8.GetString(Convert.FromBase64String(contingencia.SelectSingleNode("//archivo").InnerText)));
        }

        [Fact]
        public void TripleDesIdaYVueltaYClaveErronea()
        {
            X509Class cliente = Cliente();
            byte[] datos = Encoding.ASCII.GetBytes("H20123456786 00101   0000100000\nT000000000012345");
            MemoryStream encriptado = new MemoryStream();
            // TripleDESEncrypt writes the ciphertext into the stream passed by ref and returns the
            // key string that the decrypt call needs.
            string clave = cliente.TripleDESEncrypt(new MemoryStream(datos), ref encriptado);

            MemoryStream desencriptado = new MemoryStream();
            Assert.True(cliente.TripleDESDecrypt(new MemoryStream(encriptado.ToArray()), ref desencriptado, clave));
            Assert.Equal(datos, desencriptado.ToArray());

            MemoryStream conOtraClave = new MemoryStream();
            // Eight zero bytes under an unrelated key make TripleDESDecrypt return false instead
            // of throwing.
            Assert.False(cliente.TripleDESDecrypt(new MemoryStream(new byte[8]), ref conOtraClave, "AAECAwQFBgcICQoLDA0ODxAREhMUFRYX"));
        }

        [Fact]
        public void ProcesarResponde46SiElTextoNoEsUnPedido()
        {
            // An unclosed pedido and a well-formed document whose root is respuesta both get code
            // 46.
            Assert.Contains("<codigo>46</codigo>", WS.Procesar("<pedido><funcion>1</funcion>", false));
            Assert.Contains("<codigo>46</codigo>", WS.Procesar("<respuesta><funcion>1</funcion></respuesta>", false));
        }
    }
}
