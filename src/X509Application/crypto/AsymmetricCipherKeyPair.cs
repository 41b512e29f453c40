/*
 * Named by AsymmetricCipherKeyPairGenerator.generateKeyPair only.
 */
namespace X509Application.crypto
{
    public class AsymmetricCipherKeyPair
    {
    }
}
