/*
 * Holds one X509 certificate and exposes it to the inherited RSA routines, alongside Triple DES
 * and MD5 helpers. The four-argument constructor finds the certificate in a PFX file named by
 * settings or in the current user's store and sets the private key type. The path constructor
 * loads a certificate file and sets the public key type. Both assign the loaded certificate to the
 * base Certificate before calling InicialiceAlgorithmRsa. Triple DES works apart from the
 * certificate: encryption makes a fresh key and returns it as Base64, and decryption needs only
 * that string back.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using NordeRen.FileHelper;
using X509Application;
using NordeRen.log;
using System.Configuration;
using NordeRen.Exceptions;

namespace NordeRen.RSABCHelper
{
	public class X509Class: X509Application.RSA
	{
		/// <summary>
		/// SearchString is passed on as the store-name argument and name as the NUP matched in the
		/// subject. If nothing matches, no exception is raised, and cer is still null when it is
		/// assigned to Certificate.
		/// </summary>
		public X509Class(string SearchString, string name, string cuit, X509CertificateType type)
		{
			OpeningSystemStore(SearchString, name, cuit);
			Certificate = cer;
			typekey = TypeKey.PrivateKey;
			InicialiceAlgorithmRsa();
		}

        /// <summary>
        /// Sets the public key type, since this path loads only the certificate, with no private
        /// key.
        /// </summary>
        public X509Class(string filepath)
        {
            OpeningFileStore(filepath);
            Certificate = cer;
            typekey = TypeKey.PublicKey;
            InicialiceAlgorithmRsa();
        }

		public X509Certificate Recipcert
		{
			get
			{
				return this._recipcert;
			}
			set
			{
				this._recipcert = value;
			}
		}
		public string KeyContainer
		{
			get
			{
				return this._keycontainer;
			}
			set
			{
				this._keycontainer = value;
			}
		}
		public int RSAkeytype
		{
			get
			{
				return this._rsakeytype;
			}
			set
			{
				this._rsakeytype = value;
			}
		}
		public string Message
		{
			get
			{
				return this._message;
			}
			set
			{
				this._message = value;
			}
		}
		public string SerialNumber
		{
			get
			{
				return this._serialnumber;
			}
			set
			{
				this._serialnumber = value;
			}
		}
		public string EffectiveDate
		{
			get
			{
				return this._effectivedate;
			}
			set
			{
				this._effectivedate = value;
			}
		}
		public string ExpirationDate
		{
			get
			{
				return this._expirationdate;
			}
			set
			{
				this._expirationdate = value;
			}
		}
		public string EntityName
		{
			get
			{
				return this._entityname;
			}
			set
			{
				this._entityname = value;
			}
		}
		public string EntitiesPublicKey
		{
			get
			{
				return this._entitiespublic;
			}
			set
			{
				this._entitiespublic = value;
			}
		}
		public string IssuersName
		{
			get
			{
				return this._issuersname;
			}
			set
			{
				this._issuersname = value;
			}
		}
		public string EntitiesPublicKeyAlgorithm
		{
			get
			{
				return this._entitiespublicalgorithm;
			}
			set
			{
				this._entitiespublicalgorithm = value;
			}
		}
		public bool SupportsDataEncryption
		{
			get
			{
				return this._supportsdataencryption;
			}
			set
			{
				this._supportsdataencryption = value;
			}
		}
		public bool SupportsDigitalSignature
		{
			get
			{
				return this._supportsdigitalsignature;
			}
			set
			{
				this._supportsdigitalsignature = value;
			}
		}
		public string PrivateKey
		{
			get
			{
				return this._privatekey;
			}
			set
			{
				this._privatekey = value;
			}
		}
		public StoreLocation StoreLocation
		{
			get
			{
				return this._location;
			}
			set
			{
				this._location=value;
			}
		}

		public string StoreName
		{
			get
			{
				return this._storename;
			}
			set
			{
				this._storename=value;
			}
		}
		public int CertficatesCount
		{
			get
			{
				return this._certficatescount;
			}
			set
			{
				this._certficatescount=value;
			}
		}
        
        public override string RSADecrypt(string stringhex, StringType type, TypeKey key)
		{
			return base.RSADecrypt(stringhex, type, key);
		}

		public override string RSAEncrypt(byte[] vdata, StringType type, TypeKey key)
		{
			return base.RSAEncrypt(vdata, type, key);
		}
        
        /// <summary>
        /// Encrypts content from its current Position to the end, in 1000-byte chunks, with a fresh
        /// random Triple DES key, ECB mode and PKCS7 padding, writing the result into encContent.
        /// ECB ignores the IV, so the returned Base64 key, 32 characters for the default 24-byte
        /// key, is all that TripleDESDecrypt needs. Padding always adds 1 to 8 bytes: 10 input
        /// bytes give 16, and 1000 give 1008.
        /// </summary>
        public string TripleDESEncrypt(MemoryStream content, ref MemoryStream encContent)
        {

            int dataToRead = 1000;
            MemoryStream FileStreamInput = content;
            MemoryStream FileStreamOutput = encContent;


            Byte[] buffer = new Byte[dataToRead];
            TripleDESCryptoServiceProvider TripDes = new TripleDESCryptoServiceProvider();
            TripDes.Mode = CipherMode.ECB;

            TripDes.Padding = PaddingMode.PKCS7;
            
            ICryptoTransform Des3EncryptCryptoTransform = TripDes.CreateEncryptor(TripDes.Key, TripDes.IV);
            CryptoStream DesEncryptCryptoStream = new CryptoStream(FileStreamOutput, Des3EncryptCryptoTransform, CryptoStreamMode.Write);

            int lengthRead;
            {
                while ((lengthRead = FileStreamInput.Read(buffer, 0, dataToRead)) > 0)  //Lee 
                {
                    DesEncryptCryptoStream.Write(buffer, 0, lengthRead);  // Escribe en el tripleDes
                }
            }
            // Closing the CryptoStream writes the final padded block and also closes encContent. A
            // closed MemoryStream still allows ToArray but no further reads or writes.
            DesEncryptCryptoStream.Close();  // cierra el canal de datos
            encContent = FileStreamOutput;

                return Convert.ToBase64String(TripDes.Key);

        } /* end of TripleDESEncrypt */
		/// <summary>
		/// Decrypts all of encContent, whatever its Position, with the Base64 key from
		/// TripleDESEncrypt, and appends the plaintext to content at content's position. A key of
		/// the wrong size, or data whose padding does not check out, raises CryptographicException,
		/// which is logged and returned as false. Invalid Base64 in encKeyfile throws
		/// FormatException before the try and reaches the caller.
		/// </summary>
		public bool TripleDESDecrypt(MemoryStream encContent, ref MemoryStream content, string encKeyfile)
        {
            int dataToRead = (int)encContent.Length;
            MemoryStream FileStreamInput = encContent;
            MemoryStream FileStreamOutput = new MemoryStream();
            Byte[] LLAVE = Convert.FromBase64String(encKeyfile);

            try
            {
                TripleDESCryptoServiceProvider TripDes = new TripleDESCryptoServiceProvider();
                TripDes.Mode = CipherMode.ECB;
                TripDes.Padding=PaddingMode.PKCS7;
                TripDes.Key = LLAVE;
                ICryptoTransform Des3DecryptCryptoTransform = TripDes.CreateDecryptor(TripDes.Key, TripDes.IV);
                CryptoStream Des3EncryptCryptoStream = new CryptoStream(FileStreamOutput, Des3DecryptCryptoTransform, CryptoStreamMode.Write);

                Des3EncryptCryptoStream.Write(FileStreamInput.ToArray(), 0, dataToRead);  // Escribe en el tripleDes

                Des3EncryptCryptoStream.FlushFinalBlock();


                // The plaintext is copied only after FlushFinalBlock succeeds, so content is left
                // untouched when decryption fails.
                FileStreamOutput.WriteTo(content);
                        Des3EncryptCryptoStream.Close();  // cierra el canal de datos

                return true;
            }
            catch (CryptographicException e)
            {
                log.Log.write("Error: " + e.StackTrace);
                return false;
            }
        }/* end of TripleDESDecrypt */
		
		#region MD5Hash
		public string MD5HashCreate(string sData)
		{
			return MD5hash(sData);
		}
		public string MD5HashCreate(byte[] sData)
		{
			return MD5hash(sData);
		}
		/// <summary>
		/// Returns true when the computed hash equals HexMD5hash as given or uppercased. A
		/// lowercase expected value therefore matches whenever the computed form is uppercase.
		/// CompareTo is culture-aware, not ordinal.
		/// </summary>
		public bool MD5HashCompare(string sData, string HexMD5hash)
		{
			string content = MD5hash(sData);
			if(content.CompareTo(HexMD5hash)!=0 && content.CompareTo(HexMD5hash.ToUpper())!=0)
				return false;
			else
				return true;
		}
		/// <summary>
		/// Encodes with ASCII, so every non-ASCII character becomes '?' before hashing. Strings
		/// that differ only in such characters hash alike, and the result differs from hashing
		/// their UTF-8 bytes.
		/// </summary>
		private string MD5hash(string sData)
		{
			byte[] content=System.Text.Encoding.ASCII.GetBytes(sData);
			MD5CryptoServiceProvider md5=new MD5CryptoServiceProvider();
			return HexEncoding.ToString(md5.ComputeHash(content));
		}
		private string MD5hash(byte[] sData)
		{
			MD5CryptoServiceProvider md5=new MD5CryptoServiceProvider();
			return HexEncoding.ToString(md5.ComputeHash(sData));
		}
		#endregion
		
		#region Carga de certificado
		/// <summary>
		/// Wraps the file certificate's raw bytes in an X509Certificate2, which carries no private
		/// key.
		/// </summary>
		private void OpeningFileStore(string filepath)
		{
			X509Certificate cert = X509Certificate.CreateFromCertFile(filepath);
			cer=new X509Certificate2(cert.GetRawCertData());
		}

        /// <summary>
        /// Loads the certificate into cer. When UbicacionCertificado is ARCHIVO in any case, the
        /// PFX path and password come from Certificado and ClaveCertificado, and Exportable lets
        /// the private key be exported later. That branch sets only Recipcert, so descriptive
        /// properties such as EntityName stay null. Otherwise the CurrentUser personal store is
        /// searched.
        /// </summary>
        private void OpeningSystemStore(string StoreName, string NUP, string cuit)
		{
			int i=0;

            try
            {
                
            if (ConfigurationManager.AppSettings["UbicacionCertificado"].ToUpper().Equals("ARCHIVO"))
            {
                string certificado = ConfigurationManager.AppSettings["Certificado"];
                string claveCertificado = ConfigurationManager.AppSettings["ClaveCertificado"];

                cer = new X509Certificate2(certificado, claveCertificado, X509KeyStorageFlags.Exportable);
                this.Recipcert = cer;
            }
            else
            {
                // IssuedTo only labels the not-found log line; matching uses cuit and NUP.
                string issuedTo = ConfigurationManager.AppSettings["IssuedTo"];
                
                X509Store store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.OpenExistingOnly);


                X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Certificate2 _cert = enumerator.Current;
                    string subjectName = _cert.GetName();

                    // A subject matches when it contains both cuit and NUP as substrings, so a NUP
                    // that is part of a longer one also matches. The first match in store order is
                    // used.
                    if (subjectName.IndexOf(cuit) > -1 && subjectName.IndexOf(NUP) > -1)
                    {
                        i++;
                        if (i > 1)
                        {
                            throw new GeneralException(Respuesta.MAS_DE_UN_CERTIFICADO_BANCO_CON_IGUAL_NUP);
                        }
                        cer = _cert;
                        break;
                    }

                }

                // With no match only a log line is written: cer keeps its value, null on a new
                // instance, and the constructor carries on.
                if (i == 0)
                {
                    Log.write("NO se encontró certificado digital en store para " + issuedTo);
                }
                else
                {
                    Recipcert = cer;
                    // ChangePropertysPublic fills the descriptive properties, including
                    // EntityName, which RSABCHelper.NodeUserName reads.
                    ChangePropertysPublic();
                }
            }

            }
            catch (CryptographicException e)
            {
                // CryptographicException has to be caught before the general Exception clause.
                // Both log the message and rethrow with throw, which keeps the original stack
                // trace.
                Log.write("Error Cryptográfico en seteo del certificado digital. Error: " + e.Message.Trim());
                throw;
            }
            catch (Exception e)
            {
                Log.write("Error en seteo del certificado digital. Error: " + e.Message.Trim());
                throw;
            }
            
			i=0;
		}
		
		#endregion
		
		/// <summary>
		/// Copies the serial number, validity dates, subject, public key, key algorithm and issuer
		/// into the string properties, then exports the private key as RSA XML with its private
		/// parameters. A missing, non-RSA or non-exportable key throws inside the try, so
		/// PrivateKey stays unset and Message records the key as non-exportable.
		/// </summary>
		private void ChangePropertysPublic()
		{
			SerialNumber=cer.GetSerialNumberString();
			EffectiveDate=cer.GetEffectiveDateString();
			ExpirationDate=cer.GetExpirationDateString();
			EntityName=cer.GetName();
			EntitiesPublicKey=cer.GetPublicKeyString();
			EntitiesPublicKeyAlgorithm=cer.GetKeyAlgorithm();
			IssuersName=cer.GetIssuerName();
			try
			{	
				RSACryptoServiceProvider private_key_provider=(RSACryptoServiceProvider)cer.PrivateKey;
				PrivateKey=private_key_provider.ToXmlString(true);	
			}
			catch (Exception e) 
			{
                NordeRen.log.Log.write("Error: " + e.StackTrace);
				Message = "Private Key : Non-Exportable";
			}
		}
		
		/// <summary>
		/// Maps PublicKey to false and PrivateKey to true; any other value falls through to false.
		/// </summary>
		private bool ReturnTypeKey(TypeKey key)
		{
			switch(key)
			{
				case TypeKey.PublicKey:
				{
					return false;
				}
				case TypeKey.PrivateKey:
				{
					return true;
				}
			}
			return false;
		}
		
		#region Variables
		
		X509Certificate _recipcert;
		string _keycontainer;
		string _message;
		string _serialnumber;
		string _effectivedate;
		string _expirationdate;
		string _entityname;
		string _entitiespublic;
		string _issuersname;
		string _entitiespublicalgorithm;
		string _privatekey;
		string _storename;
		bool _supportsdataencryption;
		bool _supportsdigitalsignature;
		int _rsakeytype;
		int _certficatescount;
		/// <summary>
		/// The loaded certificate: set by the Opening methods and read by the constructors and
		/// ChangePropertysPublic.
		/// </summary>
		X509Certificate2 cer;
		StoreLocation _location;

		
		#endregion
		
	}
}
