namespace EvmeDex.PInvoke.CryptoApi
{
    using System;

    /// <summary>
    /// Исключение при вызове функций CryptoAPI.
    /// </summary>
    public class CryptoApiException : WinApiException
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="errorCode">
        /// Код произошедшей ошибки.
        /// </param>
        /// <param name="message">
        /// Сообщение с описанием произошедшей ошибки.
        /// </param>
        internal CryptoApiException(int errorCode, string message)
            : base(errorCode, message)
        {
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="errorCode">
        /// Код произошедшей ошибки.
        /// </param>
        /// <param name="message">
        /// Сообщение с описанием произошедшей ошибки.
        /// </param>
        /// <param name="innerException">
        /// Внутреннее исключение, вызвавшее данное исключение.
        /// </param>
        internal CryptoApiException(int errorCode, string message, Exception innerException)
            : base(errorCode, message, innerException)
        {
        }
    }
}
