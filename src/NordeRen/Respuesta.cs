using System;
using System.Configuration;


namespace NordeRen
{
    public class Respuesta
    {

        //Respuesta de conexión
        public const string ERROR_COMUNICACIONES = "45";

        //XML invalido contra esquema
        public const string ERROR_XML = "46";

        //Archivo inexistente
        public const string ARCHIVO_INEXISTENTE = "47";

        //Directorio inexistente
        public const string DIRECTORIO_INEXISTENTE = "76";

        //Archivo a dowloadear (leer) no pudo ser leído
        public const string ARCHIVO_NO_ENCONTRADO = "77";

        //Archivo a convertir a Ansi no encontrado o nombre no coincide
        public const string ARCHIVO_A_IMPORTAR_NO_ENCONTRADO = "81";

        //Error en compactación del archivo a Zip
        public const string ERROR_COMPACTACION = "82";

        //Error en encriptación del archivo previa compactación
        public const string ERROR_ENCRIPCION = "83";

        //Error en lectura de tags en xml de publicación
        public const string ERROR_TAGS_ENCR_DESENCR = "121";
 
        //Error en validación de firma digital en rendición
        public const string FIRMA_DIG_INVALIDA = "122";

        //Error en no existencia de archivo de entrada en rendición
        public const string ARCHIVO_ENTRADA_NO_ENCONTRADO= "123";
    
        //Certificado no encontrado del cliente
        public const string CERTIFICADO_CLIENTE_NO_INSTALADO = "125";
   
        //Certificado del banco no encontrado
        public const string CERTIFICADO_BANCO_NO_ENCONTRADO = "126";
    
        //Más de uno con igual NUP en store de certificados
        public const string MAS_DE_UN_CERTIFICADO_BANCO_CON_IGUAL_NUP = "127";

        //Error de operación. Estado de la operación es REJECT0003
        public const string MENSAJE_118 = "118";

        //Error de operación. Estado de la operación es REJECT0002
        public const string MENSAJE_119 = "119";




        private static string obtenerMensaje(string codigo)
        {
                return ConfigurationManager.AppSettings[codigo];
        }

        public static string armarMensajeError(string codigo)
        {
            return armarMensajeError(codigo, "");
        }

        public static string armarMensajeErrorConReemplazo(string codigo, string descripcionAdicional, string tokenABuscar, string tokenReemplazo)
        {
            return armarMensajeError(codigo, descripcionAdicional).Replace(tokenABuscar, tokenReemplazo);
        }

        public static string armarMensajeError(string codigo, string descripcionAdicional)
        {
            String mensaje;
            mensaje = "<respuesta><codigo>" + codigo + "</codigo><status>1</status>"
                      + "<descripcion>" + obtenerMensaje(codigo) + " " + descripcionAdicional + "</descripcion></respuesta>";
            return mensaje;
        }
    }


}
