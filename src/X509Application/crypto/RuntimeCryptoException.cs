/*
 * Failure of a cryptographic operation while a message is prepared or read.
 */
using System;

namespace X509Application.crypto
{
    public class RuntimeCryptoException : Exception
    {
        public RuntimeCryptoException()
            : base()
        {
        }
    }
}
