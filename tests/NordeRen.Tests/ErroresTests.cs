/*
 * Exercises the error paths of a full run. Each test builds an Ejecucion and sets options with
 * Set, then calls IniciarBanco and places input files with Archivo. Correr then returns the log
 * text. The tests check that text, whether anything reached the bank's recibidos folder, and
 * whether files stayed where they were put.
 */
using System.IO;
using Xunit;

namespace NordeRen.Tests
{
    /// <summary>
    /// Caminos de error de los trabajos, con NordeRen.exe contra el sustituto del banco
    /// </summary>
    public class ErroresTests
    {
        /// <summary>
        /// Sets BuscarRendiciones and BuscarRechazos to N and leaves every other option as
        /// Ejecucion starts it. A test can switch one back, as the certificate test does with
        /// BuscarRendiciones.
        /// </summary>
        static Ejecucion SoloEnvios()
        {
            Ejecucion ejecucion = new Ejecucion();
            ejecucion.Set("BuscarRendiciones", "N");
            ejecucion.Set("BuscarRechazos", "N");
            return ejecucion;
        }

        [Fact]
        public void ArchivoVacioCuitErroneoOLineaVaciaNoSeEnvian()
        {
            using (Ejecucion ejecucion = SoloEnvios())
            {
                ejecucion.IniciarBanco();
                ejecucion.Archivo("datos/publicacion/vacio.txt", "");
                // Changes the last digit of the header CUIT 20123456786 to X, so the CUIT reported
                // in the log is 2012345678X.
                ejecucion.Archivo("datos/publicacion/malcuit.txt", TrabajosTests.Cobranzas.Replace("H20123456786", "H2012345678X"));
                // Appends one more CRLF, so the file ends in an empty line.
                ejecucion.Archivo("datos/publicacion/lineavacia.txt", TrabajosTests.Cobranzas + "\r\n");

                string log = ejecucion.Correr();

                Assert.Contains("esta vacío", log);
                Assert.Contains("Error en CUIT 2012345678X", log);
                Assert.Contains("Error en el archivo lineavacia.txt", log);
                Assert.Contains("Fin del proceso", log);
                // With no recibidos folder at the bank, none of the three files was delivered.
                Assert.False(Directory.Exists(Path.Combine(ejecucion.Banco, "recibidos")));
                // The file with the bad CUIT stays in publicacion and is not moved.
                Assert.True(File.Exists(ejecucion.Ruta("datos/publicacion/malcuit.txt")));
            }
        }

        [Fact]
        public void CertificadoDelClienteInexistenteResponde125SinEnviar()
        {
            using (Ejecucion ejecucion = SoloEnvios())
            {
                // Points Certificado at a path under the run folder where no file is ever written.
                ejecucion.Set("Certificado", ejecucion.Ruta("noexiste.pfx"));
                // Turns the rendiciones job back on so the check below covers it too: the
                // rendicion placed at the bank must not be downloaded.
                ejecucion.Set("BuscarRendiciones", "S");
                ejecucion.IniciarBanco();
                ejecucion.Archivo("datos/publicacion/cobranzas.txt", TrabajosTests.Cobranzas);
                ejecucion.Archivo("banco/rendiciones/001/RND_C_1.txt", "rendicion\n");

                string log = ejecucion.Correr();

                // In .NET the dot in the pattern does not match a newline, so code 125, the file
                // name and the closing tag must all be on one line of the log.
                Assert.Matches("<codigo>125</codigo>.*noexiste\\.pfx.*</descripcion>", log);
                Assert.Contains("Mensaje del servidor: Certificado del cliente no encontrado", log);
                Assert.False(Directory.Exists(Path.Combine(ejecucion.Banco, "recibidos")));
                Assert.False(File.Exists(ejecucion.Ruta("datos/rendiciones/RND_C_1.txt")));
            }
        }

        [Fact]
        public void DesencripcionAutomaticaSinEncriptaResponde121()
        {
            using (Ejecucion ejecucion = SoloEnvios())
            {
                // Turns on desencripcion_automatica while encripta stays as Ejecucion starts it.
                ejecucion.Set("desencripcion_automatica", "true");
                ejecucion.IniciarBanco();
                ejecucion.Archivo("datos/publicacion/cobranzas.txt", TrabajosTests.Cobranzas);

                string log = ejecucion.Correr();

                Assert.Contains("Respuesta : 121", log);
                Assert.False(Directory.Exists(Path.Combine(ejecucion.Banco, "recibidos")));
            }
        }

        [Fact]
        public void RespuestaFirmadaConOtraClaveDeBancoNoSeDescarga()
        {
            // Uses a plain Ejecucion instead of SoloEnvios, so BuscarRendiciones keeps its
            // starting value while publication and rechazos are off.
            using (Ejecucion ejecucion = new Ejecucion())
            {
                ejecucion.Set("ProcesarPublicacion", "N");
                ejecucion.Set("BuscarRechazos", "N");
                // Starts the bank with the banco.key from the otro-banco certificates, so its
                // responses are signed with a key the client does not expect.
                ejecucion.IniciarBanco(Ejecucion.Certificados("otro-banco") + "/banco.key");
                ejecucion.Archivo("banco/rendiciones/001/RND_C_1.txt", "rendicion\n");

                // The middle part of C-001-01 matches the 001 folder the rendicion was placed in.
                string log = ejecucion.Correr("C-001-01");

                Assert.Contains("Mensaje del servidor:", log);
                Assert.DoesNotContain("Se descargó el archivo", log);
                Assert.False(File.Exists(ejecucion.Ruta("datos/rendiciones/RND_C_1.txt")));
            }
        }
    }
}
