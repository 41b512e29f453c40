using System.IO;
using Xunit;

namespace NordeRen.Tests
{
    /// <summary>
    /// Los tres trabajos de Program.Main, con NordeRen.exe contra el sustituto del banco
    /// </summary>
    public class TrabajosTests
    {
        /// <summary>
        /// Cobranzas has a header with CUIT 20123456786, one D line (159 zeros and then the amount
        /// 000000000012345) and a T line repeating that amount with a count of 0000001. The sent
        /// request must therefore carry importevto1 12345 and cant_reg 1. Lines end in CRLF, and
        /// the bank receives them with LF.
        /// </summary>
        public static readonly string Cobranzas = "H20123456786 00101   0000100000\r\n"
            + "D" + "".PadLeft(159, '0') + "000000000012345\r\n"
            + "T000000000012345000000000012345" + "0000001\r\n";
        /// <summary>
        /// Pagos has a header with 20401 in place of the 00101 of Cobranzas, and one D line.
        /// </summary>
        public static readonly string Pagos = "H20123456786 20401   00002\r\nD0001\r\n";

        /// <summary>
        /// Sets the switches before IniciarBanco and returns the started run. The caller's using
        /// block disposes it.
        /// </summary>
        static Ejecucion Trabajos(string publicacion, string rendiciones, string rechazos, string encripta, string desencripcion)
        {
            Ejecucion ejecucion = new Ejecucion();
            ejecucion.Set("ProcesarPublicacion", publicacion);
            ejecucion.Set("BuscarRendiciones", rendiciones);
            ejecucion.Set("BuscarRechazos", rechazos);
            ejecucion.Set("encripta", encripta);
            ejecucion.Set("desencripcion_automatica", desencripcion);
            ejecucion.IniciarBanco();
            return ejecucion;
        }

        /// <summary>
        /// Archivo ya procesado de hace 10 días: bajo Mono su fecha de creación sigue a la de modificación
        /// </summary>
        static void Viejo(Ejecucion ejecucion, string relativa)
        {
            ejecucion.Archivo(relativa, "procesado\n");
            // Backdates only the write time, by ten days from today. The tests expect such a file
            // moved into a procesadas or procesados folder.
            File.SetLastWriteTime(ejecucion.Ruta(relativa), System.DateTime.Today.AddDays(-10));
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void EnviosDeCobranzasYPagosLleganFirmadosAlBancoYSeMueven(string encripta)
        {
            // Runs once with encripta false and once with true. Only the publication job is on.
            using (Ejecucion ejecucion = Trabajos("S", "N", "N", encripta, "false"))
            {
                ejecucion.Archivo("datos/publicacion/cobranzas.txt", TrabajosTests.Cobranzas);
                ejecucion.Archivo("datos/publicacion/pagos.txt", TrabajosTests.Pagos);
                // A name containing &, a character that XML text must escape. The bank must still
                // receive it under the same name.
                ejecucion.Archivo("datos/publicacion/pagos&otros.txt", TrabajosTests.Pagos);

                ejecucion.Correr();

                // The bank's copy equals Cobranzas with every CRLF replaced by LF.
                Assert.Equal(TrabajosTests.Cobranzas.Replace("\r\n", "\n"), File.ReadAllText(Path.Combine(ejecucion.Banco, "recibidos", "cobranzas.txt")));
                Assert.True(File.Exists(Path.Combine(ejecucion.Banco, "recibidos", "pagos&otros.txt")));
                Assert.Equal(TrabajosTests.Pagos.Replace("\r\n", "\n"), File.ReadAllText(Path.Combine(ejecucion.Banco, "recibidos", "pagos.txt")));
                // enviados holds the XML request built for cobranzas.txt. The sent pagos.txt is
                // moved there and is gone from publicacion.
                string pedido = File.ReadAllText(ejecucion.Ruta("datos/publicacion/enviados/cobranzas.xml"));
                Assert.Contains("<importevto1>12345</importevto1>", pedido);
                Assert.Contains("<cant_reg>1</cant_reg>", pedido);
                Assert.True(File.Exists(ejecucion.Ruta("datos/publicacion/enviados/pagos.txt")));
                Assert.False(File.Exists(ejecucion.Ruta("datos/publicacion/pagos.txt")));
                // Reads the first file found in datos/log, which must record the send.
                Assert.Contains("Archivo enviado.", File.ReadAllText(Directory.GetFiles(ejecucion.Ruta("datos/log"))[0]));
            }
        }

        [Theory]
        [InlineData("false", "false")]
        [InlineData("true", "false")]
        [InlineData("true", "true")]
        public void RendicionesSeDescarganVerificadasNoSeBajanDosVecesYLasViejasSeMueven(string encripta, string desencripcion)
        {
            // Only rendiciones on. The three cases cover no encryption, encryption alone, and
            // encryption with automatic decryption.
            using (Ejecucion ejecucion = Trabajos("N", "S", "N", encripta, desencripcion))
            {
                // The folders 001204 and 001 match the middle parts of the P-001204-01 and
                // C-001-01 arguments passed to Correr.
                ejecucion.Archivo("banco/rendiciones/001204/RND_P_1.txt", "rendicion de pagos\n");
                ejecucion.Archivo("banco/rendiciones/001/RND_C_1.txt", "rendicion de cobranzas\n");
                // RND_C_0 is at the bank, already in the local procesadas folder and ten days old.
                // The log must say it is already available, and it must not be downloaded again.
                ejecucion.Archivo("banco/rendiciones/001/RND_C_0.txt", "ya bajada\n");
                ejecucion.Archivo("datos/rendiciones/procesadas/RND_C_0.txt", "ya bajada\n");
                File.SetLastWriteTime(ejecucion.Ruta("banco/rendiciones/001/RND_C_0.txt"), System.DateTime.Today.AddDays(-10));
                // Sixty days old at the bank: it must not be downloaded.
                ejecucion.Archivo("banco/rendiciones/001/RND_C_VIEJA.txt", "fuera de rango\n");
                File.SetLastWriteTime(ejecucion.Ruta("banco/rendiciones/001/RND_C_VIEJA.txt"), System.DateTime.Today.AddDays(-60));

                Viejo(ejecucion, "datos/rendiciones/RND_P_0.txt");

                string log = ejecucion.Correr("P-001204-01", "C-001-01");

                Assert.True(File.Exists(ejecucion.Ruta("datos/rendiciones/procesadas/RND_P_0.txt")));

                Assert.Equal("rendicion de pagos\n", File.ReadAllText(ejecucion.Ruta("datos/rendiciones/RND_P_1.txt")));
                Assert.Equal("rendicion de cobranzas\n", File.ReadAllText(ejecucion.Ruta("datos/rendiciones/RND_C_1.txt")));
                Assert.Contains("El archivo de rendición \"RND_C_0.txt\", ya está disponible", log);
                Assert.False(File.Exists(ejecucion.Ruta("datos/rendiciones/RND_C_0.txt")));
                Assert.False(File.Exists(ejecucion.Ruta("datos/rendiciones/RND_C_VIEJA.txt")));
            }
        }

        [Fact]
        public void RechazosDeCadaEnvioSeDescarganDespuesDelEnvioYLosViejosSeMueven()
        {
            // Publication and rechazos on, without encryption, so rejections are fetched in the
            // same run as the two sends.
            using (Ejecucion ejecucion = Trabajos("S", "N", "S", "false", "false"))
            {
                ejecucion.Archivo("datos/publicacion/cobranzas.txt", TrabajosTests.Cobranzas);
                ejecucion.Archivo("datos/publicacion/pagos.txt", TrabajosTests.Pagos);
                // One rejection per folder, C for the cobranzas file and P for pagos, both
                // expected in datos/rechazos after the run.
                ejecucion.Archivo("banco/rechazos/00001/RCH_C_00001.txt", "rechazo de cobranzas\n");
                ejecucion.Archivo("banco/rechazos/00002/RCH_P_00002.txt", "rechazo de pagos\n");
                Viejo(ejecucion, "datos/rechazos/RCH_C_00000.txt");

                ejecucion.Correr();

                Assert.True(File.Exists(ejecucion.Ruta("datos/rechazos/procesados/RCH_C_00000.txt")));

                Assert.Equal("rechazo de cobranzas\n", File.ReadAllText(ejecucion.Ruta("datos/rechazos/RCH_C_00001.txt")));
                Assert.Equal("rechazo de pagos\n", File.ReadAllText(ejecucion.Ruta("datos/rechazos/RCH_P_00002.txt")));
            }
        }
    }
}
