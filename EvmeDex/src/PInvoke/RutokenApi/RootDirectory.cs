using System;

namespace EvmeDex.PInvoke.RutokenApi
{
    /// <summary>
    /// Корневой каталог файловой системы руТокена.
    /// </summary>
    public sealed class RootDirectory : Directory
    {
        /// <summary>
        /// Получает хэндл каталога по умолчанию.
        /// </summary>
        /// <param name="token">Привязанный экземпляр <see cref="Token"/>.</param>
        /// <exception cref="AccessDeniedException">
        /// В случае, если у данного пользователя недостаточно прав для открытия указанного каталога.
        /// </exception>
        /// <exception cref="TokenDisconnectedException">
        /// В случае, если руТокен, к которому привязан данный каталог, был извлечен из считывателя.
        /// </exception>
        /// <exception cref="RutokenApiException">
        /// В случае возникновения любой другой ошибки. Возвращаемое исключением значение
        /// <see cref="LowLevelException.HResult"/> содержит код ошибки, возвращенной API руТокена.
        /// </exception>
        public RootDirectory([NotNull] Token token)
            : this(token, 0) {}

        /// <summary>
        /// Получает хэндл корневого каталога продукта с заданным идентификатором.
        /// </summary>
        /// <param name="token">Привязанный экземпляр <see cref="Token"/>.</param>
        /// <param name="productId">Идентификатор продукта.</param>
        /// <exception cref="AccessDeniedException">
        /// В случае, если у данного пользователя недостаточно прав для открытия указанного каталога.
        /// </exception>
        /// <exception cref="TokenDisconnectedException">
        /// В случае, если руТокен, к которому привязан данный каталог, был извлечен из считывателя.
        /// </exception>
        /// <exception cref="RutokenApiException">
        /// В случае возникновения любой другой ошибки. Возвращаемое исключением значение
        /// <see cref="LowLevelException.HResult"/> содержит код ошибки, возвращенной API руТокена.
        /// </exception>
        public RootDirectory([NotNull] Token token, ushort productId)
            : base(DirHandle.Zero)
        {
            // The null check runs before the probe, so a missing argument is reported even when
            // the driver cannot be loaded.
            if (token == null)
                throw new ArgumentNullException("token");

            RutokenApiProbe.EnsureApiAccessibility();

            DirHandle dirHandle;
            // The single-argument constructor passes product id 0 to reach the default directory.
            var hr = Api.rtlOpenRootDir(out dirHandle, token.Handle, Api.RTAPILT_VENDOR_ID__TELNOVIK, productId);
            // Access denial gets its own type so that callers can log in and retry; every other
            // non-zero code keeps the raw HRESULT in RutokenApiException.
            if (hr == AccessDeniedException.ThisErrorCode)
                throw new AccessDeniedException(string.Format("Не удалось создать корневую директорию продукта {0} на руТокене.", productId));
            if (hr != 0)
                throw new RutokenApiException(hr, string.Format("Не удалось открыть корневую директорию продукта {0} на руТокене.", productId));

            // The handle is stored only on success, so a failed open leaves the Zero placeholder
            // in place.
            handle_ = dirHandle;
        }
    }
}
