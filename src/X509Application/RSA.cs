using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
//ODC_LIBRARY
using X509Application.crypto;
using X509Application.crypto.encodings;
using X509Application.crypto.parameters;
using X509Application.crypto.engines;
using X509Application.math;
//NAMESPACE WS_HELPERS
using NordeRen.RSABCHelper;
using NordeRen.log;
using NordeRen.FileHelper;

namespace X509Application
{
    /// <summary>
    /// RSA - Esta clase es encargada de establecer un cifrado de datos demminndo haciendo uso de el algoritmo RSA
    /// </summary>
    public class RSA
    {
        #region [---- VARIABLES ----]

        //Key parameters   
        private BigInteger mod;
        private BigInteger pubExp;
        private BigInteger privExp;
        private BigInteger p;
        private BigInteger q;
        private BigInteger pExp;
        private BigInteger qExp;
        private BigInteger crtCoef;
        //BouncyCastle parameters
        private RSAKeyParameters pubParameters;
        private RSAKeyParameters privParameters;
        //Certificate and key type
        private X509Certificate2 cer;
        private TypeKey key;
        //Root
        private string _MODULUS = "";
        private string _EXPONENT = "";
        private string _P = "";
        private string _Q = "";
        private string _DP = "";
        private string _DQ = "";
        private string _INVERSEQ = "";
        private string _D = "";

        #endregion

        #region [---- PROPERTIES ----]

        public string Modulus { get { return mod.ToString(); } }
        public string ExpPublic { get { return pubExp.ToString(); } }
        public X509Certificate2 Certificate { set { cer = value; } }
        public TypeKey typekey
        {
            set
            {
                key = value;
            }
        }

        #endregion

        #region [---- METODOS PUBLICOS ----]

        public RSA() { }

        /// <summary>
        /// RSA - Esta clase establece las propiedades privadas que se requieren para encryptar o desencryptar de acuerdo a el
        /// objeto Certificate
        /// </summary>
        public void InicialiceAlgorithmRsa()
        {
            XMLRSAParameters(cer, key);
            //Root
            mod = new BigInteger(Convert.FromBase64String(_MODULUS));
            pubExp = new BigInteger(Convert.FromBase64String(_EXPONENT));

            if (ReturnTypeKey(key))
            {
                privExp = new BigInteger(Convert.FromBase64String(_D));
                p = new BigInteger(Convert.FromBase64String(_P));
                q = new BigInteger(Convert.FromBase64String(_Q));
                pExp = new BigInteger(Convert.FromBase64String(_DP));
                qExp = new BigInteger(Convert.FromBase64String(_DQ));
                crtCoef = new BigInteger(Convert.FromBase64String(_INVERSEQ));
            }
            //Parameters
            pubParameters = new RSAKeyParameters(false, mod, pubExp);
            privParameters = new RSAPrivateCrtKeyParameters(mod, pubExp, privExp, p, q, pExp, qExp, crtCoef);
        }

        public RSA(X509Certificate2 x509cer, TypeKey tkey)
        {
            XMLRSAParameters(x509cer, tkey);
            mod = new BigInteger(Convert.FromBase64String(_MODULUS));
            pubExp = new BigInteger(Convert.FromBase64String(_EXPONENT));
            if (ReturnTypeKey(tkey))
            {
                privExp = new BigInteger(Convert.FromBase64String(_D));
                p = new BigInteger(Convert.FromBase64String(_P));
                q = new BigInteger(Convert.FromBase64String(_Q));
                pExp = new BigInteger(Convert.FromBase64String(_DP));
                qExp = new BigInteger(Convert.FromBase64String(_DQ));
                crtCoef = new BigInteger(Convert.FromBase64String(_INVERSEQ));
            }
            pubParameters = new RSAKeyParameters(false, mod, pubExp);
            privParameters = new RSAPrivateCrtKeyParameters(mod, pubExp, privExp, p, q, pExp, qExp, crtCoef);
        }

        public RSA(X509Certificate2 x509cer)
        {
            XMLRSAParameters(x509cer, TypeKey.PublicKey);
            mod = new BigInteger(Convert.FromBase64String(_MODULUS));
            pubExp = new BigInteger(Convert.FromBase64String(_EXPONENT));
            pubParameters = new RSAKeyParameters(false, mod, pubExp);
        }

        /// <summary>
        /// RSA - Este método se encarga de establecer el cifrado de datos con algoritmo RSA
        /// como parametro de entrada pasamos el dato a cifrar en formato byte[]
        /// </summary>
        /// <param name="buffer">
        /// Informacion en formato de bytes[], que se encriptara.
        /// </param>
        /// <returns>
        /// retorna el dato cifrado en string (Hex, ASCII o Base 64)
        /// </returns>
        public virtual string RSAEncrypt(byte[] buffer, StringType type, TypeKey key)
        {
            try
            {
                //Infomacion es cifrada por partes de la longitud 
                AsymmetricBlockCipher cipher = new RSAEngine();
                //set
                cipher = new PKCS1Encoding(cipher);
                switch (key)
                {
                    case TypeKey.PublicKey: cipher.init(true, pubParameters); break;
                    case TypeKey.PrivateKey:
                        cipher = new PKCS1Encoding(((PKCS1Encoding)cipher).getUnderlyingCipher());
                        cipher.init(true, privParameters); break;
                }
                //Iteration cipher for partials
                if (buffer.Length <= cipher.getInputBlockSize())
                {
                    buffer = cipher.processBlock(buffer, 0, buffer.Length);
                }
                else
                {
                    MemoryStream originalData = new MemoryStream(buffer);
                    MemoryStream memoryStream = new MemoryStream();
                    byte[] data = new Byte[cipher.getInputBlockSize()];
                    byte[] data_encrypted;
                    int bytes = 0;
                    while ((bytes = originalData.Read(data, 0, data.Length)) > 0)
                    {
                        data_encrypted = cipher.processBlock(data, 0, bytes);
                        memoryStream.Write(data_encrypted, 0, data_encrypted.Length);
                    }
                    buffer = memoryStream.ToArray();
                }
                //return result in string type to Hex, ASCII or Base 64
                switch (type)
                {
                    case StringType.Hex: return HexEncoding.ToString(buffer);
                    case StringType.ASCII: return Encoding.GetEncoding("iso-8859-1").GetString(buffer);
                    case StringType.B64: return Convert.ToBase64String(buffer);
                    default: return "";
                }
            }
            catch (Exception ex)
            {
                Log.write("Error: " + ex.StackTrace);
                throw new Exception("RSA: failed - exception " + ex.ToString());
            }
        }

        /// <summary>
        /// RSA - Este método se encarga de desencryptar un valor recibido
        /// </summary>
        /// <param name="strData">
        /// Parametro principal de entrada del método inicializado en un string textual
        /// en cualquier codificación por definir HEX ASCII o BASE 64
        /// </param>
        /// <param name="type">
        /// Parametro correspondiente al tipo de codificación del valor de entrada 
        /// principal del método.
        /// </param>
        /// <returns>
        /// retorna el valor desencriptado en string.
        /// </returns>
        public virtual string RSADecrypt(string strData, StringType type, TypeKey key)
        {
            AsymmetricBlockCipher cipher = new RSAEngine();
            try
            {
                int data_size = 0;
                byte[] data = null;
                switch (type)
                {
                    case StringType.Hex:
                        data = HexEncoding.GetBytes(strData, out data_size);
                        break;
                    case StringType.ASCII:
                        data = Encoding.GetEncoding("iso-8859-1").GetBytes(strData);
                        break;
                    case StringType.B64:
                        data = Convert.FromBase64String(strData);
                        break;
                }
                switch (key)
                {
                    case TypeKey.PublicKey:
                        //Encoding or Decoding with PCKS1 padding
                        cipher = new PKCS1Encoding(cipher); cipher.init(false, pubParameters);
                        break;
                    case TypeKey.PrivateKey:
                        cipher = new PKCS1Encoding(cipher);
                        cipher = new PKCS1Encoding(((PKCS1Encoding)cipher).getUnderlyingCipher());
                        cipher.init(false, privParameters); break;
                }
                //Iteration decipher for partials
                MemoryStream memoryStream = new MemoryStream();
                for (int offset = 0; offset < data.Length; offset += cipher.getInputBlockSize())
                {
                    byte[] data_decrypted = cipher.processBlock(data, offset, Math.Min(cipher.getInputBlockSize(), data.Length - offset));
                    memoryStream.Write(data_decrypted, 0, data_decrypted.Length);
                }
                data = memoryStream.ToArray();
                return Encoding.ASCII.GetString(data);
            }
            catch (Exception ex)
            {
                Log.write("Error: " + ex.StackTrace);
                throw new Exception("RSA: failed - exception " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// RSA - Este método se encarga de cargar la información del modulos, exponente público y privado
        /// del objeto RSA para establecer seguridad de desencryptación y descoficación
        /// </summary>
        /// <param name="cer">
        /// Certificado de donde se extrae la información
        /// </param>
        private void XMLRSAParameters(X509Certificate2 cer, TypeKey key)
        {
            XmlDocument xml = new XmlDocument();
            try
            {
                xml.LoadXml(cer.PrivateKey.ToXmlString(ReturnTypeKey(key)));
            }
            catch
            {
                try
                {
                    xml.LoadXml(cer.PublicKey.Key.ToXmlString(ReturnTypeKey(key)));
                }
                catch (Exception ex)
                {
                    Log.write("Error: " + ex.StackTrace);
                    throw new Exception("ERROR - Certificate Stored - XMLParaneters" + ex.Message);
                }
            }
            _MODULUS = xml.SelectSingleNode("RSAKeyValue/Modulus").InnerText;
            _EXPONENT = xml.SelectSingleNode("RSAKeyValue/Exponent").InnerText;
            if (ReturnTypeKey(key))
            {
                _P = xml.SelectSingleNode("RSAKeyValue/P").InnerText;
                _Q = xml.SelectSingleNode("RSAKeyValue/Q").InnerText;
                _DP = xml.SelectSingleNode("RSAKeyValue/DP").InnerText;
                _DQ = xml.SelectSingleNode("RSAKeyValue/DQ").InnerText;
                _INVERSEQ = xml.SelectSingleNode("RSAKeyValue/InverseQ").InnerText;
                _D = xml.SelectSingleNode("RSAKeyValue/D").InnerText;
            }
        }

        private bool ReturnTypeKey(TypeKey key)
        {
            switch (key)
            {
                case TypeKey.PrivateKey:
                    return true;
                case TypeKey.PublicKey:
                    return false;
                default:
                    return false;
            }
        }
    }
}
