/*
 * Console entry point that runs up to three batch stages in order, each switched on by an app
 * setting of S or Y in any case. The first hands each .txt file in PathPublicacion to WS.Publicar.
 * The second calls WS.Buscar_Rendiciones for each product entry. The third checks rechazos for
 * each XML file listed from PathPublicacion. Both later stages can first move files older than
 * three days to an archive folder. At the end the log is closed, and the console can be kept open
 * for a key press.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Xml;
using NordeRen.log;


namespace NordeRen
{
    static class Program
    {

        /// <summary>
        /// The stage switches and X509StoreNameCuit must exist in the configuration, because
        /// calling ToUpper on a missing value throws and stops the run.
        /// </summary>
        static void Main(string[] args)
        {
            Log.write("*************************************************");
            Log.write("       Inicio del proceso - CUIT " + ConfigurationManager.AppSettings["X509StoreNameCuit"].ToUpper());
            Log.write("*************************************************");
            Log.write("");



            /**********************************************************
             * Publicaciones
             **********************************************************/
            if (ConfigurationManager.AppSettings["ProcesarPublicacion"].ToUpper() == "S" || ConfigurationManager.AppSettings["ProcesarPublicacion"].ToUpper() == "Y")
            {
                Log.write("-------------------------------------------------");
                Log.write("                  E N V I O S");
                Log.write("-------------------------------------------------");
                Log.write("");

                // Unlike the two later stages, this one checks for a missing path key and logs it
                // instead of throwing.
                string PathPublicacion = ConfigurationManager.AppSettings["PathPublicacion"];
                if (PathPublicacion == null)
                {
                    Log.write("No existe el key='PathPublicacion' en el archivo de configuración...NO se puede realizar la publicación");
                }
                else
                {
                    DirectoryInfo DirP = new DirectoryInfo(PathPublicacion);
                    if (!DirP.Exists)
                    {
                        Log.write(string.Format("El directorio de publicación {0} no existe", PathPublicacion));
                    }
                    else
                    {
                        Log.write(string.Format("Buscando archivos para enviar en la carpeta {0}...", PathPublicacion));


                        // A pattern with a three-letter extension such as *.txt also matches
                        // longer extensions that start with txt, which is how Directory.GetFiles
                        // treats it.
                        if (DirP.GetFiles("*.txt").Length > 0)
                        {


                            //Se recorren todos los archivos de la carpeta
                            foreach (string archivo in Directory.GetFiles(PathPublicacion, "*.txt"))
                            {
                                //Se publica el contenido del archivo
                                WS.Publicar(archivo);

                            }

                        }
                        else
                        {
                            Log.write(string.Format("No se encontraron archivos a publicar.", PathPublicacion));
                        }
                    }
                }

                Log.write("");

            }//Proceso de publicaciones


            /**********************************************************
             * Rendiciones
             **********************************************************/
            if (ConfigurationManager.AppSettings["BuscarRendiciones"].ToUpper() == "S" || ConfigurationManager.AppSettings["BuscarRendiciones"].ToUpper() == "Y")
            {
                Log.write("-------------------------------------------------");
                Log.write("                  R E N D I C I O N E S");
                Log.write("-------------------------------------------------");
                Log.write("");

                // PathRendicion must be set, because DirectoryInfo throws ArgumentNullException
                // for a null path.
                string PathRendicion = ConfigurationManager.AppSettings["PathRendicion"];

                DirectoryInfo DirR = new DirectoryInfo(PathRendicion);
                if (!DirR.Exists)
                {
                    Log.write(string.Format("El directorio de rendición {0} no existe", PathRendicion));
                }
                else
                {
                    // Si corresponde se movena la rendicione journal ya procesadas a otro directorio
                    string MoverArchivoRendicion = ConfigurationManager.AppSettings["MoverArchivoRendicion"];
                    string PathMoverArchivoRendicion = ConfigurationManager.AppSettings["PathMoverArchivoRendicion"];

                    // Moving happens only when both keys exist and MoverArchivoRendicion is S or
                    // Y; if either key is missing, the step is skipped without a log line.
                    if (MoverArchivoRendicion != null && PathMoverArchivoRendicion != null)
                    {
                        if (MoverArchivoRendicion.ToUpper() == "S" || MoverArchivoRendicion.ToUpper() == "Y")
                        {
                            // Every file is scanned, whatever its extension. Today.AddDays(-3) is
                            // midnight three days back. A run at any hour on day 10 moves files
                            // created before 00:00 on day 7, and a file created at 00:01 on day 7
                            // stays.
                            foreach (string archivo in Directory.GetFiles(PathRendicion, "*.*"))
                            {
                                //Solo los archivos con + de 3 días de creación
                                if (File.GetCreationTime(archivo) < DateTime.Today.AddDays(-3))
                                {
                                    Funciones.MoverArchivo(archivo, PathMoverArchivoRendicion);
                                }
                            }
                        }
                    }



                    //Primer parámetro es el código de producto y el segundo es la instancia
                    //Ejemplo 001204 1

                    if (args.Length == 0)
                    {
                        //Se verifica que estén las claves en el App.config
                        args = new string[] { "P-" + ConfigurationManager.AppSettings["codProducto_P"] + "-" + ConfigurationManager.AppSettings["instancia"], "C-" + ConfigurationManager.AppSettings["codProducto_C"] + "-" + ConfigurationManager.AppSettings["instancia"] };
                    }



                    // With no command-line arguments, two entries are built from settings:
                    // P-codProducto_P-instancia and C-codProducto_C-instancia, where a missing
                    // setting concatenates as empty. Each entry is split on dashes into kind,
                    // product code and instance, so P-001204-1 gives P, 001204 and 1. Entries
                    // whose first part is not P or C are skipped. A P or C entry with fewer than
                    // three parts throws, and a dash inside a value shifts the fields.
                    for (int i = 0; i < args.Length; i++)
                    {
                        string[] partes = args[i].Split('-');
                        if (partes[0] == "P" || partes[0] == "C")
                            WS.Buscar_Rendiciones(PathRendicion, false, partes[0], partes[1], partes[2]);

                    }
                }

                Log.write("");
            }



            /**********************************************************
             * Rechazos
             **********************************************************/
            if (ConfigurationManager.AppSettings["BuscarRechazos"].ToUpper() == "S" || ConfigurationManager.AppSettings["BuscarRechazos"].ToUpper() == "Y")
            {
                Log.write("-------------------------------------------------");
                Log.write("                  R E C H A Z O S");
                Log.write("-------------------------------------------------");
                Log.write("");

                // PathRechazos must be set, by the same rule as PathRendicion.
                string PathRechazos = ConfigurationManager.AppSettings["PathRechazos"];

                DirectoryInfo DirRe = new DirectoryInfo(PathRechazos);
                if (!DirRe.Exists)
                {
                    Log.write(string.Format("El directorio de rechazos {0} no existe", PathRechazos));
                }
                else
                {
                    // Si corresponde se mover rechazo journal ya procesado a otro directorio
                    string MoverArchivoRechazo = ConfigurationManager.AppSettings["MoverArchivoRechazo"];
                    // Same move rule and three-day cutoff as the rendiciones stage, using the
                    // rechazo keys.
                    string PathMoverArchivoRechazo = ConfigurationManager.AppSettings["PathMoverArchivoRechazo"];

                    if (MoverArchivoRechazo != null && PathMoverArchivoRechazo != null)
                    {
                        if (MoverArchivoRechazo.ToUpper() == "S" || MoverArchivoRechazo.ToUpper() == "Y")
                        {
                            foreach (string archivo in Directory.GetFiles(PathRechazos, "*.*"))
                            {
                                //Solo los archivos con + de 3 días de creación
                                if (File.GetCreationTime(archivo) < DateTime.Today.AddDays(-3))
                                {
                                    //Chau al archivo
                                    Funciones.MoverArchivo(archivo, PathMoverArchivoRechazo);
                                }
                            }
                        }
                    }


                    //Buscar todos los envíos (XMLs) efectuados en la carpeta de envíos (salida)
                    //No se traba porque no se borran...solo se pisan si se envía nuevamente con el mismo Nro. de Envío

                    Log.write("Buscando pedidos enviados al banco ...");
                    Log.write("");

                    // The XML list comes from PathPublicacion, not PathRechazos. Each row is read
                    // through its Nombre and FechaProceso columns.
                    DataTable dtXML = WS.BuscarArchivosCarpeta(ConfigurationManager.AppSettings["PathPublicacion"], "xml");
                    foreach (DataRow drXML in dtXML.Rows)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        string cadenaXml = "";

                        //Cargo el contenido del XML en un XmlDocument
                        if (WS.GetCadenaXMLfromFile(ref cadenaXml, drXML["Nombre"].ToString(), false))
                        {
                            // The file is parsed only when GetCadenaXMLfromFile returns true;
                            // otherwise the row is skipped.
                            xmlDoc.LoadXml(cadenaXml);

                            //Se determina Crédito o Débito
                            string cProducto = xmlDoc.SelectSingleNode("//moduloRioserv").InnerText == "001" ? "C" : "P";

                            string nroEnvio = xmlDoc.SelectSingleNode("//nroEnvio").InnerText;
                            string codProducto = xmlDoc.SelectSingleNode("//codproducto").InnerText;
                            string instancia = xmlDoc.SelectSingleNode("//instancia").InnerText;
                            string marEmpresa = xmlDoc.SelectSingleNode("//marEmpresa").InnerText;
                            // FechaProceso is parsed with the current culture and reduced to an
                            // eight-digit year, month, day string with no time.
                            string fechaSoloDia = DateTime.Parse(drXML["FechaProceso"].ToString()).ToString("yyyyMMdd");

                            Log.write(string.Format("Verificando rechazos para el envío {0} del {1}...", nroEnvio, DateTime.Parse(drXML["FechaProceso"].ToString()).ToShortDateString()));

                            //Busca respuestas (devoluciones). Si la encuentra, las recibe
                            WS.Buscar_Rechazo(PathRechazos, nroEnvio, fechaSoloDia, false, cProducto, codProducto, instancia, marEmpresa);

                            Log.write("");

                        }

                    }
                }

                Log.write("");
            }

            Log.write("*************************************************");
            Log.write("               Fin del proceso");
            Log.write("*************************************************");
            Log.write("");

            // The log is closed before the optional key prompt, which uses Console directly.
            Log.close();


            //Se puede indicar por parámetro en App.config que se cierre
            string CerrarConsola = ConfigurationManager.AppSettings["CerrarConsola"];
            // A missing CerrarConsola defaults to S. Only N, in any case, keeps the window open
            // for a key press; any other value exits at once.
            if (CerrarConsola == null)
                CerrarConsola = "S";

            if (CerrarConsola.ToUpper() == "N")
            {
                Console.WriteLine("");
                Console.WriteLine("Presione una tecla para finalizar....");
                Console.ReadKey();
            }

        }

    }
}
