/*
 * Static wrappers that call RSA encryption and decryption on a given X509Class and read a
 * 12-character identifier from its certificate name.
 */
using System;
using NordeRen.FileHelper;

namespace NordeRen.RSABCHelper
{
	public class RSABCHelper
	{
		public RSABCHelper()
		{
		}

        public static string EncryptRSA(X509Class x509, string sdata, TypeKey key, StringType type)
		{
            return x509.RSAEncrypt(Helper.ConvertToBytes(sdata), type, key).ToLower();  //El banco pide que la encriptación sea en minúscula
		}
		public static string DecryptRSA(X509Class x509, string sdata, TypeKey key, StringType type)
		{
			return x509.RSADecrypt(sdata, type, key);
		}
		/// <summary>
		/// Returns the last 12 characters of EntityName; a null name or one shorter than 12 throws.
		/// </summary>
		public static string NodeUserName(X509Class x509)
		{
			string cnCadena = x509.EntityName;
			return cnCadena.Substring(cnCadena.Length - 12, 12);
		}
	}
}
