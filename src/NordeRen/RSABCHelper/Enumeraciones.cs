/*
 * Enumerations for certificate handling: where a certificate is loaded from, how a string is
 * encoded, and which key of a pair is meant.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security;


using NordeRen.Exceptions;
using NordeRen.FileHelper;
using NordeRen.log;
using X509Application.crypto;




namespace NordeRen.RSABCHelper
{
    /// <summary>
    /// Coordinador passes X509CertificateStore. The explicit values keep the numbers stable if the
    /// members are reordered.
    /// </summary>
    public enum X509CertificateType
    {
        /// <summary>
        /// Esta indicando que el certificado esta en el store del sistema
        /// </summary>
        X509CertificateStore = 0,
        /// <summary>
        /// Esta indicando que el certificado es desde un archivo
        /// </summary>
        X509CertificateFile = 1
    };
    public enum StringType
    {
        /// <summary>
        /// Indica que el stirng le faltan las letras GI
        /// </summary>
        Hex = 0,
        /// <summary>
        /// Indica que el stirng es ASCII normal
        /// </summary>
        ASCII = 1,
        /// <summary>
        /// Indica que el stirng es Base 64
        /// </summary>
        B64 = 2
    };
    public enum TypeKey
    {
        PublicKey,
        PrivateKey
    }



}
