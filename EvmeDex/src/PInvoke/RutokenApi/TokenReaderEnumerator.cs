using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Перечислитель считывателей руТокенов.
    /// </summary>
    public sealed class TokenReaderEnumerator : WinApiDisposable {
        /// <summary>
        /// Перечисляет все подключенные считыватели руТокенов и возвращает список считывателей, к которым
        /// подключены смарт-карты.
        /// </summary>
        /// <exception cref="RutokenApiException">В случае, если перечислить считыватели руТокенов не удалось.</exception>
        public static TokenReader[] GetTokenReadersList() {
            // ToArray runs inside the using block; a lazy sequence returned from here would be
            // iterated after the enumerator had been disposed.
            using (var enumerator = new TokenReaderEnumerator())
                return enumerator.Enumerate().Where(tr => tr.IsTokenConnected).ToArray();
        }

        #region ---  Конструкторы  ---

        /// <summary>
        /// Создает перечислитель считывателей руТокенов.
        /// </summary>
        /// <exception cref="RutokenApiException">
        /// В случае многопоточного доступа к API руТокена или в случае возникновения любой другой ошибки. Возвращаемое
        /// исключением значение <see cref="LowLevelException.HResult"/> содержит код ошибки, возвращенной API руТокена.
        /// </exception>
        public TokenReaderEnumerator() : base(ReadersEnumHandle.Zero) {
            RutokenApiProbe.EnsureApiAccessibility();

            ReadersEnumHandle readersEnumHandle;
            // The real handle replaces the Zero placeholder only on success, so a failed open
            // leaves nothing native to close.
            var hr = Api.rtlOpenReadersEnum(out readersEnumHandle);
            if (hr != 0)
                throw new RutokenApiException(hr, "Не удалось получить хэндл перечислителя считывателей" +
                    " руТокенов.");
            handle_ = readersEnumHandle;
        }

        #endregion

        /// <summary>
        /// Хэндл перечислителя считывателей руТокенов.
        /// </summary>
        internal ReadersEnumHandle Handle {
            get {
                DisposedGuard();
                return (ReadersEnumHandle)handle_;
            }
        }

        #region ---  Перегрузки  ---

        /// <summary>
        /// Перечисляет считыватели руТокенов, подключенных к ПК.
        /// </summary>
        /// <exception cref="RutokenApiException">Если перечислить считыватели руТокенов не удалось.</exception>
        public IEnumerable<TokenReader> Enumerate() {
            DisposedGuard();
            RutokenApiProbe.EnsureApiAccessibility();

            while (true) {
                Api.RTL_READER_INFO readerInfo;
                var hr = Api.rtlGetNextReader(Handle, out readerInfo);
                // This code ends the list normally; with no readers the sequence is empty and
                // nothing is thrown.
                if (hr == Api.ERROR_NO_MORE_ITEMS)
                    break;
                if (hr != 0)
                    throw new RutokenApiException(hr, "Не удалось перечислить считыватели руТокенов.");
                // Readers are produced lazily, so the enumerator must outlive the iteration, and
                // each enumerator walks the list only once.
                yield return new TokenReader(readerInfo);
            }
        }

        #endregion
    }
}
