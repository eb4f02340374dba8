namespace EvmeDex.PInvoke
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Исключение при вызове функций Windows API.
    /// </summary>
    public class WinApiException : Exception
    {
        #region Поля класса

        /// <summary>
        /// Код ошибки.
        /// </summary>
        private readonly int errorCode_;

        /// <summary>
        /// Сообщение об ошибке.
        /// </summary>
        private readonly string message_;
        #endregion

        #region Вспомогательные методы класса

        /// <summary>
        /// Составление результирующего сообщения на основании строки непосредственного описания
        /// а также кода и строки ошибки Win32.
        /// </summary>
        /// <param name="errorCode">
        /// Код ошибки.
        /// </param>
        /// <param name="message">
        /// Дополнительное сообщение об ошибке.
        /// </param>
        /// <returns>
        /// Результирующая строка составленного сообщения, включающая код
        /// и строку ошибки Win32.
        /// </returns>
        private static string FormatMessage(int errorCode, string message)
        {
            // The code is shown both in hex and in decimal; for example 0x80092004 prints as
            // "0x80092004 (-2146885628)".
            return String.Format("{0} Код ошибки: 0x{1:X} ({1}). Системное сообщение: {2}.",
                message,
                errorCode, new Win32Exception(errorCode).Message);
        }
        #endregion

        #region Конструкторы класса

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="errorCode">
        /// Код произошедшей ошибки.
        /// </param>
        /// <param name="message">
        /// Сообщение с описанием произошедшей ошибки.
        /// </param>
        public WinApiException(int errorCode, string message)
            : base(FormatMessage(errorCode, message))
        {
            errorCode_ = errorCode;
            // The raw message is kept apart from the formatted one so that ConvertToWin32Exception
            // does not repeat the code and system text.
            message_ = message;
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
        public WinApiException(int errorCode, string message, Exception innerException)
            : base(FormatMessage(errorCode, message), innerException)
        {
            errorCode_ = errorCode;
            message_ = message;
        }
        #endregion

        #region Свойства класса

        /// <summary>
        /// Возвращает код ошибки.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                return errorCode_;
            }
        }

        /// <summary>
        /// Конвертирует исключение в <see cref="Win32Exception"/> с такими же кодом и сообщением ошибки.
        /// </summary>
        /// <returns>Объект <see cref="Win32Exception"/> с такими же кодом и сообщением ошибки,
        /// как и текущее исключение.</returns>
        public Win32Exception ConvertToWin32Exception()
        {
            // The result has the original message, without the code or system text added by
            // FormatMessage.
            return new Win32Exception(errorCode_, message_);
        }
        #endregion
    }
}
