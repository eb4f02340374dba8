using System;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Исключение сигнализирует о том, что при аутентификации был введен неверный pin-код владельца руТокена.
    /// </summary>
    public sealed class WrongUserPinException : RutokenApiException {
        /// <summary>
        /// Код данной разновидности исключения.
        /// </summary>
        public new const int ThisErrorCode = unchecked((int)0x81116300);

        #region ---  Конструкторы  ---

        /// <summary>
        /// Создает исключение с заданным сообщением и пустой внутренней ссылкой.
        /// </summary>
        public WrongUserPinException() : base(ThisErrorCode, "Введен неверный pin-код пользователя руТокена.") {}

        /// <summary>
        /// Создает исключение с заданным сообщением и пустой внутренней ссылкой.
        /// </summary>
        /// <param name="message">Сообщение, описывающее причину ошибки.</param>
        public WrongUserPinException(string message) : base(ThisErrorCode, message) {}

        /// <summary>
        /// Создает исключение с заданным сообщением и заданной внутренней ссылкой.
        /// </summary>
        /// <param name="message">Сообщение, описывающее причину ошибки.</param>
        /// <param name="innerException">Ссылка на внутреннее исключение.</param>
        public WrongUserPinException(string message, [NotNull] Exception innerException)
            : base(ThisErrorCode, message, innerException) {}

        #endregion
    }
}
