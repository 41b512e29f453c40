/*
 * RSA private key with its CRT parts. A certificate without a private key leaves the parts null:
 * the key can be held, and fails only when a cipher is initialised with it.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using X509Application.math;

namespace X509Application.crypto.parameters
{
    public class RSAPrivateCrtKeyParameters : RSAKeyParameters
    {
        private readonly BigInteger publicExponent;
        private readonly BigInteger p;
        private readonly BigInteger q;
        private readonly BigInteger dP;
        private readonly BigInteger dQ;
        private readonly BigInteger qInv;

        public RSAPrivateCrtKeyParameters(BigInteger modulus, BigInteger publicExponent, BigInteger privateExponent,
            BigInteger p, BigInteger q, BigInteger dP, BigInteger dQ, BigInteger qInv)
            : base(true, modulus, privateExponent)
        {
            this.publicExponent = publicExponent;
            this.p = p;
            this.q = q;
            this.dP = dP;
            this.dQ = dQ;
            this.qInv = qInv;
        }

        internal override ICipherParameters getKey()
        {
            return new RsaPrivateCrtKeyParameters(BigInteger.toBouncyCastle(modulus), BigInteger.toBouncyCastle(publicExponent),
                BigInteger.toBouncyCastle(exponent), BigInteger.toBouncyCastle(p), BigInteger.toBouncyCastle(q),
                BigInteger.toBouncyCastle(dP), BigInteger.toBouncyCastle(dQ), BigInteger.toBouncyCastle(qInv));
        }
    }
}
