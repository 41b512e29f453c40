/*
 * Raw RSA, handed on to BouncyCastle's RsaEngine.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using X509Application.crypto.parameters;

namespace X509Application.crypto.engines
{
    public class RSAEngine : AsymmetricBlockCipher
    {
        internal readonly IAsymmetricBlockCipher engine = new RsaEngine();

        public void init(bool forEncryption, CipherParameters param)
        {
            engine.Init(forEncryption, ((RSAKeyParameters)param).getKey());
        }

        public int getInputBlockSize()
        {
            return engine.GetInputBlockSize();
        }

        public int getOutputBlockSize()
        {
            return engine.GetOutputBlockSize();
        }

        public byte[] processBlock(byte[] inBytes, int inOff, int len)
        {
            return engine.ProcessBlock(inBytes, inOff, len);
        }
    }
}
