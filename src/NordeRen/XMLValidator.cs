/*
 * Validación del XML de un pedido antes de enviarlo al banco, y normalización de caracteres
 * especiales en las respuestas.
 */
using System.Xml;

namespace NordeRen
{
    public class XMLValidator
    {
        private string errorMessage = "";

        /// <summary>
        /// El pedido debe ser XML bien formado con el elemento raíz pedido.
        /// </summary>
        public bool Validate(string cadenaXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(cadenaXml);
            }
            catch (XmlException e)
            {
                errorMessage = e.Message;
                return false;
            }

            if (doc.DocumentElement.Name != "pedido")
            {
                errorMessage = "El elemento raíz debe ser pedido y es " + doc.DocumentElement.Name;
                return false;
            }

            errorMessage = "";
            return true;
        }

        public string getErrorMessage()
        {
            return errorMessage;
        }

        /// <summary>
        /// Reemplaza las letras acentuadas, la ñ y la ü por letras ASCII simples.
        /// </summary>
        public static string covertSpecialCharacter(string cadena)
        {
            const string especiales = "áéíóúàèìòùâêîôûäëïöüñÁÉÍÓÚÀÈÌÒÙÂÊÎÔÛÄËÏÖÜÑ";
            const string simples = "aeiouaeiouaeiouaeiounAEIOUAEIOUAEIOUAEIOUN";
            char[] resultado = cadena.ToCharArray();
            for (int i = 0; i < resultado.Length; i++)
            {
                int pos = especiales.IndexOf(resultado[i]);
                if (pos > -1)
                    resultado[i] = simples[pos];
            }
            return new string(resultado);
        }
    }
}
