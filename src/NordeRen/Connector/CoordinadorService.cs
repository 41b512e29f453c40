/*
 * SOAP client proxy for the Coordinador service, built on SoapHttpClientProtocol. Each remote
 * operation has a blocking method plus a Begin/End pair for the asynchronous pattern. Every call
 * serializes its arguments in RPC style, posts them to Url with an empty SOAPAction, and returns
 * the reply element named result as slot 0 of the result array. Url, Proxy and ClientCertificates
 * are inherited settings that must be set before a call; Coordinador sets all three and then calls
 * only procesarWS.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace NordeRen.Connector
{
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these members. The binding attribute names
    /// the WSDL binding and the namespace that this class targets.
    /// </summary>
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "CoordinadorBinding", Namespace = "http://logicaws.wsdl/CoordinadorBinding/")]
    public class CoordinadorService : SoapHttpClientProtocol
    {
        /// <summary>
        /// No endpoint is set here, so Url must be assigned before the first call.
        /// </summary>
        public CoordinadorService()
        {
        }

        [SoapRpcMethod("", RequestNamespace = "http://tempuri.org/logicaws.Coordinador", ResponseNamespace = "http://tempuri.org/logicaws.Coordinador")]
        [return: SoapElement("result")]
        public string getDatos(string cadenaXML)
        {
            // The string given to Invoke must equal this method's name, because the framework
            // finds the SoapRpcMethod attribute through that name. Renaming one without the other
            // breaks the call.
            object[] results = this.Invoke("getDatos", new object[] { cadenaXML });
            return (string)results[0];
        }

        public IAsyncResult BegingetDatos(string cadenaXML, AsyncCallback callback, object asyncState)
        {
            // BeginInvoke reuses the attributes of the synchronous method named in the string. To
            // collect the reply, pass the returned IAsyncResult to EndgetDatos.
            return this.BeginInvoke("getDatos", new object[] { cadenaXML }, callback, asyncState);
        }

        public string EndgetDatos(IAsyncResult asyncResult)
        {
            // EndInvoke waits until the reply arrives and rethrows any fault raised during the
            // call.
            object[] results = this.EndInvoke(asyncResult);
            return (string)results[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://tempuri.org/logicaws.Coordinador", ResponseNamespace = "http://tempuri.org/logicaws.Coordinador")]
        [return: SoapElement("result")]
        public string getDatosArchivo(string cadenaXML)
        {
            object[] results = this.Invoke("getDatosArchivo", new object[] { cadenaXML });
            return (string)results[0];
        }

        public IAsyncResult BegingetDatosArchivo(string cadenaXML, AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("getDatosArchivo", new object[] { cadenaXML }, callback, asyncState);
        }

        public string EndgetDatosArchivo(IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return (string)results[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://tempuri.org/logicaws.Coordinador", ResponseNamespace = "http://tempuri.org/logicaws.Coordinador")]
        [return: SoapElement("result")]
        public object getDatosArchivoAnexo(string cadenaXML)
        {
            object[] results = this.Invoke("getDatosArchivoAnexo", new object[] { cadenaXML });
            // The result is returned untyped, as whatever object the serializer produced for the
            // reply.
            return results[0];
        }

        public IAsyncResult BegingetDatosArchivoAnexo(string cadenaXML, AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("getDatosArchivoAnexo", new object[] { cadenaXML }, callback, asyncState);
        }

        public object EndgetDatosArchivoAnexo(IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return results[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://tempuri.org/logicaws.Coordinador", ResponseNamespace = "http://tempuri.org/logicaws.Coordinador")]
        [return: SoapElement("result")]
        public string enviarArchivo(string XMLCabecera)
        {
            object[] results = this.Invoke("enviarArchivo", new object[] { XMLCabecera });
            return (string)results[0];
        }

        public IAsyncResult BeginenviarArchivo(string XMLCabecera, AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("enviarArchivo", new object[] { XMLCabecera }, callback, asyncState);
        }

        public string EndenviarArchivo(IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return (string)results[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://tempuri.org/logicaws.Coordinador", ResponseNamespace = "http://tempuri.org/logicaws.Coordinador")]
        [return: SoapElement("result")]
        public string enviarArchivoAnexo(string XMLCabecera, object handler)
        {
            // handler is declared as object, so its runtime type decides how it is encoded in the
            // request.
            object[] results = this.Invoke("enviarArchivoAnexo", new object[] { XMLCabecera, handler });
            return (string)results[0];
        }

        public IAsyncResult BeginenviarArchivoAnexo(string XMLCabecera, object handler, AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("enviarArchivoAnexo", new object[] { XMLCabecera, handler }, callback, asyncState);
        }

        public string EndenviarArchivoAnexo(IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return (string)results[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://tempuri.org/logicaws.Coordinador", ResponseNamespace = "http://tempuri.org/logicaws.Coordinador")]
        [return: SoapElement("result")]
        public int getTamanoBuffer()
        {
            // No arguments are sent, only an empty array. The reply is unboxed to int, and an
            // incompatible result makes the cast throw.
            object[] results = this.Invoke("getTamanoBuffer", new object[0]);
            return (int)results[0];
        }

        public IAsyncResult BegingetTamanoBuffer(AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("getTamanoBuffer", new object[0], callback, asyncState);
        }

        public int EndgetTamanoBuffer(IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return (int)results[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://tempuri.org/logicaws.Coordinador", ResponseNamespace = "http://tempuri.org/logicaws.Coordinador")]
        [return: SoapElement("result")]
        public object procesar(object pedido)
        {
            // Both the request and the reply are untyped objects here.
            object[] results = this.Invoke("procesar", new object[] { pedido });
            return results[0];
        }

        public IAsyncResult Beginprocesar(object pedido, AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("procesar", new object[] { pedido }, callback, asyncState);
        }

        public object Endprocesar(IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return results[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://tempuri.org/logicaws.Coordinador", ResponseNamespace = "http://tempuri.org/logicaws.Coordinador")]
        [return: SoapElement("result")]
        public string procesarWS(string cadenaXml, object anexo)
        {
            // Coordinador calls this with the request XML and the attachment bytes. When there is no
            // attachment it sends an empty array.
            object[] results = this.Invoke("procesarWS", new object[] { cadenaXml, anexo });
            return (string)results[0];
        }

        public IAsyncResult BeginprocesarWS(string cadenaXml, object anexo, AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("procesarWS", new object[] { cadenaXml, anexo }, callback, asyncState);
        }

        public string EndprocesarWS(IAsyncResult asyncResult)
        {
            // As with the other End methods, the cast assumes the reply is a string.
            object[] results = this.EndInvoke(asyncResult);
            return (string)results[0];
        }
    }
}
