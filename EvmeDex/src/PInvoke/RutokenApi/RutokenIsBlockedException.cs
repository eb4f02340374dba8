using System;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Исключение сигнализирует о том, что при аутентификации выявлено, что руТокен заблокирован. Необходимо разблокировать
    /// РуТокен при помощи соответствующей утилиты, поставляемой вместе с драйверами <c>rtAPI.dll</c>.
    /// </summary>
    public sealed class RutokenIsBlockedException : RutokenApiException {
        /// <summary>
        /// Код данной разновидности исключения.
        /// </summary>
        public new const int ThisErrorCode = unchecked((int)0x81116983);

        #region ---  Конструкторы  ---

        /// <summary>
        /// Создает исключение с заданным сообщением и пустой внутренней ссылкой.
        /// </summary>
        public RutokenIsBlockedException() : base(ThisErrorCode, "РуТокен заблокирован.") {}

        /// <summary>
        /// Создает исключение с заданным сообщением и пустой внутренней ссылкой.
        /// </summary>
        /// <param name="message">Сообщение, описывающее причину ошибки.</param>
        public RutokenIsBlockedException(string message) : base(ThisErrorCode, message) {}

        /// <summary>
        /// Создает исключение с заданным сообщением и заданной внутренней ссылкой.
        /// </summary>
        /// <param name="message">Сообщение, описывающее причину ошибки.</param>
        /// <param name="innerException">Ссылка на внутреннее исключение.</param>
        public RutokenIsBlockedException(string message, [NotNull] Exception innerException)
            : base(ThisErrorCode, message, innerException) {}

        #endregion
    }
}
