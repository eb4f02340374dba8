using System.Collections.Generic;

namespace EvmeDex.PInvoke.RutokenApi
{
    /// <summary>
    /// Перечислитель файлов в данном каталоге.
    /// </summary>
    public sealed class FileEnumerator : WinApiDisposable
    {
        /// <summary>
        /// Создает перечислитель файлов в каталоге <paramref name="parentDir"/>.
        /// </summary>
        public FileEnumerator([NotNull] Directory parentDir)
            : base(FilesEnumHandle.Zero)
        {
            // The base class starts with the empty Zero handle; the real handle is stored only
            // after the native open succeeds, so a failed open leaves nothing to close.
            RutokenApiProbe.EnsureApiAccessibility();

            FilesEnumHandle filesEnumHandle;
            var hr = Api.rtlOpenFilesEnum(out filesEnumHandle, parentDir.Handle);
            if (hr != 0)
                throw new RutokenApiException(hr, "Не удалось получить хэндл перечислителя файлов руТокена.");

            handle_ = filesEnumHandle;
        }

        /// <summary>
        /// Открытый хэндл перечислителя файлов руТокена.
        /// </summary>
        internal FilesEnumHandle Handle
        {
            get
            {
                DisposedGuard();
                return (FilesEnumHandle)handle_;
            }
        }

        /// <summary>
        /// Перечисляет все файлы в данном каталоге.
        /// </summary>
        /// <exception cref="RutokenApiException">Если перечислить файлы в каталоге не удалось.</exception>
        public IEnumerable<FileInfo> Enumerate()
        {
            DisposedGuard();
            RutokenApiProbe.EnsureApiAccessibility();

            while (true)
            {
                Api.RTL_FILE_INFO fileInfo;
                // Each call advances the native cursor, so one enumerator lists the directory only
                // once and cannot be rewound.
                var hr = Api.rtlGetNextFile(Handle, out fileInfo);
                // This code marks the normal end of the list, not an error; an empty directory
                // yields nothing.
                if (hr == Api.ERROR_NO_MORE_ITEMS)
                    break;
                if (hr != 0)
                    throw new RutokenApiException(hr, "Не удалось перечислить файлы руТокена.");
                // The sequence is lazy: the API is called only while the caller iterates, and the
                // enumerator must stay undisposed until then.
                yield return new FileInfo(fileInfo);
            }
        }
    }
}
