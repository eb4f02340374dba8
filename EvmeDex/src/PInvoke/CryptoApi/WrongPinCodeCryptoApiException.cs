/*
 * A CryptoApiException for failures that likely come from a wrong key-container pin; the given
 * message is extended by a fixed sentence saying so. The constructors are internal, so only this
 * assembly raises it.
 */
using System;

namespace EvmeDex.PInvoke.CryptoApi
{
    public sealed class WrongPinCodeCryptoApiException : CryptoApiException
    {
        private static string FormatMessage(string message)
        {
            return string.Format("{0} Вероятно, был введен неверный pin-код для доступа к ключевому контейнеру.", message);
        }

        internal WrongPinCodeCryptoApiException(int errorCode, string message) : base(errorCode, FormatMessage(message))
        {
        }

        internal WrongPinCodeCryptoApiException(int errorCode, string message, Exception innerException) :
            base(errorCode, FormatMessage(message), innerException)
        {
        }
    }
}
