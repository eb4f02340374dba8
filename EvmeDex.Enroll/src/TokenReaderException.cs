/*
 * Exceptions for reading key tokens: a general base type, and a subtype with a fixed message for a
 * token that is not connected. Both offer an overload that keeps the underlying cause as the inner
 * exception.
 */
using System;

namespace EvmeDex.Enroll
{
    public class TokenReaderException : Exception
    {
        public TokenReaderException(string message)
            : base(message)
        { }

        public TokenReaderException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    public sealed class TokenIsNotConnectedException : TokenReaderException
    {
        /// <summary>
        /// Every instance of this exception carries the same message, so callers tell the case
        /// apart by type rather than by text.
        /// </summary>
        private const string message_ = "Ключевой носитель не подключен.";

        public TokenIsNotConnectedException()
            : base(message_)
        { }

        public TokenIsNotConnectedException(Exception innerException)
            : base(message_, innerException)
        { }
    }
}
