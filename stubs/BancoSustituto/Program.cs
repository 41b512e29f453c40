/*
 * Sustituto del Web Service del banco (Coordinador.procesarWS), NO es el servicio real: atiende en
 * localhost el pedido SOAP que arma CoordinadorService, recibe y verifica los envíos y entrega las
 * rendiciones y los rechazos que encuentra en su carpeta, firmando sus respuestas con la clave del
 * banco. Carpeta: recibidos/, rendiciones/<codproducto>/ y rechazos/<nroEnvio>/.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Ionic.Zip;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.X509;

namespace BancoSustituto
{
    static class Program
    {
        static string[] argumentos;
        static string carpeta;
        static bool encripta;
        static bool desencripcionAutomatica;
        static AsymmetricKeyParameter claveBanco;
        static AsymmetricKeyParameter publicaCliente;

        /// <summary>
        /// Un argumento clave=valor pisa la clave del App.config
        /// </summary>
        static string Setting(string clave)
        {
            foreach (string arg in argumentos)
            {
                if (arg.StartsWith(clave + "="))
                    return arg.Substring(clave.Length + 1);
            }
            return ConfigurationManager.AppSettings[clave];
        }

        static void Main(string[] args)
        {
            argumentos = args;
            carpeta = Setting("carpeta");
            encripta = bool.Parse(Setting("encripta"));
            desencripcionAutomatica = bool.Parse(Setting("desencripcion_automatica"));
            using (StreamReader lector = new StreamReader(Setting("claveBanco")))
            {
                object pem = new PemReader(lector).ReadObject();
                claveBanco = pem is AsymmetricCipherKeyPair ? ((AsymmetricCipherKeyPair)pem).Private : (AsymmetricKeyParameter)pem;
            }
            publicaCliente = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Setting("certificadoCliente"))).GetPublicKey();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + Setting("puerto") + "/");
            listener.Start();
            Console.WriteLine("Banco sustituto escuchando en http://localhost:" + Setting("puerto") + "/");
            while (true)
            {
                HttpListenerContext contexto = listener.GetContext();
                try
                {
                    Atender(contexto);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + e);
                    contexto.Response.StatusCode = 500;
                    contexto.Response.Close();
                }
            }
        }

        static void Atender(HttpListenerContext contexto)
        {
            XmlDocument soap = new XmlDocument();
            soap.XmlResolver = null;
            soap.Load(contexto.Request.InputStream);
            XmlNode anexo = soap.GetElementsByTagName("anexo").Item(0);
            XmlDocument pedido = new XmlDocument();
            pedido.XmlResolver = null;
            pedido.LoadXml(soap.GetElementsByTagName("cadenaXml").Item(0).InnerText);

            string respuesta;
            try
            {
                respuesta = Responder(pedido, anexo == null ? new byte[0] : Convert.FromBase64String(anexo.InnerText));
            }
            catch (Exception e)
            {
                respuesta = Error("45", e.Message);
            }
            Console.WriteLine("Funcion " + Valor(pedido, "funcion") + " del modulo " + Valor(pedido, "moduloRioserv") + ": " + (respuesta.Length > 300 ? respuesta.Substring(0, 300) + "..." : respuesta));

            byte[] cuerpo = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                "<soap:Body soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                "<tns:procesarWSResponse xmlns:tns=\"http://tempuri.org/logicaws.Coordinador\">" +
                "<result xsi:type=\"xsd:string\">" + SecurityElement.Escape(respuesta) + "</result>" +
                "</tns:procesarWSResponse></soap:Body></soap:Envelope>");
            contexto.Response.ContentType = "text/xml; charset=utf-8";
            contexto.Response.ContentLength64 = cuerpo.Length;
            contexto.Response.OutputStream.Write(cuerpo, 0, cuerpo.Length);
            contexto.Response.Close();
        }

        /// <summary>
        /// moduloRioserv 001 es cobranzas (C) y 002 pagos (P); cada uno numera sus funciones
        /// </summary>
        static string Responder(XmlDocument pedido, byte[] anexo)
        {
            string modulo = Valor(pedido, "moduloRioserv");
            string funcion = Valor(pedido, "funcion");
            if (modulo != "001" && modulo != "002")
                return Error("46", "Modulo desconocido " + modulo);
            bool cobranzas = modulo == "001";

            if (funcion == "1")
                return RecibirEnvio(pedido, anexo);
            if (funcion == (cobranzas ? "6" : "5"))
                return ListarRendiciones(Path.Combine(carpeta, "rendiciones", Valor(pedido, "codproducto")), Valor(pedido, "fechaDesde"), Valor(pedido, "fechaHasta"));
            if (funcion == (cobranzas ? "5" : "4"))
                return ListarRechazos(Valor(pedido, "nroEnvio"));

            string archivo = Path.GetFileName(Valor(pedido, "archivo"));
            if (cobranzas ? funcion == "3" : funcion == "2" && Valor(pedido, "tpoArchivo") == "RND")
                return Entregar(Path.Combine(carpeta, "rendiciones", Valor(pedido, "codproducto"), archivo));
            if (cobranzas ? funcion == "2" : funcion == "2" && Valor(pedido, "tpoArchivo") == "RCH")
            {
                string rechazos = Path.Combine(carpeta, "rechazos");
                string encontrado = Directory.Exists(rechazos) ? Directory.GetFiles(rechazos, archivo, SearchOption.AllDirectories).FirstOrDefault() : null;
                return Entregar(encontrado ?? Path.Combine(rechazos, archivo));
            }
            return Error("46", "Funcion " + funcion + " no disponible");
        }

        /// <summary>
        /// El anexo es el zip del archivo, o ese zip encriptado con 3DES cuya clave viene en clave3Des
        /// sellada con el certificado del banco.
        /// </summary>
        static string RecibirEnvio(XmlDocument pedido, byte[] anexo)
        {
            byte[] zip = anexo;
            string clave3Des = Valor(pedido, "clave3Des");
            if (clave3Des != "")
            {
                string clave = Encoding.ASCII.GetString(Rsa(false, claveBanco, DeHex(clave3Des)));
                zip = TripleDes(false, Convert.FromBase64String(clave), anexo);
            }

            string nombre;
            byte[] contenido;
            using (ZipFile archivoZip = ZipFile.Read(new MemoryStream(zip)))
            {
                ZipEntry entrada = archivoZip.Entries.First();
                MemoryStream ms = new MemoryStream();
                entrada.Extract(ms);
                nombre = Path.GetFileName(entrada.FileName);
                contenido = ms.ToArray();
            }

            XmlNode firmantes = pedido.SelectSingleNode("//firmantes");
            if (!FirmaValida(Valor(pedido, "firmaArchivo"), contenido)
                || !FirmaValida(Valor(pedido, "firmaFirmante"), Encoding.ASCII.GetBytes(firmantes == null ? "" : firmantes.InnerXml)))
                return Error("122", "Firma del envio " + Valor(pedido, "nroEnvio") + " invalida");

            string recibidos = Path.Combine(carpeta, "recibidos");
            Directory.CreateDirectory(recibidos);
            File.WriteAllBytes(Path.Combine(recibidos, nombre), contenido);
            return "<respuesta><codigo>0</codigo><status>0</status><descripcion>Envio " + Valor(pedido, "nroEnvio") + " recibido</descripcion></respuesta>";
        }

        static string ListarRendiciones(string directorio, string fechaDesde, string fechaHasta)
        {
            XmlElement datos = new XmlDocument().CreateElement("datos");
            if (Directory.Exists(directorio))
            {
                foreach (string archivo in Directory.GetFiles(directorio).OrderBy(a => a))
                {
                    string fecha = File.GetLastWriteTime(archivo).ToString("yyyyMMdd");
                    if (string.CompareOrdinal(fecha, fechaDesde) >= 0 && string.CompareOrdinal(fecha, fechaHasta) <= 0)
                        Agregar(datos, "archivo", Path.GetFileName(archivo));
                }
            }
            return Firmada(datos, NuevaClave3Des());
        }

        /// <summary>
        /// Los rechazos van sin firmar, cada archivo directamente bajo respuesta
        /// </summary>
        static string ListarRechazos(string nroEnvio)
        {
            XmlElement respuesta = new XmlDocument().CreateElement("respuesta");
            Agregar(respuesta, "codigo", "0");
            Agregar(respuesta, "status", "0");
            Agregar(respuesta, "descripcion", "Rechazos del envio " + nroEnvio);
            string directorio = Path.Combine(carpeta, "rechazos", nroEnvio);
            if (Directory.Exists(directorio))
            {
                foreach (string archivo in Directory.GetFiles(directorio).OrderBy(a => a))
                    Agregar(respuesta, "archivo", Path.GetFileName(archivo));
            }
            return respuesta.OuterXml;
        }

        /// <summary>
        /// El archivo va comprimido como única entrada con su nombre, y con encripta además encriptado
        /// con 3DES con la clave de la respuesta.
        /// </summary>
        static string Entregar(string archivo)
        {
            if (!File.Exists(archivo))
                return Error("47", "Archivo inexistente " + Path.GetFileName(archivo));

            byte[] contenido = File.ReadAllBytes(archivo);
            MemoryStream zip = new MemoryStream();
            using (ZipFile archivoZip = new ZipFile())
            {
                archivoZip.AddEntry(Path.GetFileName(archivo), contenido);
                archivoZip.Save(zip);
            }
            byte[] clave = NuevaClave3Des();
            byte[] anexo = encripta ? TripleDes(true, clave, zip.ToArray()) : zip.ToArray();

            XmlElement datos = new XmlDocument().CreateElement("datos");
            Agregar(datos, "archivo", Convert.ToBase64String(anexo));
            Agregar(datos, "firmaArchivo", Firma(contenido));
            return Firmada(datos, clave);
        }

        /// <summary>
        /// firma es la firma del banco sobre el MD5 de "&lt;datos&gt;...&lt;/datos&gt;". Con encripta
        /// la clave 3DES va sellada con el certificado del cliente, y sin desencripción automática
        /// los mismos datos van además encriptados en datosEncriptados.
        /// </summary>
        static string Firmada(XmlElement datos, byte[] clave)
        {
            string datosXml = "<datos>" + datos.InnerXml + "</datos>";
            StringBuilder respuesta = new StringBuilder("<respuesta><codigo>0</codigo><status>0</status><descripcion>OK</descripcion>");
            respuesta.Append(datosXml);
            respuesta.Append("<firma>" + Firma(Encoding.ASCII.GetBytes(datosXml)) + "</firma>");
            if (encripta)
            {
                respuesta.Append("<claveTripleDes>" + Hex(Rsa(true, publicaCliente, Encoding.ASCII.GetBytes(Convert.ToBase64String(clave)))) + "</claveTripleDes>");
                if (!desencripcionAutomatica)
                    respuesta.Append("<datosEncriptados>" + Convert.ToBase64String(TripleDes(true, clave, Encoding.ASCII.GetBytes(datosXml))) + "</datosEncriptados>");
            }
            return respuesta.Append("</respuesta>").ToString();
        }

        static string Error(string codigo, string descripcion)
        {
            return "<respuesta><codigo>" + codigo + "</codigo><status>1</status><descripcion>" + SecurityElement.Escape(descripcion) + "</descripcion></respuesta>";
        }

        static string Firma(byte[] contenido)
        {
            return Hex(Rsa(true, claveBanco, Encoding.ASCII.GetBytes(Md5Hex(contenido))));
        }

        static bool FirmaValida(string firma, byte[] contenido)
        {
            try
            {
                return Encoding.ASCII.GetString(Rsa(false, publicaCliente, DeHex(firma))).Equals(Md5Hex(contenido), StringComparison.OrdinalIgnoreCase);
            }
            catch (InvalidCipherTextException)
            {
                return false;
            }
        }

        /// <summary>
        /// PKCS#1 v1.5: con clave privada bloque tipo 1, con clave pública tipo 2
        /// </summary>
        static byte[] Rsa(bool encriptar, AsymmetricKeyParameter clave, byte[] datos)
        {
            Pkcs1Encoding cifrador = new Pkcs1Encoding(new RsaEngine());
            cifrador.Init(encriptar, clave);
            return cifrador.ProcessBlock(datos, 0, datos.Length);
        }

        static byte[] NuevaClave3Des()
        {
            using (TripleDES tripleDes = TripleDES.Create())
                return tripleDes.Key;
        }

        static byte[] TripleDes(bool encriptar, byte[] clave, byte[] datos)
        {
            using (TripleDES tripleDes = TripleDES.Create())
            {
                tripleDes.Mode = CipherMode.ECB;
                tripleDes.Padding = PaddingMode.PKCS7;
                ICryptoTransform transformacion = encriptar ? tripleDes.CreateEncryptor(clave, new byte[8]) : tripleDes.CreateDecryptor(clave, new byte[8]);
                return transformacion.TransformFinalBlock(datos, 0, datos.Length);
            }
        }

        static string Md5Hex(byte[] contenido)
        {
            using (MD5 md5 = MD5.Create())
                return Hex(md5.ComputeHash(contenido));
        }

        static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLower();
        }

        static byte[] DeHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        static string Valor(XmlDocument pedido, string nombre)
        {
            XmlNode nodo = pedido.SelectSingleNode("//" + nombre);
            return nodo == null ? "" : nodo.InnerText;
        }

        static void Agregar(XmlElement padre, string nombre, string texto)
        {
            XmlElement hijo = padre.OwnerDocument.CreateElement(nombre);
            hijo.InnerText = texto;
            padre.AppendChild(hijo);
        }
    }
}
