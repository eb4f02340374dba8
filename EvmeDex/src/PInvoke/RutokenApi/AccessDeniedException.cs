using System;

namespace EvmeDex.PInvoke.RutokenApi
{
    /// <summary>
    /// Исключение сигнализирует о запрете доступа к объекту на руТокене.
    /// </summary>
    public sealed class AccessDeniedException : RutokenApiException
    {
        /// <summary>
        /// Код данной разновидности исключения.
        /// </summary>
        public new const int ThisErrorCode = unchecked((int) 0x81116982);

        /// <summary>
        /// Форматирует сообщение об ошибке.
        /// </summary>
        [Pure]
        private static string FormatMessage([NotNull] string message)
        {
            // The caller's text comes first and the fixed explanation is appended after a space,
            // so callers pass only the action that failed.
            return string.Format("{0} Доступ запрещен. Необходима аутентификация владельца руТокена при помощи pin-кода.", message);
        }

        /// <summary>
        /// Создает исключение с заданным сообщением.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public AccessDeniedException([NotNull] string message) : base(ThisErrorCode, FormatMessage(message)) {}

        /// <summary>
        /// Создает исключение с заданным сообщением и заданной внутренней ссылкой.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="innerException">Ссылка на внутреннее исключение.</param>
        public AccessDeniedException([NotNull] string message, [NotNull] Exception innerException)
            : base(ThisErrorCode, FormatMessage(message), innerException) {}
    }
}
