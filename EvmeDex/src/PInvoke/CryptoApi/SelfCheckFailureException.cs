/*
 * Signals that two independent ways of checking the same signature gave different answers;
 * SignatureFacilities.SelfCheck throws it.
 */
using System;

namespace EvmeDex.PInvoke.CryptoApi
{
    public sealed class SelfCheckFailureException : Exception
    {
        public SelfCheckFailureException(string message) : base(message)
        {
        }

        public SelfCheckFailureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
