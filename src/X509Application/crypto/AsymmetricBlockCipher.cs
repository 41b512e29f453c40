/*
 * Asymmetric cipher contract: init sets the direction and parameters, then processBlock converts
 * len bytes starting at inOff.
 */
namespace X509Application.crypto
{
    public interface AsymmetricBlockCipher
    {
        void init(bool forEncryption, CipherParameters param);

        int getInputBlockSize();

        int getOutputBlockSize();

        byte[] processBlock(byte[] inBytes, int inOff, int len);


    }

}
