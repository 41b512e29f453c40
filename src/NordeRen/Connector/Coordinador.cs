/*
 * Sends one request to the service through CoordinadorService. It sets TLS and certificate checks
 * for the whole process, reads the endpoint, proxy and certificate settings from appSettings,
 * attaches the client certificate and calls procesarWS. Certificate failures come back as a string
 * starting with #ERROR. Failures of the call itself propagate as exceptions.
 */
using System;
using System.Configuration;
using System.Net;

using NordeRen.log;
using NordeRen.Exceptions;
using NordeRen.RSABCHelper;
namespace NordeRen.Connector
{
    public class Coordinador
    {
        public static String InvokeprocesarWS(String cadenaXml) 
        {
           // When no attachment is given, an empty array is sent.
           return InvokeprocesarWS(cadenaXml, new Byte[0]);
        }
        public static String InvokeprocesarWS(String cadenaXml,Byte[] anexo) 
        {

            // Both settings are static on ServicePointManager, so they affect every connection in
            // the process. Only TLS 1.2 is offered.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.CertificatePolicy = new StrictCertificatePolicy();



            //instanciamos el objeto de la clase
            CoordinadorService proxy = new CoordinadorService();

            //cargamos el destino de la URL del WebService
            proxy.Url = ConfigurationManager.AppSettings["url"];


            //verificamos si necesitamos proxy
            string hostProxy = ConfigurationManager.AppSettings["hostproxy"];
            string port = ConfigurationManager.AppSettings["puertoproxy"];

            int proxyPort = 0;
            // A missing or empty port leaves the value 0. A non-numeric port makes int.Parse throw
            // before any connection is made.
            if (port != null && !"".Equals(port))
            {
                proxyPort = int.Parse(port);
            }

            string proxyUser = ConfigurationManager.AppSettings["proxyuser"];
            string proxyPass = ConfigurationManager.AppSettings["proxypass"];


            if (hostProxy != null && !"".Equals(hostProxy))
            {
                int contador = proxyUser == null ? 0 : (proxyUser.IndexOf("\\") + 1);
                string proxyDomain = "";

                if (contador > 0)
                {
                    proxyDomain = proxyUser.Substring(0, contador - 1);
                    proxyUser = proxyUser.Substring(contador, proxyUser.Length - contador);
                }
                WebProxy myProxy = new WebProxy(hostProxy, proxyPort);

                proxy.Proxy = myProxy;

                // Credentials are attached only when a user name remains after the split.
                if (proxyUser != null && !"".Equals(proxyUser))
                {
                    myProxy.Credentials = new NetworkCredential(proxyUser, proxyPass, proxyDomain);
                }
                Log.write("Conectando mediante Proxy[" + proxyDomain + "\\\\" + proxyUser + "]");
            }
            else
            {
                // An empty proxy makes the request connect directly instead of using a system
                // proxy.
                proxy.Proxy = GlobalProxySelection.GetEmptyWebProxy();
            }



            //obtenemos el certificado
            String cuitSearchString = ConfigurationManager.AppSettings["X509SearchString"];
            String clientStoreName = ConfigurationManager.AppSettings["X509StoreName"];
            String cuitStoreName = ConfigurationManager.AppSettings["X509StoreNameCuit"];

            X509Class x509Certificate = null;

            try
            {
                x509Certificate = new X509Class(cuitSearchString, clientStoreName, cuitStoreName, X509CertificateType.X509CertificateStore);
            }
            catch (GeneralException gex)
            {
                Log.write("Error: " + gex.StackTrace);
                // A GeneralException supplies its own error code. Any other exception uses code
                // 125.
                return "#ERROR" + Respuesta.armarMensajeErrorConReemplazo(gex.getCodigoError(), gex.Message, "XXXX", clientStoreName);
            }
            catch (Exception ex)
            {
                Log.write("Error: " + ex.StackTrace);
                return "#ERROR" + Respuesta.armarMensajeErrorConReemplazo(Respuesta.CERTIFICADO_CLIENTE_NO_INSTALADO, ex.Message, "XXXX", clientStoreName);

            }

            // Recipcert is read only after construction has succeeded, because both failure paths
            // return above.
            proxy.ClientCertificates.Add(x509Certificate.Recipcert);
            proxy.UserAgent = "";
            // This setting is also process-wide: the request body is sent at once, without waiting
            // for a 100-Continue reply.
            System.Net.ServicePointManager.Expect100Continue = false;
            Log.write("Enviando mensaje al servidor...");

            String response = proxy.procesarWS(cadenaXml, anexo);

            return response;

        }



        internal class StrictCertificatePolicy : ICertificatePolicy
        {
            public StrictCertificatePolicy()
            {
            }

            public bool CheckValidationResult(ServicePoint sPoint
                 , System.Security.Cryptography.X509Certificates.X509Certificate cert
                 , WebRequest wRequest, int certProb)
            {
                // The server certificate is accepted only when certProb is zero, which means the
                // framework found no problem with it.
                return certProb == 0;
            }
        }

    }
}
