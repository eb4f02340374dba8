using System;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Исключение сигнализирует о том, что заданный объект не был найден на руТокене.
    /// </summary>
    public sealed class FileNotFoundException : RutokenApiException {
        /// <summary>
        /// Код данной разновидности исключения.
        /// </summary>
        public new const int ThisErrorCode = unchecked((int)0x81116A82);

        /// <summary>
        /// Форматирует сообщение об ошибке.
        /// </summary>
        [Pure] private static string FormatMessage([NotNull] string message) {
            // The caller's message is followed by a fixed note that the object was not found, so
            // callers describe only the failed action.
            return string.Format("{0} Объект не найден.", message);
        }

        /// <summary>
        /// Создает исключение с заданным сообщением.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public FileNotFoundException(string message) : base(ThisErrorCode, FormatMessage(message)) { }

        /// <summary>
        /// Создает исключение с заданным сообщением и заданной внутренней ссылкой.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="innerException">Ссылка на внутреннее исключение.</param>
        public FileNotFoundException(string message, [NotNull] Exception innerException)
            : base(ThisErrorCode, FormatMessage(message), innerException) { }
    }
}
