namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Информация о файле на руТокене.
    /// </summary>
    public sealed class FileInfo {
        /// <summary>
        /// Имя файла.
        /// </summary>
        [UsedImplicitly] public ushort Name { get; private set; }

        /// <summary>
        /// Размер файла.
        /// </summary>
        [UsedImplicitly] public ushort Size { get; private set; }

        /// <summary>
        /// Признак доступа к файлу только после аутентификации владельца руТокена.
        /// </summary>
        [UsedImplicitly] public bool IsPrivate { get; private set; }

        /// <summary>
        /// Инициализирует объект <see cref="FileInfo"/>.
        /// </summary>
        internal FileInfo(Api.RTL_FILE_INFO fileInfo) {
            // The values are copied out of the native structure, so the FileInfo stays valid after
            // the handle or enumerator is closed.
            Name = fileInfo.wFileName;
            Size = fileInfo.wSize;
            // Any non-zero flag is treated as private, not just 1.
            IsPrivate = fileInfo.isPrivate != 0;
        }
    }
}
