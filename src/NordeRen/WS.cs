/*
 * Sends company data files to the bank's Rioserv web service and fetches rendición and rejection
 * files back from it. Each public entry point fills an XmlPedido, and GenerarXMLFuncion validates
 * it and writes a <pedido> XML file to disk. GetCadenaXMLfromFile reads that file back as a
 * string, which is handed to Procesar. Procesar validates the XML. For an upload it then signs,
 * zips and optionally 3DES-encrypts the file through ProcesarUpload; for other calls it unzips the
 * reply and checks the bank's signature through ProcesarDownload. The callers then read codigo,
 * status and descripcion from the reply. The class keeps no fields, and each step reads its
 * settings from AppSettings keys such as encripta, X509StoreName and X509StoreNameCuit.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Configuration;
using System.Web.Services;
using NordeRen.log;
using NordeRen.FileHelper;
using NordeRen.Connector;
using NordeRen.RSABCHelper;
using X509Application.crypto;
using System.Windows.Forms;
using System.Data;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Security;

namespace NordeRen
{
    /// <summary>
    /// Métodos para comunicar los sistemas de la empresa con los Web Services del banco
    /// </summary>
    public static class WS
    {
        /// <summary>
        /// Envía al banco el archivo indicado
        /// </summary>
        /// <param name="archivo">Archivo a enviar</param>
        /// <returns>bool indicando si se pudo procesar el envío</returns>
        public static bool Publicar(string archivo)
        {
            // Uploads one fixed-width data file. It scans the lines for header, detail and trailer
            // values, builds a function 1 request and sends it with Upload true. On status 0 it
            // may move every file that shares the data file's base name into an archive folder. It
            // returns false on local failures: no path, an empty file, a bad CUIT, unparsable
            // fields, XML generation or read errors, or exceptions. It returns true once a reply
            // was parsed, whatever status the bank gave.
            if (string.IsNullOrEmpty(archivo))
            {
                Log.write("Error en llamada... no se especificó el archivo a enviar");
                return false;
            }
            Log.write(string.Format("Preparando envío de archivo {0}", Path.GetFileName(archivo)));
            // Opening the reader sits outside both try blocks, so a missing file throws to the
            // caller instead of returning false. The reader is closed by hand on each early exit,
            // so any new return added before the final close must close it too.
            StreamReader objReader = new StreamReader(archivo);

            // These values keep their defaults when the matching record is absent, so a file
            // without a trailer sends cant_reg and importevto1 as 0.
            string modulo = "";
            long cuit = 0;
            string codProducto = "";
            string nroEnvio = "";
            string instancia = "";
            int cant_reg = 0;
            double importevto1 = 0;
            double importevto2 = 0;
            string ult_rend = "";

            CultureInfo es = new CultureInfo("es-AR");


            // A zero-byte file is rejected here, before the loop, with a log entry and false.
            if (objReader.EndOfStream)
            {

                Log.write(string.Format("El archivo {0} esta vacío... Por favor verifique", archivo));
                
                objReader.Close();
                objReader = null;
                return false;
            }

            string sCuit;
            string linea;
            try
            {
                while ((linea = objReader.ReadLine()) != null)
                {
                    // The first character tags the record: H is the header, D a detail and T the
                    // trailer, and any other letter is ignored. An empty line makes Substring
                    // throw, which the catch below turns into a logged false.
                    string secID = linea.Substring(0, 1);
                    if (secID == "H")
                    {
                        //Header
                        sCuit = linea.Substring(1, 11);
                        // Header layout by offset: CUIT in characters 1–11, product code in 13–15,
                        // instancia in 16–17, envío number in 21–25 and, for collections, the last
                        // rendición in 26–30. For example, "H12345678901x001…" gives CUIT
                        // 12345678901 and product 001.
                        if(!long.TryParse(sCuit, out cuit))
                        {
                            Log.write(string.Format("Error en CUIT {0}...Proceso cancelado... Por favor verifique", sCuit));
                            objReader.Close();
                            objReader = null;
                            return false;
                        }
                        codProducto = linea.Substring(13, 3);
                        // Product 001 selects collections module C, and every other code selects
                        // payments module P. Only module C reads the detail and trailer records
                        // below.
                        if (codProducto == "001") modulo = "C";
                        else modulo = "P";
                        nroEnvio = linea.Substring(21, 5);
                        instancia = linea.Substring(16, 2);
                        if(modulo == "C") ult_rend = linea.Substring(26, 5);
                    }
                    // Detail records count only after a header has set module C, so a D line
                    // placed before the H line is skipped. Each amount sits in characters 160–174
                    // with two implied decimals, so "000000000012345" adds 123.45 to the
                    // second-due total.
                    if (secID == "D" && modulo == "C")
                    {
                        //Importe del detalle para vto 2
                        importevto2 += double.Parse(linea.Substring(160, 15)) / 100;
                    }
                    // The trailer gives the record count in characters 31–37 and the first-due
                    // total in characters 1–15, also in cents, so "000000000050000" becomes
                    // 500.00. importevto1 comes only from the trailer, while importevto2 is summed
                    // from the details.
                    if (secID == "T" && modulo == "C")
                    {
                        //Trailer archivos cobranzas
                        cant_reg = int.Parse(linea.Substring(31, 7));
                        importevto1 = double.Parse(linea.Substring(1, 15)) / 100;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse failure ends here, including a line too short for one of the offsets
                // it is cut at, and the reader is closed before returning false.
                Log.write(string.Format("Error en el archivo {0}: {1}...Proceso cancelado... Por favor verifique", Path.GetFileName(archivo), ex.Message));
                objReader.Close();
                return false;
            }
            objReader.Close();
            objReader = null;
            // Generar el XML
            try
            {
                string rutaXML = string.Empty;
                // Function 1 is the upload request. The totals are multiplied back by 100 so that
                // the amounts travel in cents, as they appeared in the file.
                XmlPedido objPedido = new XmlPedido();
                objPedido.moduloRioserv = modulo;
                objPedido.funcion = "1";
                objPedido.codproducto = codProducto;
                objPedido.instancia = instancia;
                objPedido.nroEnvio = nroEnvio;
                objPedido.cuit = cuit.ToString();
                // Signers come from the tpoDoc_n and nroDoc_n settings, and null means none are
                // configured.
                objPedido.firmantes = CargarFirmantes();
                objPedido.cant_reg = cant_reg.ToString();
                objPedido.importevto1 = (importevto1 * 100).ToString();
                objPedido.importevto2 = (importevto2 * 100).ToString();
                objPedido.ult_rendic = ult_rend;

                // The request XML is written next to the data file with the same base name and an
                // .xml extension; for example, D:\out\env01.txt gives D:\out\env01.xml. pathxml
                // below rebuilds that same path to read the file back.
                bool ok = GenerarXMLFuncion(ref rutaXML, objPedido, archivo);
                objPedido = null;

                if (ok)
                {
                    string archivoXML = "";
                    string pathxml = Path.Combine(Path.GetDirectoryName(archivo), Path.GetFileNameWithoutExtension(archivo) + ".xml");
                    if (GetCadenaXMLfromFile(ref archivoXML, pathxml))
                    {
                        string result = "";
                        // Upload true routes the request through ProcesarUpload, which hashes,
                        // signs and compresses the data file before the call.
                        result = Procesar(archivoXML, true);
                        XmlDocument doc = new XmlDocument();
                        // The reply must be XML holding codigo, status and descripcion. A missing
                        // node makes InnerText throw a NullReferenceException, and a non-numeric
                        // status makes Int32.Parse throw; both end in the catch below, which
                        // returns false.
                        doc.LoadXml(result);

                        String code = doc.SelectSingleNode("//codigo").InnerText;
                        Int32 status = Int32.Parse(doc.SelectSingleNode("//status").InnerText);
                        String desc = doc.SelectSingleNode("//descripcion").InnerText;

                        // Status 0 is the only value treated as accepted. Any other value only
                        // logs the server's code and description.
                        if(status == 0)
                        {
                            string MoverArchivoPublicacion = ConfigurationManager.AppSettings["MoverArchivoPublicacion"];
                            string PathMoverArchivoPublicacion = ConfigurationManager.AppSettings["PathMoverArchivoPublicacion"];
                            string BorrarArchivoPublicacion = ConfigurationManager.AppSettings["BorrarArchivoPublicacion"];
                            // Files are moved only when both settings exist and the flag is S or
                            // Y, in either case.
                            if (MoverArchivoPublicacion != null && PathMoverArchivoPublicacion != null)
                            {
                                if(MoverArchivoPublicacion.ToUpper() == "S" || MoverArchivoPublicacion.ToUpper() == "Y")
                                {
                                    Log.write("Moviendo archivos a repositorio histórico... ");
                                    // The pattern basename.* matches the data file, its generated
                                    // request XML and, under strong encryption, the .3des file
                                    // written beside it; for example env01.txt, env01.xml and
                                    // env01.3des.
                                    string[] archivos = Directory.GetFiles(Path.GetDirectoryName(archivo), Path.GetFileNameWithoutExtension(archivo) + ".*");
                                    foreach (string p in archivos)
                                    {
                                        Funciones.MoverArchivo(p, PathMoverArchivoPublicacion);
                                    }
                                }
                            }
                            Log.write("Archivo enviado.");
                        }
                        else
                        {
                            Log.write("Respuesta : " + code + " - " + desc);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    Log.write(string.Format("Error al generar el XML con el pedido. Detalle: " + rutaXML));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.write(string.Format("Error: " + ex.Message));
                return false;
            }

        }

        /// <summary>
        /// Consulta las rendiciones disponibles en el banco y descarga
        /// las que no se encuentran en la carpeta indicada.
        /// </summary>
        /// <param name="pathRendiciones">Carpeta donde se buscan y descargan las rendiciones</param>
        /// <returns>El resultado del procesamiento del pedido.</returns>
        public static bool Buscar_Rendiciones(string pathRendiciones, bool genlog, string moduloRioserv, string producto, string instancia)
        {
            // Lists the rendición files the bank holds for one module, product and instancia over
            // the last 60 days. It then downloads each listed file that pathRendiciones and its
            // subfolders do not already contain. The finally block deletes the query request file
            // on every exit. The method returns true once the query reply was parsed, even when
            // the server reports a nonzero status. It returns false when the request could not be
            // built or read, or when anything threw.
            string cuitNumber = ConfigurationManager.AppSettings["X509StoreNameCuit"];

            string rutaXML = string.Empty;
            // The request name is stamped down to the second, so two runs within the same second
            // into the same folder write the same file.
            String archivo = "CONS_RND_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
            XmlPedido objPedido = new XmlPedido();
            string rutaarchivoXML = Path.Combine(pathRendiciones, archivo + ".xml");
            if (moduloRioserv == "P")
                Log.write("Consultando rendiciones de pagos disponibles en el banco para el acuerdo " + producto + " " + instancia + "...");
            else
                Log.write("Consultando rendiciones de cobranzas disponibles en el banco para el acuerdo " + producto + " " + instancia + "...");
            try
            {
                objPedido.moduloRioserv = moduloRioserv;
                // Payments are listed with function 5 and collections with function 6.
                if (moduloRioserv == "P")
                    objPedido.funcion = "5";
                else
                    objPedido.funcion = "6";

                objPedido.codproducto = producto;
                objPedido.instancia = instancia;
                objPedido.cuit = ConfigurationManager.AppSettings["X509StoreNameCuit"];
                // fechaDesde is today minus 59 days, so the window covers 60 calendar days
                // including today. Both ends are formatted as yyyyMMdd.
                objPedido.fechaDesde = DateTime.Today.AddDays(-59).ToString("yyyyMMdd");
                objPedido.fechaHasta = DateTime.Today.ToString("yyyyMMdd");
                objPedido.tpoArchivo = "RND";

                // Listing functions are not download functions, so GenerarXMLFuncion writes the
                // request to the directory and base name of rutaarchivoXML plus .xml. That is
                // rutaarchivoXML itself, which is why the read below uses the same path.
                bool ok = GenerarXMLFuncion(ref rutaXML, objPedido, rutaarchivoXML);
                objPedido = null;

                if (ok)
                {
                    string archivoXML = "";
                    string resultado = "";

                    // genlog controls whether the outgoing request and the reply are written to
                    // the log.
                    if (GetCadenaXMLfromFile(ref archivoXML, rutaarchivoXML, genlog))
                    {
                        // Upload false sends the listing request unchanged and passes the reply
                        // through ProcesarDownload.
                        resultado = Procesar(archivoXML, false, genlog);
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(resultado);

                        String code = doc.SelectSingleNode("//codigo").InnerText;
                        Int32 status = Int32.Parse(doc.SelectSingleNode("//status").InnerText);
                        String desc = doc.SelectSingleNode("//descripcion").InnerText;

                      if(status == 0)
                        {
                            // Every archivo element anywhere in the reply is taken as the name of
                            // one available file.
                            XmlNodeList archivos = doc.DocumentElement.SelectNodes("//archivo");

                            foreach (XmlNode nodoarchivo in archivos)
                            {
                                string archivosrend = nodoarchivo.InnerText;
                                string pathfound = "";
                                // The existence check searches pathRendiciones recursively, so a
                                // file already moved into any subfolder is not downloaded again.
                                if (!CheckFileExistInFolder(pathRendiciones, archivosrend, ref pathfound))
                                { 
                                
                                    Log.write("Iniciando descarga de archivo  \"" + archivosrend + "\"");
                                    XmlPedido objPedidodescarga = new XmlPedido();
                                    objPedidodescarga.moduloRioserv = moduloRioserv;
                                    // Downloads use function 2 for payments and function 3 for
                                    // collections. Setting directorioDownload makes the request
                                    // file land in pathRendiciones.
                                    if (moduloRioserv == "P")
                                        objPedidodescarga.funcion = "2";
                                    else
                                        objPedidodescarga.funcion = "3";
                                    objPedidodescarga.codproducto = producto;
                                    objPedidodescarga.instancia = instancia;
                                    objPedidodescarga.cuit = cuitNumber;
                                    objPedidodescarga.directorioDownload = pathRendiciones;
                                    objPedidodescarga.tpoArchivo = "RND";

                                    // For these download functions, GenerarXMLFuncion writes the
                                    // request to pathRendiciones plus the listed name's base name
                                    // and .xml; for example R0001.txt gives
                                    // pathRendiciones\R0001.xml, the path read back below.
                                    bool okdescarga = GenerarXMLFuncion(ref rutaXML, objPedidodescarga, archivosrend);
                                    objPedidodescarga = null;

                                    if (okdescarga)
                                    {
                                        if (GetCadenaXMLfromFile(ref archivoXML, Path.Combine(pathRendiciones, Path.GetFileNameWithoutExtension(archivosrend) + ".xml"), genlog))
                                        {
                                            // pathRendiciones is passed as the download path, so
                                            // ProcesarDownload extracts the returned attachment
                                            // into it.
                                            resultado = Procesar(archivoXML, false, genlog, pathRendiciones);
                                            doc = new XmlDocument();
                                            doc.LoadXml(resultado);

                                            code = doc.SelectSingleNode("//codigo").InnerText;
                                            status = Int32.Parse(doc.SelectSingleNode("//status").InnerText);
                                            desc = doc.SelectSingleNode("//descripcion").InnerText;

                                            if (status == 0)
                                            {
                                                Log.write(string.Format("Se descargó el archivo \"{0}\" en \"{1}\"", archivosrend, pathRendiciones));
                                            }
                                            else
                                            {
                                                Log.write("Mensaje del servidor: " + desc);
                                            }
                                        }
                                        else
                                        {
                                            Log.write("ERROR: " + rutaXML);
                                        }
                                    }
                                }
                                else
                                {
                                    Log.write(string.Format("El archivo de rendición \"{0}\", ya está disponible en \"{1}\"", archivosrend, pathfound));
                                }
                            }
                            File.Delete(rutaarchivoXML);
                            return true;
                        }

                        // A nonzero listing status is logged and still reported as true.
                        Log.write("Mensaje del servidor: " + desc);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception exc)
            {
                // The log tags the failure with the module's listing function number.
                if (moduloRioserv == "P")
                    Log.write("ERROR (FUNCION 5): " + exc.Message);
                else
                    Log.write("ERROR (FUNCION 6): " + exc.Message);
                return false;
            }
            finally
            {
                // This runs on every exit, so the query request file does not remain after an
                // exception.
                File.Delete(rutaarchivoXML);
                if (moduloRioserv == "P")
                    Log.write("Fin del proceso de búsqueda de rendiciones de pagos.");
                else
                    Log.write("Fin del proceso de búsqueda de rendiciones de cobranzas."); 
                Log.write("");
            }

        }

        /// <summary>
        /// Consulta los rechazos de un envío en el banco y descarga
        /// los archivos que no se encuentran en la carpeta indicada.
        /// </summary>
        /// <param name="pathRechazo">Carpeta donde se buscan y descargan los rechazos</param>
        /// <returns>El resultado del procesamiento del pedido.</returns>
        public static bool Buscar_Rechazo(string pathRechazo, string nroEnvio, string fechaproceso, bool genlog, string moduloRioserv, string codProducto, string instancia, string marEmpresa)
        {

            // Asks the bank about the rejections of one envío, then downloads each reported
            // rejection file that is not already in pathRechazo or its subfolders. The finally
            // block deletes the query request file. The method returns true once the query reply
            // was parsed, whatever its status, and false otherwise.
            String archivo = "CONS_RCH_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
            string rutaarchivoXML = Path.Combine(pathRechazo, archivo + ".xml");
            string xmlpedido = "";
            string resultado = "";

            try
            {
                string rutaXML = string.Empty;
                XmlPedido objPedido = new XmlPedido();
                // Payments query with function 4 and fechaProceso, collections with function 5.
                // The query's product code comes from codProducto_P or codProducto_C in the
                // config, while the downloads below use the codProducto argument.
                if (moduloRioserv == "P")
                {
                    objPedido.moduloRioserv = "P";
                    objPedido.funcion = "4";
                    objPedido.codproducto = ConfigurationManager.AppSettings["codProducto_P"];
                    objPedido.fechaProceso = fechaproceso;
                }
                else
                {
                    objPedido.moduloRioserv = "C";
                    objPedido.funcion = "5";
                    objPedido.codproducto = ConfigurationManager.AppSettings["codProducto_C"];
                }
                objPedido.instancia = instancia;
                objPedido.marEmpresa = marEmpresa;
                objPedido.cuit = ConfigurationManager.AppSettings["X509StoreNameCuit"];
                objPedido.nroEnvio = nroEnvio;

                bool ok = GenerarXMLFuncion(ref rutaXML, objPedido, rutaarchivoXML);
                objPedido = null;

                if (ok)
                {

                    if (GetCadenaXMLfromFile(ref xmlpedido, rutaarchivoXML, genlog))
                    {
                        // These query requests carry no archivo element, so with Upload true
                        // ProcesarUpload returns them unchanged. The reply also comes back as is,
                        // without passing through ProcesarDownload.
                        resultado = Procesar(xmlpedido, true, genlog);
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(resultado);

                        String code = doc.SelectSingleNode("//codigo").InnerText;
                        Int32 status = Int32.Parse(doc.SelectSingleNode("//status").InnerText);
                        String desc = doc.SelectSingleNode("//descripcion").InnerText;

                        if (status == 0)
                        {
                            // "archivo" without // selects only archivo elements that are direct
                            // children of the reply's root, unlike the //archivo search used for
                            // rendiciones.
                            XmlNodeList archivos = doc.DocumentElement.SelectNodes("archivo");

                            foreach (XmlNode nodoarchivo in archivos)
                            {
                                string archivosrend = nodoarchivo.InnerText;
                                string pathfound = "";
                                if (!CheckFileExistInFolder(pathRechazo, archivosrend, ref pathfound))
                                {

                                    Log.write("Iniciando descarga de archivo  \"" + archivosrend + "\"");
                                    XmlPedido objPedidodescarga = new XmlPedido();
                                    objPedidodescarga.moduloRioserv = moduloRioserv;
                                    // Both modules download rejections with function 2 and file
                                    // type RCH.
                                    objPedidodescarga.funcion = "2";
                                    objPedidodescarga.codproducto = codProducto;
                                    objPedidodescarga.instancia = instancia;
                                    objPedidodescarga.cuit = ConfigurationManager.AppSettings["X509StoreNameCuit"];
                                    objPedidodescarga.directorioDownload = pathRechazo;
                                    objPedidodescarga.tpoArchivo = "RCH";

                                    // For function 2 in either module, the request file goes into
                                    // pathRechazo under the listed file's base name plus .xml, the
                                    // same path that is rebuilt for the read below.
                                    bool okdescarga = GenerarXMLFuncion(ref rutaXML, objPedidodescarga, archivosrend);
                                    objPedidodescarga = null;

                                    if (okdescarga)
                                    {
                                        if (GetCadenaXMLfromFile(ref xmlpedido, Path.Combine(pathRechazo, Path.GetFileNameWithoutExtension(archivosrend) + ".xml"), genlog))
                                        {
                                            // pathRechazo is handed on as the download path, so
                                            // the returned attachment is extracted there.
                                            resultado = Procesar(xmlpedido, false, genlog, pathRechazo);
                                            doc = new XmlDocument();
                                            doc.LoadXml(resultado);

                                            code = doc.SelectSingleNode("//codigo").InnerText;
                                            status = Int32.Parse(doc.SelectSingleNode("//status").InnerText);
                                            desc = doc.SelectSingleNode("//descripcion").InnerText;

                                            if (status == 0)
                                            {
                                                Log.write(string.Format("Se descargó el archivo \"{0}\" en \"{1}\"", archivosrend, pathRechazo));
                                            }
                                            else
                                            {
                                                Log.write("Mensaje del servidor: " + desc);
                                            }
                                        }
                                        else
                                        {
                                            Log.write("ERROR: " + rutaXML);
                                        }
                                    }
                                }
                                else
                                {
                                    Log.write(string.Format("El archivo con rechazos \"{0}\", ya está disponible en \"{1}\"", archivosrend, pathfound));
                                }
                            }
                            return true;
                        }
                        Log.write("Mensaje del servidor: " + desc);
                        return true;
                    }
                    return false;
                }
                else
                {
                    Log.write(string.Format("Error al generar el XML con el pedido. Detalle: " + rutaXML));
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.write("ERROR: " + e.Message);
                return false;

            }
            finally
            {
                File.Delete(rutaarchivoXML);
            }

        }

        /// <summary>
        /// Permite generar el XML  con el pedido necesario para utilizar las funciones de importa, descarga de 
        /// archivos y consulta de envío del banco.
        /// </summary>
        /// <param name="Msg">Resultado de la ejecución del método. Si es vacío indica que el método no ejecutó errores.</param>
        /// <param name="pedido">Objeto con los datos necesarios para utilizar los métodos</param>
        /// <param name="archivo">Archivo a descargar</param>
        /// <returns></returns>
        private static bool GenerarXMLFuncion(ref string Msg, XmlPedido pedido, String archivo)
        {
            // Validates the request for its module and function, then writes the <pedido> file.
            // Msg carries the reason on false and is emptied on success. Every check compares
            // against the empty string only, so a field left null passes.
            if (pedido.moduloRioserv != "C" && pedido.moduloRioserv != "P")
            {
                {
                    Msg = "El valor de módulo debe ser C para cobranzas o P para pagos. Por favor verifique.";
                    return false;
                }
            }
            if ("".Equals(pedido.funcion))
            {
                if (pedido.moduloRioserv == "C")
                {
                    if (!Enumerable.Range(1, 6).Contains(Int32.Parse(pedido.funcion)))
                        Msg = "Función debe ser un valor entre 1 y 6";
                }
                else
                {
                    if (!Enumerable.Range(1, 5).Contains(Int32.Parse(pedido.funcion)))
                        Msg = "Función debe ser un valor entre 1 y 5";
                }
                return false;
            }
            // Product, instancia and CUIT are required for every module and function.
            if ("".Equals(pedido.codproducto))
            {
                Msg = "Indique el producto";
                return false;
            }
            if ("".Equals(pedido.instancia))
            {
                Msg = "Indique la instancia";
                return false;
            }
            if ("".Equals(pedido.cuit))
            {
                Msg = "Indique el cuit";
                return false;
            }
            // An envío number is required for payments functions 1, 3 and 4 and for collections
            // functions 1, 4 and 5.
            if (pedido.moduloRioserv == "P" && (pedido.funcion == "1" || pedido.funcion == "3" || pedido.funcion == "4") && "".Equals(pedido.nroEnvio))
            {
                Msg = "Indique el número de envío";
                return false;
            }
            if (pedido.moduloRioserv == "C" && (pedido.funcion == "1" || pedido.funcion == "4" || pedido.funcion == "5") && "".Equals(pedido.nroEnvio))
            {
                Msg = "Indique el número de envío";
                return false;
            }
            // The file name is required for every request, even queries that do not write it into
            // the XML, since the output path is derived from it.
            if ("".Equals(archivo))   //No posee datos
            {
                Msg = "Indique el nombre del archivo a incluir en el pedido";
                return false;
            }
            // A download directory is required for payments function 2 and collections function 3.
            if (pedido.moduloRioserv == "P" && (pedido.funcion == "2" && "".Equals(pedido.directorioDownload)))
            {
                Msg = "Indique el directorio donde realizar la descarga del archivo con la rendición.";
                return false;
            }
            if (pedido.moduloRioserv == "C" && (pedido.funcion == "3" && "".Equals(pedido.directorioDownload)))
            {
                Msg = "Indique el directorio donde realizar la descarga del archivo con la rendición.";
                return false;
            }
            // A file type is required for payments functions 2 and 5 and for collections function
            // 6.
            if (pedido.moduloRioserv == "P" && (pedido.funcion == "2" || pedido.funcion == "5") && "".Equals(pedido.tpoArchivo))
            {
                Msg = "No se especificó el tipo de archivo a solicitar.Proceso cancelado";
                return false;
            }
            if (pedido.moduloRioserv == "C" && pedido.funcion == "6" && "".Equals(pedido.tpoArchivo))
            {
                Msg = "No se especificó el tipo de archivo a solicitar.Proceso cancelado";
                return false;
            }
            // A process date is required for payments functions 3 and 4 and for collections
            // function 4.
            if (pedido.moduloRioserv == "P" && (pedido.funcion == "3" || pedido.funcion == "4") && "".Equals(pedido.fechaProceso))
            {
                Msg = "Fecha de proceso/alta a consultar inválida.";
                return false;
            }
            if (pedido.moduloRioserv == "C" && (pedido.funcion == "4") && "".Equals(pedido.fechaProceso))
            {
                Msg = "Fecha de proceso/alta a consultar inválida.";
                return false;
            }
            // The date range is rejected only when both ends are empty; a request with one end
            // empty passes.
            if (pedido.moduloRioserv == "P" && (pedido.funcion == "5") && ("".Equals(pedido.fechaDesde) && "".Equals(pedido.fechaHasta)))
            {
                Msg = "Por favor ingrese los valores correctos para el rango de fechas a consultar.";
                return false;
            }
            if (pedido.moduloRioserv == "C" && (pedido.funcion == "6") && ("".Equals(pedido.fechaDesde) && "".Equals(pedido.fechaHasta)))
            {
                Msg = "Por favor ingrese los valores correctos para el rango de fechas a consultar.";
                return false;
            }
            string modulorio;
            // The XML carries the module as a code: C becomes 001 and P becomes 002.
            if (pedido.moduloRioserv == "C")
                modulorio = "001";
            else
                modulorio = "002";
            string rutaxml = "";
            // && binds tighter than ||, so this reads as (P and function 2) or (C and function 2
            // or 3). Download requests are written into directorioDownload and all others beside
            // archivo, each named after archivo's base name plus .xml.
            if (pedido.moduloRioserv == "P" && (pedido.funcion == "2") || pedido.moduloRioserv == "C" && (pedido.funcion == "2" || pedido.funcion == "3"))
                rutaxml = Path.Combine(pedido.directorioDownload, Path.GetFileNameWithoutExtension(archivo) + ".xml");
            else
                rutaxml = Path.Combine(Path.GetDirectoryName(archivo), Path.GetFileNameWithoutExtension(archivo) + ".xml");

            Log.write("Generando el xml con el pedido [Funcion " + pedido.funcion + "]...");
            // File.CreateText replaces any existing file of that name. Values are concatenated
            // into the tags without escaping, except archivo and directorioDownload, which go
            // through SecurityElement.Escape (an & becomes &amp;, for example).
            using (StreamWriter sw = File.CreateText(rutaxml))
            {
                sw.WriteLine("<pedido>");
                sw.WriteLine("\t<moduloRioserv>" + modulorio + "</moduloRioserv>");
                sw.WriteLine("\t<codproducto>" + pedido.codproducto + "</codproducto>");
                sw.WriteLine("\t<instancia>" + pedido.instancia + "</instancia>");
                sw.WriteLine("\t<funcion>" + pedido.funcion + "</funcion>");
                // The six common elements come first in every request. The switch then adds the
                // function's own fields and closes the root.
                sw.WriteLine("\t<marEmpresa>" + pedido.marEmpresa + "</marEmpresa>");
                sw.WriteLine("\t<cuit>" + pedido.cuit + "</cuit>");
                if (modulorio == "001")
                {
                    switch (pedido.funcion)
                    {
                        // The collections upload carries the envío, both totals in cents, the
                        // record count, the last rendición and the signers, and then the file
                        // path.
                        case "1":
                            sw.WriteLine("\t<nroEnvio>" + pedido.nroEnvio + "</nroEnvio>");
                            sw.WriteLine("\t<importevto1>" + pedido.importevto1 + "</importevto1>");
                            sw.WriteLine("\t<importevto2>" + pedido.importevto2 + "</importevto2>");
                            sw.WriteLine("\t<cant_reg>" + pedido.cant_reg + "</cant_reg>");
                            sw.WriteLine("\t<ult_rendic>" + pedido.ult_rendic + "</ult_rendic>");
                            sw.WriteLine("\t<firmantes>");
                            // Each signer becomes a tpoDoc/nroDoc pair. All pairs go on one line,
                            // in the order CargarFirmantes returned them.
                            if (pedido.firmantes != null)
                            {
                                StringBuilder datos = new StringBuilder();
                                datos.Append("\t\t");
                                foreach (XmlFirmante f in pedido.firmantes)
                                {
                                    datos.Append("<tpoDoc>" + f.tpoDoc + "</tpoDoc><nroDoc>" + f.nroDoc + "</nroDoc>");
                                }
                                sw.WriteLine(datos.ToString());
                            }
                            else
                            {
                                // Without signers, five empty pairs are written, matching the five
                                // slots that CargarFirmantes reads.
                                sw.WriteLine("\t\t<tpoDoc></tpoDoc><nroDoc></nroDoc><tpoDoc></tpoDoc><nroDoc></nroDoc><tpoDoc></tpoDoc><nroDoc></nroDoc><tpoDoc></tpoDoc><nroDoc></nroDoc><tpoDoc></tpoDoc><nroDoc></nroDoc>");
                            }
                            sw.WriteLine("\t</firmantes>");
                            sw.WriteLine("\t<archivo>" + SecurityElement.Escape(archivo) + "</archivo>");
                            sw.WriteLine("</pedido>");
                            break;
                        // Collections downloads name the file and the target directory.
                        case "2":
                            sw.WriteLine("\t<archivo>" + SecurityElement.Escape(archivo) + "</archivo>");
                            sw.WriteLine("\t<directorioDownload>" + SecurityElement.Escape(pedido.directorioDownload) + "</directorioDownload>");
                            sw.WriteLine("</pedido>");
                            break;
                        case "3":
                            sw.WriteLine("\t<archivo>" + SecurityElement.Escape(archivo) + "</archivo>");
                            sw.WriteLine("\t<directorioDownload>" + SecurityElement.Escape(pedido.directorioDownload) + "</directorioDownload>");
                            sw.WriteLine("</pedido>");
                            break;
                        case "5":
                            sw.WriteLine("\t<nroEnvio>" + pedido.nroEnvio + "</nroEnvio>");
                            sw.WriteLine("</pedido>");
                            break;
                        // For the listing, tpoArchivo is written under the tag tpoRendicion.
                        case "6":
                            sw.WriteLine("\t<tpoRendicion>" + pedido.tpoArchivo + "</tpoRendicion>");
                            sw.WriteLine("\t<fechaDesde>" + pedido.fechaDesde + "</fechaDesde>");
                            sw.WriteLine("\t<fechaHasta>" + pedido.fechaHasta + "</fechaHasta>");
                            sw.WriteLine("</pedido>");
                            break;

                    }
                }
                else
                {
                    switch (pedido.funcion)
                    {
                        // The payments upload differs from the collections one only in carrying no
                        // totals, record count or last rendición.
                        case "1":
                            sw.WriteLine("\t<nroEnvio>" + pedido.nroEnvio + "</nroEnvio>");
                            sw.WriteLine("\t<firmantes>");
                            if (pedido.firmantes != null)
                            {
                                StringBuilder datos = new StringBuilder();
                                datos.Append("\t\t");
                                foreach (XmlFirmante f in pedido.firmantes)
                                {
                                    datos.Append("<tpoDoc>" + f.tpoDoc + "</tpoDoc><nroDoc>" + f.nroDoc + "</nroDoc>");
                                }
                                sw.WriteLine(datos.ToString());
                            }
                            else
                            {
                                sw.WriteLine("\t\t<tpoDoc></tpoDoc><nroDoc></nroDoc><tpoDoc></tpoDoc><nroDoc></nroDoc><tpoDoc></tpoDoc><nroDoc></nroDoc><tpoDoc></tpoDoc><nroDoc></nroDoc><tpoDoc></tpoDoc><nroDoc></nroDoc>");
                            }
                            sw.WriteLine("\t</firmantes>");
                            sw.WriteLine("\t<archivo>" + SecurityElement.Escape(archivo) + "</archivo>");
                            sw.WriteLine("</pedido>");
                            break;
                        // Payments downloads also state the file type.
                        case "2":
                            sw.WriteLine("\t<tpoArchivo>" + pedido.tpoArchivo + "</tpoArchivo>");
                            sw.WriteLine("\t<archivo>" + SecurityElement.Escape(archivo) + "</archivo>");
                            sw.WriteLine("\t<directorioDownload>" + SecurityElement.Escape(pedido.directorioDownload) + "</directorioDownload>");
                            sw.WriteLine("</pedido>");
                            break;
                        case "3":
                            sw.WriteLine("\t<nroEnvio>" + pedido.nroEnvio + "</nroEnvio>");
                            sw.WriteLine("\t<fechaProceso>" + pedido.fechaProceso + "</fechaProceso>");
                            sw.WriteLine("</pedido>");
                            break;
                        // For this function, the process date is written under the tag fechaAlta.
                        case "4":
                            sw.WriteLine("\t<fechaAlta>" + pedido.fechaProceso + "</fechaAlta>");
                            sw.WriteLine("\t<nroEnvio>" + pedido.nroEnvio + "</nroEnvio>");
                            sw.WriteLine("</pedido>");
                            break;
                        case "5":
                            sw.WriteLine("\t<tpoRendicion>" + pedido.tpoArchivo + "</tpoRendicion>");
                            sw.WriteLine("\t<fechaDesde>" + pedido.fechaDesde + "</fechaDesde>");
                            sw.WriteLine("\t<fechaHasta>" + pedido.fechaHasta + "</fechaHasta>");
                            sw.WriteLine("</pedido>");
                            break;
                    }
                }
                // This point is reached only after the whole request has been written.
                Msg = string.Empty;
                return true;
            }
        }

        /// <summary>
        /// Permite generar los nodos utilizados por el archivo XML que invoca al web services
        /// </summary>
        /// <param name="doc">Documento que se le aplica el nodo</param>
        /// <param name="nodopadre">Nodo que le pertenecerá</param>
        /// <param name="key">Clave del nodo</param>
        /// <param name="value">Valor que posee el nodo</param>
        private static void GenNodoXML(ref XmlDocument doc, XmlElement nodopadre, string key, string value)
        {
            // Adds to nodopadre a child element named key, with no prefix or namespace, holding
            // value as a text node. XmlDocument escapes that text when it is serialized.
            XmlElement child = doc.CreateElement(string.Empty, key, string.Empty);
            XmlText text = doc.CreateTextNode(value);

            child.AppendChild(text);
            nodopadre.AppendChild(child);

            return;
        }

        /// <summary>
        /// Permite obtener la cadena xml leída en el xml indicado por parámetro
        /// </summary>
        /// <param name="cadenaXml">Cadena XML leída</param>
        /// <param name="archivo">Nombre del archivo xml con la información para el procesamiento</param>
        /// <returns>bool indicando si pudo obtener el XML o no</returns>
        public static bool GetCadenaXMLfromFile(ref string cadenaXml, string archivo, bool genlog = true)
        {
            // Cleared first, so on failure the caller is left with an empty string.
            cadenaXml = "";

            try
            {
                // FileHelper reads the request file. An XmlException or FileNotFoundException is
                // logged with the matching Respuesta error and gives false.
                cadenaXml = FileHelper.FileHelper.getXmlFromFileName(archivo);

                if (genlog)
                    Log.write("Mensaje a enviar : " + cadenaXml);

                return true;
            }
            catch (System.Xml.XmlException e)
            {
                Log.write("ERROR: " + e.StackTrace);
                Log.write("Respuesta obtenida del servidor: " + Respuesta.armarMensajeError(Respuesta.ERROR_XML, e.Message));
                return false;

            }
            catch (System.IO.FileNotFoundException ex)
            {
                Log.write("ERROR: " + ex.StackTrace);
                Log.write("Respuesta obtenida del servidor: " + Respuesta.armarMensajeError(Respuesta.ARCHIVO_ENTRADA_NO_ENCONTRADO, ex.Message));
                return false;

            }
            catch
            {
                // Any other failure logs a command-line usage text and rethrows it as a plain
                // Exception, so callers see an exception rather than false.
                string msgTerminal = "USO: WSClient.exe <xmlAEnviar> [exportar]\r\n";
                msgTerminal += "<xmlAEnviar>: path absoluto del xml de invocacion al web service\r\n";
                msgTerminal += "[exportar]: en caso de indicarse el parametro \"exportar\" NO se invoca al web service y se genera un xml de contingencia\r\n";

                Log.write("ERROR: " + msgTerminal);
                throw new Exception(msgTerminal);
            }

        }

        /// <summary>
        /// Permite obtener la lista de firmantes configurados en el App.config
        /// </summary>
        /// <returns>objeto conteniendo la lista de firmantes</returns>
        private static XmlFirmante[] CargarFirmantes()
        {
            // Reads up to five signers from tpoDoc_1/nroDoc_1 through tpoDoc_5/nroDoc_5. A pair is
            // kept only when neither value equals the empty string. A missing key gives null,
            // which this test does not count as empty.
            XmlFirmante[] firmantes = new XmlFirmante[5];
            int cantTpoDoc = 0;

            for (int i = 1; i <= 5; i++)
            {
                if (!"".Equals(ConfigurationManager.AppSettings["tpoDoc_" + i.ToString()]) && !"".Equals(ConfigurationManager.AppSettings["nroDoc_" + i.ToString()]))
                {
                    // Kept pairs are packed to the front in slot order. If only slots 2 and 5 are
                    // set, the result is a two-element array holding slot 2 and then slot 5.
                    firmantes[cantTpoDoc] = new XmlFirmante();
                    firmantes[cantTpoDoc].tpoDoc = ConfigurationManager.AppSettings["tpoDoc_" + i.ToString()];
                    firmantes[cantTpoDoc].nroDoc = ConfigurationManager.AppSettings["nroDoc_" + i.ToString()];
                    cantTpoDoc++;
                }
            }

            // An empty result is returned as null, which GenerarXMLFuncion writes as five empty
            // pairs.
            if (cantTpoDoc == 0)
                firmantes = null; //Si no tiene firmantes, debo especificarlo
            else
                Array.Resize(ref firmantes, cantTpoDoc); //Reajusto el tamaño al cantidad de documentos encontradas

            return firmantes;
        }

        /// <summary>
        /// Procesa el archivo que recibe por parámetro el método
        /// </summary>
        /// <param name="cadenaXml">Archivo con el pedido de datos realizado</param>
        /// <param name="Upload">Indica si el pedido es para subir un archivo</param>
        /// <returns>El resultado del procesamiento del pedido.</returns>
        public static string Procesar(String cadenaXml, Boolean Upload)
        {
            // Logging is on by default, and the download path and file type are empty.
            return Procesar(cadenaXml, Upload, true, "", "");

        }

        /// <summary>
        /// Procesa el archivo que recibe por parámetro el método
        /// </summary>
        /// <param name="cadenaXml">Archivo con el pedido de datos realizado</param>
        /// <param name="Upload">Indica si el pedido es para subir un archivo</param>
        /// <returns>El resultado del procesamiento del pedido.</returns>
        public static string Procesar(string cadenaXml, Boolean Upload, bool genlog)
        {
            return Procesar(cadenaXml, Upload, genlog, "", "");
        }

        /// <summary>
        /// Procesa el archivo que recibe por parámetro el método
        /// </summary>
        /// <param name="cadenaXml">Archivo con el pedido de datos realizado</param>
        /// <param name="Upload">Indica si el pedido es para subir un archivo</param>
        /// <returns>El resultado del procesamiento del pedido.</returns>
        public static string Procesar(string cadenaXml, bool Upload, bool genlog, string pathDownload)
        {
            return Procesar(cadenaXml, Upload, genlog, pathDownload, "");
        }

        /// <summary>
        /// Procesa el archivo que recibe por parámetro el método
        /// </summary>
        /// <param name="cadenaXml">Archivo con el pedido de datos realizado</param>
        /// <param name="Upload">Indica si el pedido es para subir un archivo</param>
        /// <returns>El resultado del procesamiento del pedido.</returns>
        public static string Procesar(string cadenaXml, bool Upload, bool genlog, string pathDownload, string tpoArchivo)
        {
            // Sends one request to the web service and returns the reply text or an error message
            // built by Respuesta. Crypto failures, a missing upload file and any other exception
            // are not rethrown but mapped to ERROR_ENCRIPCION, ARCHIVO_A_IMPORTAR_NO_ENCONTRADO
            // and ERROR_COMUNICACIONES. Upload decides which of ProcesarUpload (before the call)
            // or ProcesarDownload (after it) runs, and only one runs per call.
            string respuestaWS = "";
            //RUTINAS PARA INTERACTUAR CON EL WEB SERVICE
            XMLValidator validador = new XMLValidator();

            // An invalid request is never sent; the validator's message comes back as an ERROR_XML
            // response.
            if (!validador.Validate(cadenaXml))
            {
                Log.write("Error en la Validación del mensaje. " + validador.getErrorMessage());
                return Respuesta.armarMensajeError(Respuesta.ERROR_XML, validador.getErrorMessage());
            }

            Log.write("Mensaje validado correctamente");

            // el archivo de configuracion (App.Config) es analizado para evitar condiciones
            // no permitidas
            string mensajeError = CheckConfigurationData();
            // This check sits outside the try block, so if encripta or desencripcion_automatica
            // cannot be parsed, the exception reaches Procesar's caller.
            if (mensajeError != null) return mensajeError;

            try
            {
                //Si el pedido es para subir un archivo.... (funcion 1)
                if (Upload)
                {
                    // ProcesarUpload fills this stream with the zipped, or zipped and encrypted,
                    // attachment.
                    MemoryStream anexoXMLW = new MemoryStream();
                    string nuevoCadenaXml = ProcesarUpload(cadenaXml, ref anexoXMLW);

                    // Buscar ERROR en xml modificado
                    int pError;
                    // The helpers signal failure by prefixing #ERROR. The six marker characters
                    // are dropped and the rest is returned, so "#ERROR<msg>" yields "<msg>".
                    if ((pError = nuevoCadenaXml.IndexOf("#ERROR")) > -1) return nuevoCadenaXml.Substring(pError + 6);

                    // Se envía el XML al Web Service
                    respuestaWS = Coordinador.InvokeprocesarWS(nuevoCadenaXml, anexoXMLW.ToArray());
                    if (genlog) Log.write("Respuesta recibida del servidor: " + respuestaWS);

                    // Buscar ERROR en xml recibido del webservice
                    if ((pError = respuestaWS.IndexOf("#ERROR")) > -1) return respuestaWS.Substring(pError + 6);

                    return respuestaWS;
                }
                else
                {
                    //Si la función no es de subir un archivo (Solicitud, importación, descarga de archivos)
                    MemoryStream anexoXML = new MemoryStream();
                    // Calls other than uploads send an empty attachment.
                    respuestaWS = Coordinador.InvokeprocesarWS(cadenaXml, anexoXML.ToArray());

                    // Buscar ERROR en xml recibido del webservice
                    int pError;
                    if ((pError = respuestaWS.IndexOf("#ERROR")) > -1) return respuestaWS.Substring(pError + 6);

                    // pathDownload is where ProcesarDownload extracts any file returned by the
                    // bank.
                    string xmlDescomprimido = ProcesarDownload(cadenaXml, respuestaWS, pathDownload);

                    // Buscar ERROR en xml modificado
                    if ((pError = xmlDescomprimido.IndexOf("#ERROR")) > -1) return xmlDescomprimido.Substring(pError + 6);

                    // ProcesarDownload's result is preferred. The raw reply is returned only when
                    // processing yields an empty string.
                    if (!("".Equals((xmlDescomprimido))))
                        return xmlDescomprimido;
                    else
                        return respuestaWS;
                }
            }

            catch (RuntimeCryptoException rcex)
            {
                Log.write("Error: " + rcex.StackTrace);
                return Respuesta.armarMensajeError(Respuesta.ERROR_ENCRIPCION);
            }
            catch (FileNotFoundException fnfe)
            {
                Log.write("Error: " + fnfe.StackTrace);
                return Respuesta.armarMensajeError(Respuesta.ARCHIVO_A_IMPORTAR_NO_ENCONTRADO);
            }
            catch (Exception ex)
            {
                Log.write("Error: " + ex.StackTrace);
                Log.write(ex.Message);
                return Respuesta.armarMensajeError(Respuesta.ERROR_COMUNICACIONES);
            }

        }

        /// <summary>
        /// Procesa el archivo indicando los pasos para el upload del mismo al web services
        /// </summary>
        /// <param name="cadenaXml">Pedido de datos a enviar</param>
        /// <param name="anexo">Archivo comprimido a enviar en la transacción</param>
        /// <returns></returns>
        private static string ProcesarUpload(string cadenaXml, ref MemoryStream anexo)
        {
            // Prepares an outgoing request. When it names an archivo and no directorioDownload,
            // the method reads that file and zips it, then signs the file's MD5 hash and the
            // signers' hash with the client certificate's private key. Under strong encryption it
            // also 3DES-encrypts the zip and wraps the 3DES key with the bank certificate. A
            // module 001 function 7 request instead gets its datos signed and optionally
            // encrypted. Any other request is returned unchanged.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(cadenaXml);
            XmlNode node = doc.SelectSingleNode("//archivo");
            string nombreArchivo = "";
            if (node != null)
            {
                nombreArchivo = node.InnerText;
            }

            node = doc.SelectSingleNode("//directorioDownload");
            string directorioDownload = "";
            if (node != null)
            {
                directorioDownload = node.InnerText;
            }

            //SOLO SI EL XML TRAE ARCHIVO Y NO DIRECTORIO DE DESCARGA SE TRATA DE UN UPLOAD.
            if (!"".Equals(nombreArchivo) && "".Equals(directorioDownload))
            {
                // encripta turns on strong encryption. Boolean.Parse accepts true or false in any
                // case and throws on a missing key, which Procesar reports as
                // ERROR_COMUNICACIONES.
                bool strongEncryption = (Boolean.Parse(ConfigurationManager.AppSettings["encripta"]));

                MemoryStream anexoXml = new MemoryStream();

                byte[] file = null;

                try
                {
                    //si no puede abrir el archivo del nombre tira excepcion!
                    file = FileHelper.FileHelper.getFileDataFromXml(cadenaXml);
                }
                catch (Exception e)
                {
                    // Any read error is reported as a missing file, so Procesar answers
                    // ARCHIVO_A_IMPORTAR_NO_ENCONTRADO.
                    Log.write("El archivo a exportar no fue encontrado. " + e.Message);
                    throw new FileNotFoundException(
                        "Archivo [" + nombreArchivo + "] no encontrado");
                }

                // The converted bytes are the ones zipped and hashed, so the signature covers them
                // and not the file as stored on disk.
                file = FileHelper.FileHelper.convertToUnixFormat(file);

                Log.write("Comprimiendo el archivo ...");
                //SEGUN LA CONFIGURACION (KEY=ENCRIPTA) SE PROCEDERA A ENCRIPTAR CON SEGURIDAD HABILITADA O INHABILITADA
                if (strongEncryption)
                {
                    // With strong encryption, the zip goes to a local stream that is encrypted
                    // into anexo later. Without it, the zip goes straight into anexo, the
                    // attachment that Procesar sends.
                    Ziper.CompressFile(file, ref anexoXml, Path.GetFileNameWithoutExtension(nombreArchivo));
                }
                else
                {
                    Ziper.CompressFile(file, ref anexo, Path.GetFileNameWithoutExtension(nombreArchivo));
                }
                Log.write("El archivo fue comprimido exitosamente");
                // FIN - COMPRESION DE ARCHIVO PARA EL UPLOAD

                string X509SearchString = ConfigurationManager.AppSettings["X509SearchString"];
                string X509StoreName = ConfigurationManager.AppSettings["X509StoreName"];
                string X509StoreNameCuit = ConfigurationManager.AppSettings["X509StoreNameCuit"];
                X509Class x509certificado = null;
                try
                {
                    // The client certificate is looked up in the certificate store using the
                    // search string, store name and CUIT settings. If it cannot be found, the
                    // request stops with a #ERROR message naming the store.
                    x509certificado = new X509Class(X509SearchString, X509StoreName, X509StoreNameCuit, X509CertificateType.X509CertificateStore);
                }
                catch (Exception e)
                {
                    string mensajeError = Respuesta.armarMensajeErrorConReemplazo(Respuesta.CERTIFICADO_CLIENTE_NO_INSTALADO, e.Message, "XXXX", X509StoreName);
                    Log.write("Error: " + mensajeError);
                    return "#ERROR" + mensajeError;
                }

                // The lower-case MD5 hash of the file bytes is encrypted with the client's private
                // key into lower-case hex, giving firmaArchivo.
                string hashCreado = x509certificado.MD5HashCreate(file).ToLower();

                string firmaArchivo = "";
                try
                {
                    firmaArchivo = RSABCHelper.RSABCHelper.EncryptRSA(x509certificado, hashCreado, TypeKey.PrivateKey, StringType.Hex).ToLower();
                }

                catch (Exception exc)
                {
                    // Signing errors are raised again as RuntimeCryptoException, which Procesar
                    // turns into ERROR_ENCRIPCION.
                    Log.write("Error: " + exc.Message);
                    throw new RuntimeCryptoException();
                }

                string directorioPath = "";
                string clave = "";

                // PROCESO DE ENCRIPTACION DE 3DES Y CLAVE 3DES CON CERTIFICADO
                if (strongEncryption)
                {
                    // TripleDESEncrypt writes the encrypted zip into anexo, replacing the plain
                    // attachment. Its returned string is what the bank certificate encrypts into
                    // clave below.
                    string cadenaXmlStrongEncrypted = x509certificado.TripleDESEncrypt(anexoXml, ref anexo);

                    // grabar archivo
                    directorioPath =
                        Path.GetDirectoryName(nombreArchivo) +
                        Path.DirectorySeparatorChar +
                        Path.GetFileNameWithoutExtension(nombreArchivo) +
                        ".3des";

                    // A copy of the encrypted attachment is saved beside the source file with a
                    // .3des extension (D:\out\env01.txt gives D:\out\env01.3des), and that path
                    // later replaces archivo in the XML.
                    File.WriteAllBytes(directorioPath, anexo.ToArray());

                    string certificadobanco = ConfigurationManager.AppSettings["certificadoBanco"];
                    X509Class certificadorcert = null;
                    try
                    {
                        // The bank certificate is named by the certificadoBanco setting. If it
                        // fails to load, the request stops with CERTIFICADO_BANCO_NO_ENCONTRADO.
                        certificadorcert = new X509Class(certificadobanco);
                    }
                    catch (Exception e)
                    {
                        string mensajeError = Respuesta.armarMensajeError(Respuesta.CERTIFICADO_BANCO_NO_ENCONTRADO, e.Message);
                        Log.write("Error: " + mensajeError);
                        return "#ERROR" + mensajeError;
                    }
                    // The 3DES key material is encrypted with the bank's public key into
                    // lower-case hex, so only the bank can unwrap it.
                    clave = RSABCHelper.RSABCHelper.EncryptRSA(certificadorcert, cadenaXmlStrongEncrypted, TypeKey.PublicKey, StringType.Hex).ToLower();
                }
                // The signer hash covers the inner XML of the firmantes element as it stands after
                // parsing. If several such elements exist, the last one is used.
                XmlNodeList datos = doc.GetElementsByTagName("firmantes");
                string firmantesValue = "";
                foreach (XmlNode nodes in datos)
                {
                    firmantesValue = nodes.InnerXml;
                }

                string hashCreadoFirmante = x509certificado.MD5HashCreate(firmantesValue);

                //crea un firmaFirmante usando el certificado deste lado
                string firmaFirmante = RSABCHelper.RSABCHelper.EncryptRSA(x509certificado, hashCreadoFirmante.ToLower(), TypeKey.PrivateKey, StringType.Hex);

                // APLICACION DE FIRMAS

                //AGREGAR NODOS FIRMANTE Y FIRMAARCHIVO
                XmlElement firmaArchivo_elem = doc.CreateElement("firmaArchivo");
                firmaArchivo_elem.InnerText = firmaArchivo;
                // Both signatures are appended as the last children of the root.
                doc.DocumentElement.AppendChild(firmaArchivo_elem);

                XmlElement firmaFirmante_elem = doc.CreateElement("firmaFirmante");
                firmaFirmante_elem.InnerText = firmaFirmante;
                doc.DocumentElement.AppendChild(firmaFirmante_elem);
                //FIN  - AGREGAR NODOS FIRMANTE Y FIRMAARCHIVO

                //GRABAR EN XML SI ES QUE SE ESCOJE UTIL SEGURIDAD ALTA
                if (strongEncryption)
                {
                    // archivo is removed and added again at the end holding the .3des path,
                    // followed by clave3Des with the wrapped key.
                    XmlNode nodoArchivo = doc.SelectSingleNode("//archivo");
                    nodoArchivo.ParentNode.RemoveChild(nodoArchivo);
                    XmlElement archivo = doc.CreateElement("archivo");
                    archivo.InnerText = directorioPath;
                    doc.DocumentElement.AppendChild(archivo);

                    XmlElement claveR = doc.CreateElement("clave3Des");
                    claveR.InnerText = clave;
                    doc.DocumentElement.AppendChild(claveR);
                }
                //FIN - GRABAR EN XML

                return doc.OuterXml;
            }
            else
            {
                // Only a module 001 request with function 7 is changed in this branch. The callers
                // in this class send functions 1 to 6, so their requests leave through the
                // unchanged return at the end.
                bool strongEncryption = (Boolean.Parse(ConfigurationManager.AppSettings["encripta"]));

                // A request missing moduloRioserv or funcion throws here, and Procesar reports
                // ERROR_COMUNICACIONES.
                string moduloRioserv = doc.SelectSingleNode("//moduloRioserv").InnerText;
                string funcion = doc.SelectSingleNode("//funcion").InnerText;

                if (moduloRioserv != null && moduloRioserv.Equals("001") && funcion != null && funcion.Equals("7"))
                {
                    // si es la funcion 7 :( PARA FUNCION 1,3,4 Y 5 DE ESTE MODULO NO SE NECESITA CAPTURAR NODOS )
                    //consigue el nodo datos para hacer hash
                    XmlNodeList firmantes = doc.GetElementsByTagName("firmantes");

                    // As in the upload branch, the signer hash uses the inner XML of the last
                    // firmantes element.
                    string firmantesValue = "";
                    foreach (XmlNode nodes in firmantes)
                    {
                        firmantesValue = nodes.InnerXml;
                    }

                    string X509SearchString = ConfigurationManager.AppSettings["X509SearchString"];
                    string X509StoreName = ConfigurationManager.AppSettings["X509StoreName"];
                    string X509StoreNameCuit = ConfigurationManager.AppSettings["X509StoreNameCuit"];
                    X509Class x509certificado = null;
                    try
                    {
                        x509certificado = new X509Class(X509SearchString, X509StoreName, X509StoreNameCuit, X509CertificateType.X509CertificateStore);
                    }
                    catch (Exception e)
                    {
                        string mensajeError = Respuesta.armarMensajeErrorConReemplazo(Respuesta.CERTIFICADO_CLIENTE_NO_INSTALADO, e.Message, "XXXX", X509StoreName);
                        Log.write("Error: " + mensajeError);
                        return "#ERROR" + mensajeError;
                    }

                    string hashCreado = x509certificado.MD5HashCreate(firmantesValue);
                    string firmaFirmante = RSABCHelper.RSABCHelper.EncryptRSA(x509certificado, hashCreado.ToLower(), TypeKey.PrivateKey, StringType.Hex);

                    // firmaFirmante is added only when absent, so a request that is already signed
                    // keeps its first signature.
                    if (doc.SelectSingleNode("//firmaFirmante") == null)
                    {
                        XmlElement firmaFirmante_elem = doc.CreateElement("firmaFirmante");
                        firmaFirmante_elem.InnerText = firmaFirmante;
                        doc.DocumentElement.AppendChild(firmaFirmante_elem);
                    }
                    // Consigue el nodo datos para hacer hash
                    XmlNodeList datos = doc.GetElementsByTagName("datos");
                    // datosValue keeps the plaintext inner XML of the last datos element, captured
                    // before any encryption, and it is what the firma_documentos hash covers
                    // later.
                    string datosValue = "";
                    foreach (XmlNode nodes in datos)
                    {
                        datosValue = nodes.InnerXml;
                    }

                    bool ya_esta_cifrado = false;
                    foreach (XmlNode nodes in datos)
                    {
                        // The //documentos_encriptados path searches the whole document, not just
                        // this datos node. Such an element anywhere marks the data as already
                        // encrypted and prevents a second encryption.
                        if (nodes.SelectSingleNode("//documentos_encriptados") != null)
                        {
                            ya_esta_cifrado = true;
                            break;
                        }
                    }

                    if (strongEncryption && !ya_esta_cifrado)
                    {
                        string datosEncriptados = "";
                        try
                        {

                            string certificadobanco = ConfigurationManager.AppSettings["certificadoBanco"];
                            X509Class certificadorcert = null;
                            try
                            {
                                certificadorcert = new X509Class(certificadobanco);
                            }
                            catch (Exception e)
                            {
                                string mensajeError = Respuesta.armarMensajeError(Respuesta.CERTIFICADO_BANCO_NO_ENCONTRADO, e.Message);
                                Log.write("Error: " + mensajeError);
                                return "#ERROR" + mensajeError;
                            }

                            // The plaintext datos is RSA-encrypted with the bank's public key into
                            // hex.
                            datosEncriptados = RSABCHelper.RSABCHelper.EncryptRSA(certificadorcert, datosValue, TypeKey.PublicKey, StringType.Hex);

                        }
                        catch (Exception e)
                        {
                            Log.write("Error: " + e.StackTrace);
                            // Other failures while encrypting are raised as
                            // RuntimeCryptoException, which Procesar maps to ERROR_ENCRIPCION.
                            throw new RuntimeCryptoException();
                        }

                        // remove the nodes
                        foreach (XmlNode nodes in datos) nodes.RemoveAll();

                        // After being emptied, the datos content is replaced by a single
                        // documentos_encriptados element holding the hex text.
                        XmlElement datosEncriptados_elem = doc.CreateElement("documentos_encriptados");
                        datosEncriptados_elem.InnerText = datosEncriptados;
                        foreach (XmlNode nodes in datos) nodes.AppendChild(datosEncriptados_elem);
                    }

                    // ahora hacer hash de nodo datos
                    string hashCreadoDatos = x509certificado.MD5HashCreate(datosValue);
                    string firmaDocumentos = RSABCHelper.RSABCHelper.EncryptRSA(x509certificado, hashCreadoDatos.ToLower(), TypeKey.PrivateKey, StringType.Hex);

                    // add firma_documentos node
                    if (doc.SelectSingleNode("//firma_documentos") == null)
                    {
                        XmlElement firma_documentos_elem = doc.CreateElement("firma_documentos");
                        firma_documentos_elem.InnerText = firmaDocumentos;
                        doc.DocumentElement.AppendChild(firma_documentos_elem);
                    }
                    return doc.OuterXml;
                }
            }

            return cadenaXml;
        }

        /// <summary>
        /// Chequea que la configuración del App.config sea consistente y válida. App.config
        /// contiene el seteo de la seguridad alta o baja.
        /// </summary>      
        /// <returns>mensaje de error si hay inconsistencias en el App.config, null en caso contrario</returns>
        private static string CheckConfigurationData()
        {
            // Automatic decryption requires strong encryption. desencripcion_automatica true with
            // encripta false returns the ERROR_TAGS_ENCR_DESENCR message, and every other
            // combination returns null. Both keys must hold true or false, or Boolean.Parse
            // throws.
            bool strongEncryption = (Boolean.Parse(ConfigurationManager.AppSettings["encripta"]));

            if (Boolean.Parse(ConfigurationManager.AppSettings["desencripcion_automatica"]) && !strongEncryption)
            {
                Log.write("Error " + Respuesta.armarMensajeError(Respuesta.ERROR_TAGS_ENCR_DESENCR));
                return Respuesta.armarMensajeError(Respuesta.ERROR_TAGS_ENCR_DESENCR);
            }

            return null;
        }

        /// <summary>
        /// PARA EL PROCESO ENCARGADO DE TOMAR RESPUESTA DEL BANCO
        /// Esta funcion procesa la respuesta del web services
        /// y genera los archivos decodificados y descomprimidos.
        /// </summary>
        /// <param name="cadenaXml">el datapaq a enviar, con todos sus respectivos campos para procesar</param>
        /// <param name="cadenaXmlRespuesta">respuesta del web services a descomprimimir y decodificar</param>
        /// <returns>si en el datapq venia la claver archivo, retorna la respuesta en bruto</returns>
        private static string ProcesarDownload(string cadenaXml, string cadenaXmlRespuesta, string pathDownload)
        {
            // ACLARACION DE VARIABLES :
            // cadenaXmlRespuesta : respuesta del BANCO XML SIN PROCESAR
            // cadenaXml : XML DATAPAQ PROCESADO ANTERIORMENTE.
            //

            XmlDocument doc = new XmlDocument();
            // Processes a reply. It extracts the base64 attachment in the reply's archivo element
            // into pathDownload, first decrypting it under strong encryption with the 3DES key
            // from claveTripleDes. When the reply has a firma, it then checks the bank's signature
            // over the datos, either as received or after local decryption. It returns the reply's
            // XML after covertSpecialCharacter, or an error message from Respuesta.
            doc.LoadXml(cadenaXmlRespuesta);

            // LECTURA DE XMLS PROPIOS Y RECIBIDOS.
            XmlDocument docpropio = new XmlDocument();
            docpropio.LoadXml(cadenaXml);
            XmlNode node = doc.SelectSingleNode("//archivo");
            XmlNode nodeOrig = docpropio.SelectSingleNode("//archivo");
            XmlNode directorioOrig = docpropio.SelectSingleNode("//directorioDownload");

            XmlNode datosEncriptados = doc.SelectSingleNode("//datosEncriptados");
            // FIN - LECTURA

            // PROCESO DE DESCOMPRESION DE ARCHIVOS
            string downloadFilePath = "";
            string datosFirmados = "";
            // A file is expected only when the reply has archivo and the request itself has
            // directorioDownload. The target path joins that directory with the request's archivo
            // name, so D:\rnd and R0001.txt give D:\rnd\R0001.txt.
            if (null != node && null != directorioOrig)
            {
                downloadFilePath = Path.Combine(directorioOrig.InnerText, nodeOrig.InnerText);
            }
            // donde bajar Busco en mi XML el nodo que se bajo y el directorio de descarga

            // chequear el flag strongEncryption
            Boolean strongEncryption = (Boolean.Parse(ConfigurationManager.AppSettings["encripta"]));

            // PROCESO DE DESENCRIPCION 3DES 
            // ENCRIPTADA CON LA CLAVE PUBLICA DEL CLIENTE
            // CLAVE PRIVADA DEL CLIENTE PARA LA DESENCRIPCION.
            string clave3DesDesencriptada = "";
            string X509SearchString = ConfigurationManager.AppSettings["X509SearchString"];
            string X509StoreName = ConfigurationManager.AppSettings["X509StoreName"];
            string X509StoreNameCuit = ConfigurationManager.AppSettings["X509StoreNameCuit"];
            X509Class x509certificado = null;
            try
            {

                // The client certificate is loaded even without strong encryption, because the
                // signature check also hashes with it. A missing certificate ends with a #ERROR
                // message.
                x509certificado = new X509Class(X509SearchString, X509StoreName, X509StoreNameCuit, X509CertificateType.X509CertificateStore);
            }
            catch (Exception e)
            {
                Log.write("Error: " + e.StackTrace);
                return "#ERROR" + Respuesta.armarMensajeErrorConReemplazo(Respuesta.CERTIFICADO_CLIENTE_NO_INSTALADO, e.Message, "XXXX", X509StoreName);
            }

            if (strongEncryption)
            {
                XmlDocument docrec = new XmlDocument();
                docrec.LoadXml(cadenaXmlRespuesta);
                // The 3DES key arrives encrypted for the client and is decrypted with the client's
                // private key. Without a claveTripleDes element it stays empty.
                XmlNode clave3DesNode = docrec.SelectSingleNode("//claveTripleDes");
                if (null != clave3DesNode)
                {
                    clave3DesDesencriptada = RSABCHelper.RSABCHelper.DecryptRSA(x509certificado, clave3DesNode.InnerText, TypeKey.PrivateKey, StringType.Hex);
                }
            }

            if (!"".Equals(downloadFilePath) && node != null && node.InnerText.Length > 0)
            {
                // The attachment is base64 split into lines, and the \n characters are stripped
                // before decoding.
                byte[] file = Convert.FromBase64String(node.InnerText.Replace("\n", ""));

                // PROCESO DE DESCOMPRESION 
                MemoryStream ms = new MemoryStream();

                MemoryStream msComprimido = new MemoryStream();
                MemoryStream fileMemory = new MemoryStream(file);
                // DESENCRIPTAR 3DES
                if (strongEncryption)
                {
                    try
                    {
                        // Decryption failures surface as RuntimeCryptoException, which Procesar
                        // maps to ERROR_ENCRIPCION.
                        x509certificado.TripleDESDecrypt(fileMemory, ref ms, clave3DesDesencriptada);
                    }
                    catch (Exception e)
                    {
                        Log.write("Error: " + e.StackTrace);
                        throw new RuntimeCryptoException();
                    }
                }
                // FIN - PROCESO DE DESENCRIPCION 3DES 

                try
                {
                    //ZIP... DECOMPRESION
                    if (strongEncryption)
                    {
                        // The zip is extracted into pathDownload, the directory Procesar received,
                        // not the request's directorioDownload. A decompression error returns the
                        // ERROR_COMPACTACION message without the #ERROR marker, so Procesar
                        // returns it as the result.
                        Ziper.DecompressFileToDirectory(ms.ToArray(), pathDownload);
                    }
                    else
                    {
                        Ziper.DecompressFileToDirectory(fileMemory.ToArray(), pathDownload);
                    }
                    //FIN - ZIP DECOMPRESION
                }
                catch (Exception e)
                {
                    Log.write("Error: " + e.StackTrace);
                    return Respuesta.armarMensajeError(Respuesta.ERROR_COMPACTACION);
                }
                // FIN DE PROCESO DE DESCOMPRESION 

                string archivoResultado = Encoding.ASCII.GetString(msComprimido.ToArray());
                if (archivoResultado.Length > 0)
                {
                    // write compressed output
                    StreamWriter sw = new StreamWriter(downloadFilePath);
                    sw.Write(archivoResultado);
                    sw.Close();
                }

                string firmaArchivo = doc.SelectSingleNode("//firmaArchivo").InnerText;

            }

            // FIRMA DE PROCESO


            bool strongD;
            // desencripcion_automatica decides whether the signature is checked over the datos as
            // received or over datosEncriptados decrypted locally.
            strongD = Boolean.Parse(ConfigurationManager.AppSettings["desencripcion_automatica"]);
            XmlNode firma = doc.SelectSingleNode("//firma");
            // Without a non-empty firma element, the reply is returned without any signature
            // check.
            if ((null != firma)
                && firma.InnerText.Length > 0)
            {
                if (datosFirmados == null || "".Equals(datosFirmados))
                {
                    // ESTE PROCESO SOLO SE INICIA SI 
                    // EL PROPIO ARCHIVO O 
                    // POR QUE SE EJERCE LA DESENCRIPCION 
                    // AUTOMATICA
                    if (!strongEncryption || strongEncryption & strongD)
                    {
                        // definiendo datos a comprobar
                        // el firmado debe ser sobre lo encriptado
                        XmlNode datosNode = doc.SelectSingleNode("//datos");
                        if (null != datosNode)
                        {
                            string datosInnerXml = datosNode.InnerXml;
                            datosInnerXml = XMLValidator.covertSpecialCharacter(datosInnerXml);
                            // The hashed text is the datos inner XML after covertSpecialCharacter,
                            // wrapped again in <datos> tags.
                            datosFirmados = "<datos>" + datosInnerXml + "</datos>";
                        }
                        else
                        {
                            return Respuesta.armarMensajeError(Respuesta.MENSAJE_118);
                        }
                    }
                    else
                    {
                        // no hay documentos encriptados para chequear en este respuesta
                        if (null == datosEncriptados)
                        {
                            // With strong encryption on and automatic decryption off, the signed
                            // text comes from decrypting datosEncriptados. A reply without that
                            // element yields MENSAJE_119.
                            return Respuesta.armarMensajeError(Respuesta.MENSAJE_119);
                        }

                        datosFirmados = DesencriptarData(datosEncriptados, clave3DesDesencriptada);
                    }

                    // el bcra solamente pude verifcar en desencriptado por lo tanto
                    // si te interesa la firma debes hacer en desencriptado
                    string firmabcra = firma.InnerText;
                    string certificadobanco = ConfigurationManager.AppSettings["certificadoBanco"];
                    X509Class certificadorcert = null;
                    try
                    {
                        certificadorcert = new X509Class(certificadobanco);
                    }
                    catch (Exception e)
                    {
                        Log.write("Error: " + e.StackTrace);
                        return "#ERROR" + Respuesta.armarMensajeError(Respuesta.CERTIFICADO_BANCO_NO_ENCONTRADO, e.Message);
                    }
                    // Decrypting the bank's firma with the bank's public key yields the hash the
                    // bank signed. MD5HashCompare checks it against the hash of datosFirmados, and
                    // a mismatch returns FIRMA_DIG_INVALIDA.
                    string datosDesencriptados = RSABCHelper.RSABCHelper.DecryptRSA(certificadorcert, firmabcra, TypeKey.PublicKey, StringType.Hex);

                    if (!x509certificado.MD5HashCompare(datosFirmados, datosDesencriptados))
                    {
                        return Respuesta.armarMensajeError(Respuesta.FIRMA_DIG_INVALIDA);
                    }
                }
            }

            // On success, the whole reply is returned after covertSpecialCharacter.
            return XMLValidator.covertSpecialCharacter(doc.InnerXml);
        }

        /// <summary>
        /// PARA EL PROCESO ENCARGADO DE TOMAR RESPUESTA DEL BANCO
        /// Esta funcion desencripta los datos dentro del campo 
        /// datosEncriptados mediante la clave private de seguridad del User.
        /// </summary>
        /// <param name="root">nodo root para busqueda de datosEncriptados</param>
        /// <param name="clave3DesDesencriptada">clave 3Des desencriptada</param>
        /// <returns>cadena string con datos desencriptados listos para procesar la firma</returns>
        private static string DesencriptarData(XmlNode root, string clave3DesDesencriptada)
        {
            // Recovers the text inside datosEncriptados for the signature check: it base64-decodes
            // the text, 3DES-decrypts it with the key already unwrapped by the caller, and reads
            // the bytes as ASCII. Certificate lookup errors are not caught here and reach
            // Procesar's general catch.
            String datosDesencriptados = "";
            String X509SearchString = ConfigurationManager.AppSettings["X509SearchString"];
            String X509StoreName = ConfigurationManager.AppSettings["X509StoreName"];
            String X509StoreNameCuit = ConfigurationManager.AppSettings["X509StoreNameCuit"];
            X509Class x509certificado = new X509Class(X509SearchString, X509StoreName, X509StoreNameCuit, X509CertificateType.X509CertificateStore);

            Boolean strongEncryption = (Boolean.Parse(ConfigurationManager.AppSettings["encripta"]));

            // The // search starts from the document, so this finds the first datosEncriptados in
            // the reply whatever node is passed as root.
            XmlNode datosEncriptados = root.SelectSingleNode("//datosEncriptados");
            if (null != datosEncriptados && !"".Equals(datosEncriptados))
            {
                Base64 b = new Base64();
                byte[] file = b.decode(datosEncriptados.InnerText);

                MemoryStream ms = new MemoryStream();
                MemoryStream fileMemory = new MemoryStream(file);

                if (strongEncryption)
                {
                    try
                    {
                        x509certificado.TripleDESDecrypt(fileMemory, ref ms, clave3DesDesencriptada);
                    }
                    catch (Exception e)
                    {
                        Log.write("Error: " + e.StackTrace);
                        throw new RuntimeCryptoException();
                    }
                }
                // Without strong encryption nothing is written to ms and the result is empty. The
                // only caller reaches this method with strong encryption on.
                datosDesencriptados = Encoding.ASCII.GetString(ms.ToArray());
            }
            return datosDesencriptados;
        }

        /// <summary>
        /// Busca archivos con la extensión indicada y los guarda en un datatable.
        /// </summary>
        /// <param name="pathbuscar">es la ruta de la carpeta a procesar para extraer los archivos recursivamente</param>
        /// <param name="extension">la extension de los archivos buscados</param>
        /// <returns></returns>
        public static DataTable BuscarArchivosCarpeta(string pathbuscar, string extension)
        {
            // Lists every file with the given extension under pathbuscar and all its subfolders.
            // Each goes into a two-column table holding its full path and creation time. The
            // extension is given without the dot, so "txt" searches "*.txt". Columns added by name
            // alone are string-typed, so the creation time is stored as text.
            DataTable tabla = new DataTable();
            tabla.Columns.Add("Nombre");
            tabla.Columns.Add("FechaProceso");

            // A missing folder makes GetFiles throw to the caller.
            DirectoryInfo dir = new DirectoryInfo(pathbuscar);
            FileInfo[] ficheros = dir.GetFiles("*." + extension, SearchOption.AllDirectories);

            foreach (FileInfo archivos in ficheros)
            {
                DataRow fila = tabla.NewRow();
                fila["Nombre"] = archivos.FullName;
                fila["FechaProceso"] = archivos.CreationTime;
                tabla.Rows.Add(fila);
            }
            return tabla;
        }

        /// <summary>
        /// Busca archivos con el string archivo en la carpeta path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="archivo"></param>
        /// <returns></returns>
        public static bool CheckFileExistInFolder(string path, string archivo, ref string pathfound)
        {
            // archivo is used as a search pattern over path and all its subfolders, so * or ? in
            // it act as wildcards. pathfound receives the folder of the first match in the order
            // Directory.GetFiles returns, and stays unchanged when nothing matches. A missing path
            // throws, which the callers' catch blocks log.
            string[] fullpath = Directory.GetFiles(path, archivo, SearchOption.AllDirectories);
            if (fullpath.Length > 0)
            {
                pathfound = Path.GetDirectoryName(fullpath[0]);
                return File.Exists(fullpath[0]);
            }
            else
            {
                return false;
            }

        }
    }
}
