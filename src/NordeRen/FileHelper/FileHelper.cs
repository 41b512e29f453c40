/*
 * Static helpers that take a request XML string, read the local file path in its archivo element
 * and return that file's bytes, either as an array or wrapped in a MemoryStream.
 * generarXmlContingencia and createFileString write a fallback XML to the path in the
 * archivoXmlContingencia app setting. When archivo is set and directorioDownload is not, that XML
 * carries the file's text as Base64 in place of the path. Every XML load sets the resolver to
 * null, so external DTDs and entities are not fetched while parsing. convertToUnixFormat and
 * getXmlFromFileName stand alone and share no state with the rest.
 */
using System;
using System.Configuration;
using System.Text;
using System.IO;
using System.Xml;
using NordeRen.log;

namespace NordeRen.FileHelper 
{
	public class FileHelper
	{
		public FileHelper()
		{}

        /// <summary>
        /// Uses the first archivo element anywhere in the document as a file path. A request
        /// without archivo makes SelectSingleNode return null, so reading InnerText throws.
        /// getFileDataFromXml returns null for that case instead.
        /// </summary>
        public static MemoryStream getFileStreamFromXml(String cadenaXml)
        {
            
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(cadenaXml);

            String filePathToSend;
            filePathToSend = xmlDoc.SelectSingleNode("//archivo").InnerText; //LLAMADA A LEER UN TAG
            
            FileInfo fi = new FileInfo(filePathToSend);
            long longFile = fi.Length;
            using (FileStream fileSend = new FileStream(filePathToSend,FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(fileSend))
            {
                // The length comes from FileInfo before the file is opened. Convert.ToInt32 throws
                // OverflowException for files over Int32.MaxValue bytes, so only files under about
                // 2 GB can be read. The returned stream starts at position 0.
                byte[] fileToDownload=reader.ReadBytes(System.Convert.ToInt32(longFile));

                return new MemoryStream(fileToDownload);
            }
        }

        /// <summary>
        /// Same read as getFileStreamFromXml, but returns the raw bytes and returns null rather
        /// than throwing when the XML has no archivo element. An archivo element that is present
        /// but empty still reaches FileInfo with an empty path, which throws.
        /// </summary>
        public static byte[] getFileDataFromXml(String cadenaXml)
        {

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(cadenaXml);

            System.Xml.XmlNode pathArchivo = xmlDoc.SelectSingleNode("//archivo");
            String filePathToSend = "";
            if (pathArchivo != null)
            {
                filePathToSend = pathArchivo.InnerText; //LLAMADA A LEER UN TAG
            }
            else
            {
                return null;
            }

            FileInfo fi = new FileInfo(filePathToSend);
            long longFile = fi.Length;
            using (FileStream fileSend = new FileStream(filePathToSend, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(fileSend))
            {
                byte[] fileToDownload = reader.ReadBytes(System.Convert.ToInt32(longFile));

                return fileToDownload;
            }
        }

        /// <summary>
        /// Replaces each CR LF pair with a single LF and copies every other byte unchanged,
        /// including a lone CR. result is sized to the input because the output can only shrink. j
        /// counts the bytes written, and the final copy trims to that count. Example: bytes
        /// 65,13,10,13,66 become 65,10,13,66, length 4 instead of 5.
        /// </summary>
        public static byte[] convertToUnixFormat(byte[] buffer)
        {
            byte[] result = new byte[buffer.Length];
            
            log.Log.write("Modificando el formato a archivo UNIX ...");


            int j=0;
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == 13)
                {
                    // The bounds check stops a CR in the last byte from reading past the array;
                    // that CR is copied as is.
                    if (((i + 1) < buffer.Length) && (buffer[i + 1] == 10))
                    {
                        result[j] = 10;
                        // Skips the LF so it is not copied a second time.
                        i++;
                    }
                    else
                    {
                        result[j] = buffer[i];
                    }
                }
                else
                {
                    result[j] = buffer[i];
                }
                j++;
            }
            buffer = new byte[j];
            Array.Copy(result, buffer, j);
           
            return buffer;
        }


        /// <summary>
        /// Reads the file as UTF-8 and returns the markup as XmlDocument serializes it, which may
        /// differ in whitespace from the file's exact text.
        /// </summary>
        public static String getXmlFromFileName(String xmlFileName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            using (System.IO.StreamReader sr = new System.IO.StreamReader(xmlFileName, Encoding.UTF8))
            {
                xmlDoc.Load(sr);
            }
            return xmlDoc.InnerXml;
        }  
                        
        /// <summary>
        /// Chooses between two outputs, both written to the archivoXmlContingencia path. With a
        /// non-empty archivo and an empty or missing directorioDownload, createFileString stores
        /// the XML with the file's content embedded. In every other case, including when both are
        /// set or archivo is absent, the request XML is written verbatim.
        /// </summary>
        public static String generarXmlContingencia(String cadenaXml)
        {
            try
            {
                //se carga el xml en un xml document para ser parceado
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(cadenaXml);

                String filePathToSend = "";
                if (xmlDoc.SelectSingleNode("//archivo") != null)
                {
                    filePathToSend = xmlDoc.SelectSingleNode("//archivo").InnerText; //LLAMADA A LEER UN TAG
                }

                String outpath = "";
                if (xmlDoc.SelectSingleNode("//directorioDownload") != null)
                {
                    outpath = xmlDoc.SelectSingleNode("//directorioDownload").InnerText;
                }

                /*se chequea si vienen definidos esos campos
                 * en ese caso se setea dentro del xml el 
                 * contenido del archivo de texto*/
                if (!"".Equals(filePathToSend) && "".Equals(outpath))
                {
                    //Modifica por string el file
                    createFileString(cadenaXml);
                }
                else
                {
                    //caso contrario se escribe el xml parceado en el archivo 
                    System.IO.StreamWriter streamOut = new System.IO.StreamWriter(ConfigurationManager.AppSettings["archivoXmlContingencia"]);
                    // The writer opened above overwrites any existing file at that path instead of
                    // appending.
                    streamOut.Write(cadenaXml);
                    streamOut.Close();
                }

                //mensaje de informacion con la evidencia del archivo en que se guardo
                return "Se genero el archivo de contingencia que se encuentra en: " +
                       ConfigurationManager.AppSettings["archivoXmlContingencia"];
            }
            catch(Exception ioe) 
            {
                #region log
                // Any exception ends here, whether from parsing, a missing setting, reading the
                // source file or writing. Each one is answered with the response XML for code 76,
                // status 1, whose text Respuesta takes from the app setting named 76. The stack
                // trace goes only to the log.
                log.Log.write("Error: " + ioe.StackTrace);
                #endregion

                return Respuesta.armarMensajeError(Respuesta.DIRECTORIO_INEXISTENTE);
            }
            
        }

        /// <summary>
        /// Rewrites the request XML so that the archivo element holds the Base64 of the file's text
        /// instead of its path, then saves it to the archivoXmlContingencia path. Every line, the
        /// last included, is followed by LF. Example: text a CR LF b becomes a LF b LF, UTF-8 bytes
        /// 61 0A 62 0A, stored as YQpiCg==. A missing archivo element throws before any file is
        /// written.
        /// </summary>
        public static void createFileString(String cadenaXml)
        {
            //se carga el xml en un xml document para ser parceado
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(cadenaXml);

            System.Xml.XmlNode xmlNodeFile=xmlDoc.SelectSingleNode("//archivo");
            //se lee el archivo de texto
            StreamReader fileTextSend = new StreamReader(xmlDoc.SelectSingleNode("//archivo").InnerText);
            string linea = fileTextSend.ReadLine();
            string fileEncryption = "";
            
            //se manda a agregar todo el contenido del archivo a una variable, con fin de línea UNIX como en el envío
            while (linea != null)
            {
                fileEncryption += linea + "\n";
                linea = fileTextSend.ReadLine();
            }
            fileTextSend.Close();

            fileEncryption = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(fileEncryption));
            // The node found earlier is the same one that was read for the path, so the saved XML
            // keeps its other content and only this element's text changes.
            xmlNodeFile.InnerText = fileEncryption;
            //se escribe el xml parceado en el archivo 
            System.IO.StreamWriter sw = new System.IO.StreamWriter(ConfigurationManager.AppSettings["archivoXmlContingencia"]);
            sw.Write(xmlDoc.OuterXml);
            sw.Close();

        }
	}
}
