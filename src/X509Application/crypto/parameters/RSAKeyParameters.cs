/*
 * RSA key (modulus and exponent) for RSAEngine and PKCS1Encoding. The BouncyCastle key is built
 * when a cipher is initialised with it.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using X509Application.math;

namespace X509Application.crypto.parameters
{
    public class RSAKeyParameters : CipherParameters
    {
        protected readonly bool isPrivate;
        protected readonly BigInteger modulus;
        protected readonly BigInteger exponent;

        public RSAKeyParameters(bool isPrivate, BigInteger modulus, BigInteger exponent)
        {
            this.isPrivate = isPrivate;
            this.modulus = modulus;
            this.exponent = exponent;
        }

        internal virtual ICipherParameters getKey()
        {
            return new RsaKeyParameters(isPrivate, BigInteger.toBouncyCastle(modulus), BigInteger.toBouncyCastle(exponent));
        }
    }
}
