/*
 * Key-pair generator contract: configure it with init, then call generateKeyPair.
 */
namespace X509Application.crypto
{
    public interface AsymmetricCipherKeyPairGenerator
    {
        void init(KeyGenerationParameters param);

        AsymmetricCipherKeyPair generateKeyPair();
    }
}
