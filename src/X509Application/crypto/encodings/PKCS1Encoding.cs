/*
 * PKCS#1 v1.5 padding over RSAEngine, handed on to BouncyCastle's Pkcs1Encoding: a type-1 block
 * with the private key, a type-2 block with the public key.
 */
using Org.BouncyCastle.Crypto.Encodings;
using X509Application.crypto.engines;
using X509Application.crypto.parameters;

namespace X509Application.crypto.encodings
{
    public class PKCS1Encoding : AsymmetricBlockCipher
    {
        private readonly AsymmetricBlockCipher cipher;
        private readonly Pkcs1Encoding encoding;

        public PKCS1Encoding(AsymmetricBlockCipher cipher)
        {
            this.cipher = cipher;
            encoding = new Pkcs1Encoding(((RSAEngine)cipher).engine);
        }

        public AsymmetricBlockCipher getUnderlyingCipher()
        {
            return cipher;
        }

        public void init(bool forEncryption, CipherParameters param)
        {
            encoding.Init(forEncryption, ((RSAKeyParameters)param).getKey());
        }

        public int getInputBlockSize()
        {
            return encoding.GetInputBlockSize();
        }

        public int getOutputBlockSize()
        {
            return encoding.GetOutputBlockSize();
        }

        public byte[] processBlock(byte[] inBytes, int inOff, int len)
        {
            return encoding.ProcessBlock(inBytes, inOff, len);
        }
    }
}
