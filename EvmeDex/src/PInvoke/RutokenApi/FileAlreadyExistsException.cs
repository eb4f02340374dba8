using System;

namespace EvmeDex.PInvoke.RutokenApi
{
    /// <summary>
    /// Исключение сигнализирует о том, что объект с таким именем уже существует в данном каталоге.
    /// </summary>
    public sealed class FileAlreadyExistsException : RutokenApiException
    {
        /// <summary>
        /// Код данной разновидности исключения.
        /// </summary>
        public new const int ThisErrorCode = unchecked((int) 0x81116A89);

        /// <summary>
        /// Форматирует сообщение об ошибке.
        /// </summary>
        [Pure]
        private static string FormatMessage([NotNull] string message)
        {
            // The fixed note about the duplicate name is appended after the caller's message, so
            // callers state only the action that failed.
            return string.Format("{0} Объект с таким именем уже существует.", message);
        }

        /// <summary>
        /// Создает исключение с заданным сообщением.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public FileAlreadyExistsException(string message) : base(ThisErrorCode, FormatMessage(message)) {}

        /// <summary>
        /// Создает исключение с заданным сообщением и заданной внутренней ссылкой.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="innerException">Ссылка на внутреннее исключение.</param>
        public FileAlreadyExistsException(string message, [NotNull] Exception innerException)
            : base(ThisErrorCode, FormatMessage(message), innerException) {}
    }
}
