/*
 * Named by AsymmetricCipherKeyPairGenerator.init only.
 */
namespace X509Application.crypto
{
    public class KeyGenerationParameters
    {
    }
}
