/*
 * Marker for the key material handed to AsymmetricBlockCipher.init.
 */
namespace X509Application.crypto
{
    public interface CipherParameters
    {
    }
}
