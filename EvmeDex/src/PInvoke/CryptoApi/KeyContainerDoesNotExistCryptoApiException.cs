using System;
using System.Diagnostics.CodeAnalysis;

namespace EvmeDex.PInvoke.CryptoApi
{
    /// <summary>Вызвано при попытке открыть ключевой контейнер, которого не существует.</summary>
    public sealed class KeyContainerDoesNotExistCryptoApiException : CryptoApiException
    {
        /// <summary>
        /// Appends the hint that the container probably does not exist to the caller's message.
        /// </summary>
        private static string FormatMessage(string message)
        {
            return string.Format("{0} Вероятно, ключевой контейнер не существует.", message);
        }

        /// <exception cref="ArgumentException">Кодовый номер ошибки некорректен (должен быть меньше нуля).</exception>
        internal KeyContainerDoesNotExistCryptoApiException(int errorCode, string message, [NotNull] KeyContainerDescriptor keyContainer)
            : this(errorCode, message, keyContainer, null)
        {
        }

        /// <exception cref="ArgumentException">Кодовый номер ошибки некорректен (должен быть меньше нуля).</exception>
        internal KeyContainerDoesNotExistCryptoApiException(int errorCode, string message, [NotNull] KeyContainerDescriptor keyContainer, Exception innerException)
            : base(errorCode, FormatMessage(message), innerException)
        {
            // The descriptor is kept so callers can see which container was not found.
            KeyContainer = keyContainer;
        }

        public KeyContainerDescriptor KeyContainer { get; private set; }
    }
}
