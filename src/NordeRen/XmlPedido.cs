/*
 * Datos de un pedido al banco, que GenerarXMLFuncion escribe en el XML del pedido.
 * Cada campo queda vacío hasta que se lo asigna.
 */
namespace NordeRen
{
    public class XmlPedido
    {
        public string moduloRioserv = "";
        public string funcion = "";
        public string codproducto = "";
        public string instancia = "";
        public string nroEnvio = "";
        public string cuit = "";
        public string cant_reg = "";
        public string importevto1 = "";
        public string importevto2 = "";
        public string ult_rendic = "";
        public string fechaDesde = "";
        public string fechaHasta = "";
        public string fechaProceso = "";
        public string tpoArchivo = "";
        public string directorioDownload = "";
        public string marEmpresa = "";
        public XmlFirmante[] firmantes;
    }

    /// <summary>
    /// Firmante del envío, tomado de tpoDoc_N y nroDoc_N del App.config
    /// </summary>
    public class XmlFirmante
    {
        public string tpoDoc = "";
        public string nroDoc = "";
    }
}
