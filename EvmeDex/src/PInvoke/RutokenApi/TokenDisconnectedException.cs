using System;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Исключение, сигнализирующее о том, что руТокен не подключен к считывателю.
    /// </summary>
    public sealed class TokenDisconnectedException : RutokenApiException {
        /// <summary>
        /// Код данной разновидности исключения.
        /// </summary>
        public new const int ThisErrorCode = unchecked((int)0x80100069);

        #region ---  Конструкторы  ---

        /// <summary>
        /// Создает исключение с заданным сообщением и пустой внутренней ссылкой.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public TokenDisconnectedException(string message) : base(ThisErrorCode, message) {}

        /// <summary>
        /// Создает исключение с заданным сообщением и заданной внутренней ссылкой.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="innerException">Ссылка на внутреннее исключение.</param>
        public TokenDisconnectedException(string message, [NotNull] Exception innerException)
            : base(ThisErrorCode, message, innerException) {}

        #endregion
    }
}
