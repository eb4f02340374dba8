using System;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Представляет контейнер данных на смарт-карте в памяти приложения.
    /// </summary>
    public sealed class Token : WinApiDisposable {
        /// <summary>
        /// Признак того, что была ли успешная аутентификация в устройство на этом экземпляре <see cref="Token"/>.
        /// Использование этого свойства позволяет не выполнять аутентификацию каждый раз при доступе
        /// к закрытым объектам на руТокене, а осуществлять ее только в случае получения исключения
        /// <see cref="AccessDeniedException"/>.
        /// </summary>
        [UsedImplicitly] public bool IsLoggedIn { get; private set; }

        /// <summary>
        /// Инициализирует объект <see cref="Token"/>.
        /// </summary>
        /// <param name="tokenReader">Считыватель руТокенов.</param>
        /// <exception cref="ArgumentNullException">В случае, если <paramref name="tokenReader"/> является
        /// пустой ссылкой.</exception>
        /// <exception cref="TokenDisconnectedException">В случае, если руТокен не подключен
        /// к <paramref name="tokenReader"/>.</exception>
        /// <exception cref="RutokenApiException">
        /// В случае возникновения любой другой ошибки. Возвращаемое исключением значение
        /// <see cref="LowLevelException.HResult"/> содержит код ошибки, возвращенной API руТокена.
        /// </exception>
        public Token([NotNull] TokenReader tokenReader) : base(TokenHandle.Zero) {
            // The null check precedes the probe, so a missing reader is always an argument error,
            // even when the driver is absent.
            if (tokenReader == null)
                throw new ArgumentNullException("tokenReader");

            RutokenApiProbe.EnsureApiAccessibility();

            TokenHandle tokenHandle;
            var hr = Api.rtlBindToken(out tokenHandle, tokenReader.Name);
            // An empty reader is reported as TokenDisconnectedException, naming the reader; all
            // other failures keep their raw code.
            if (hr == TokenDisconnectedException.ThisErrorCode)
                throw new TokenDisconnectedException(
                    string.Format("РуТокен не подключен к считывателю {0}.", tokenReader.Name));
            if (hr != 0)
                throw new RutokenApiException(hr, "Не удалось получить хэндл руТокена.");

            handle_ = tokenHandle;
            // A new binding always starts logged out, so private objects need Login before they
            // can be accessed.
            IsLoggedIn = false;
        }

        /// <summary>
        /// Открытый хэндл смарт-карты.
        /// </summary>
        internal TokenHandle Handle {
            get {
                DisposedGuard();
                return (TokenHandle)handle_;
            }
        }

        /// <summary>
        /// Уникальный идентификатор смарт-карты.
        /// </summary>
        /// <exception cref="RutokenApiException">В случае, если идентификатор получить не удалось.</exception>
        [UsedImplicitly] public string Id {
            get {
                DisposedGuard();
                RutokenApiProbe.EnsureApiAccessibility();

                // Узнаем, сколько памяти необходимо аллоцировать
                var dwIdSize = 0;
                // The first call passes an empty buffer only to learn the required size through
                // the ref parameter; the second call fills a buffer of exactly that size.
                var hr = Api.rtlGetTokenID(Handle, UnmanagedBuffer.Zero, ref dwIdSize);
                if (hr != 0)
                    throw new RutokenApiException(hr, "Не удалось определить размер буфера для получ" +
                        "ения идентификатора руТокена.");

                using (var idBuffer = new UnmanagedBuffer(dwIdSize)) {
                    hr = Api.rtlGetTokenID(Handle, idBuffer, ref dwIdSize);
                    if (hr != 0)
                        throw new RutokenApiException(hr, "Не удалось получить идентификатор руТокена.");

                    // The identifier is decoded as a NUL-terminated ANSI string, so the returned
                    // size must include the terminator.
                    return idBuffer.MarshalToStringAnsi();
                }
            }
        }

        /// <summary>
        /// Метка тома смарт-карты.
        /// </summary>
        /// <exception cref="RutokenApiException">
        /// В случае, если метку получить не удалось или если на устройство не записаны данные.
        /// </exception>
        [UsedImplicitly] public string Label {
            get {
                DisposedGuard();
                RutokenApiProbe.EnsureApiAccessibility();

                // Узнаем, сколько памяти необходимо аллоцировать
                var dwLabelSize = 0;

                var hr = Api.rtlGetTokenLabel(Handle, UnmanagedBuffer.Zero, ref dwLabelSize);
                // This code is also accepted, as the API's way of reporting the required length in
                // the size-query call; any other non-zero result is an error.
                if (hr != 0 && hr != Api.E_INSUFFICIENT_BUFFER)
                    throw new RutokenApiException(hr, "Не удалось определить размер буфера для получ" +
                        "ения метки руТокена.");

                using (var labelBuffer = new UnmanagedBuffer(dwLabelSize)) {
                    hr = Api.rtlGetTokenLabel(Handle, labelBuffer, ref dwLabelSize);
                    if (hr != 0)
                        throw new RutokenApiException(hr, "Не удалось получить метку руТокена.");

                    // The label is read as a NUL-terminated ANSI string from the buffer sized by
                    // the first call.
                    return labelBuffer.MarshalToStringAnsi();
                }
            }
        }

        /// <summary>
        /// Осуществляет аутентификацию владельца устройства.
        /// </summary>
        /// <param name="pin">Pin-код владельца.</param>
        /// <exception cref="ArgumentException">
        /// В случае, если <paramref name="pin"/> является пустой строкой или пустой ссылкой.
        /// </exception>
        /// <exception cref="WrongUserPinException">
        /// В случае, если передан неверный pin-код для аутентификации владельца.
        /// </exception>
        /// <exception cref="RutokenIsBlockedException">
        /// В случае, если руТокен заблокирован.
        /// </exception>
        /// <exception cref="TokenDisconnectedException">
        /// В случае, если руТокен, к которому привязан данный каталог, был извлечен из считывателя.
        /// </exception>
        /// <exception cref="RutokenApiException">
        /// В случае возникновения любой другой ошибки. Возвращаемое исключением значение
        /// <see cref="LowLevelException.HResult"/> содержит код ошибки, возвращенной API руТокена.
        /// </exception>
        public void Login([NotNull] string pin) {
            DisposedGuard();

            // Null and empty PINs are rejected before any API call, so they never count as a
            // failed native login attempt.
            if (string.IsNullOrEmpty(pin))
                throw new ArgumentException("Pin-код для аутентификации владельца руТокена не может " +
                    "быть пустым.", "pin");

            RutokenApiProbe.EnsureApiAccessibility();

            var hr = Api.rtlLoginToken(Handle, pin);
            // The wrong-PIN and blocked-token codes are mapped first, so callers can tell a
            // retryable mistake from a locked device.
            if (hr == WrongUserPinException.ThisErrorCode)
                throw new WrongUserPinException();
            if (hr == RutokenIsBlockedException.ThisErrorCode)
                throw new RutokenIsBlockedException();
            if (hr != 0)
                throw new RutokenApiException(hr, "Не удалось провести аутентификацию владельца руТокена.");

            // The flag is set only after a zero result, so any exception leaves the previous state
            // unchanged.
            IsLoggedIn = true;
        }

        /// <summary>
        /// Выход из учетной записи владельца руТокена, ранее пройденной процедурой аутентификации.
        /// </summary>
        /// <exception cref="TokenDisconnectedException">
        /// В случае, если руТокен, к которому привязан данный каталог, был извлечен из считывателя.
        /// </exception>
        /// <exception cref="RutokenApiException">
        /// В случае возникновения любой другой ошибки. Возвращаемое исключением значение
        /// <see cref="LowLevelException.HResult"/> содержит код ошибки, возвращенной API руТокена.
        /// </exception>
        public void Logout() {
            DisposedGuard();
            RutokenApiProbe.EnsureApiAccessibility();

            var hr = Api.rtlLogoutToken(Handle);
            if (hr != 0)
                throw new RutokenApiException(hr, "Не удалось осуществить операцию Logout для руТокена.");

            // The flag is cleared only when the native logout succeeds; on failure it keeps its
            // earlier value.
            IsLoggedIn = false;
        }
    }
}
