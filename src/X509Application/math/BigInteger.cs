/*
 * Positive big integer read from the unsigned big-endian bytes of an RSA XML key value.
 * The arithmetic is BouncyCastle's.
 */
namespace X509Application.math
{
    public class BigInteger
    {
        internal readonly Org.BouncyCastle.Math.BigInteger value;

        public BigInteger(byte[] magnitude)
        {
            value = new Org.BouncyCastle.Math.BigInteger(1, magnitude);
        }

        internal static Org.BouncyCastle.Math.BigInteger toBouncyCastle(BigInteger number)
        {
            return number == null ? null : number.value;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
