namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Считыватель руТокенов.
    /// </summary>
    public sealed class TokenReader {
        /// <summary>
        /// Имя считывателя.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Подключен ли к считывателю руТокен.
        /// </summary>
        public bool IsTokenConnected { get; private set; }

        /// <summary>
        /// Инициализирует объект <see cref="TokenReader"/>.
        /// </summary>
        /// <param name="readerInfo">Информация о считывателе, полученная от API руТокена.</param>
        internal TokenReader(Api.RTL_READER_INFO readerInfo) {
            // Both values are copied once at enumeration time, so IsTokenConnected does not track
            // a token inserted or removed later.
            Name = readerInfo.szReaderName;
            IsTokenConnected = readerInfo.bTokenPresent;
        }
    }
}
