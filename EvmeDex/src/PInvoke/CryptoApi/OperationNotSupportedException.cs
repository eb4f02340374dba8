/*
 * Has no error code of its own. In this code it is raised when CryptoAPI reports NTE_BAD_TYPE for
 * an FQCN name query or for binding a certificate to a key.
 */
using System;

namespace EvmeDex.PInvoke.CryptoApi
{
    public sealed class OperationNotSupportedException : Exception
    {
        public OperationNotSupportedException()
        {
        }

        public OperationNotSupportedException(string message)
            : base(message)
        {
        }

        public OperationNotSupportedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
