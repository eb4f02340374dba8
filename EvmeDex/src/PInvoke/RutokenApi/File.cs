using System;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// Файл вторичной файловой системы руТокена.
    /// </summary>
    public sealed class File : WinApiDisposable {
        /// <summary>
        /// Получает хэндл файла на руТокене при помощи имени файла.
        /// </summary>
        /// <param name="parentDir">Каталог, в котором располагается файл.</param>
        /// <param name="fileName">Имя файла на руТокене.</param>
        /// <exception cref="ArgumentNullException">В случае, если <paramref name="parentDir"/> является пустой ссылкой.</exception>
        [NotNull, Pure] public static File OpenFile([NotNull] Directory parentDir, [UsedImplicitly] ushort fileName) {
            // The null check comes before the API probe, so a null directory is reported as an
            // argument error even when the driver is not installed.
            if (parentDir == null)
                throw new ArgumentNullException("parentDir");

            RutokenApiProbe.EnsureApiAccessibility();

            FileHandle fileHandle;
            var hr = Api.rtlOpenFile(out fileHandle, parentDir.Handle, fileName);
            // The two known codes get their own exception types, and any other non-zero result
            // becomes the general RutokenApiException carrying that code.
            if (hr == FileNotFoundException.ThisErrorCode)
                throw new FileNotFoundException("Не удалось открыть файл на руТокене.");
            if (hr == AccessDeniedException.ThisErrorCode)
                throw new AccessDeniedException("Не удалось открыть файл на руТокене.");
            if (hr != 0)
                throw new RutokenApiException(hr, "Не удалось открыть файл на руТокене.");
            // The new File owns the handle and closes it on dispose, so every caller must dispose
            // the result.
            return new File(fileHandle);
        }

        /// <summary>
        /// Создает новый файл в заданном каталоге.
        /// </summary>
        /// <param name="parentDir">Каталог, в котором должен быть создан объект.</param>
        /// <param name="fileName">Имя создаваемого объекта.</param>
        /// <param name="fileSize">Размер создаваемого объекта в байтах.</param>
        /// <param name="isPrivate">Защитить ли создаваемый файл признаком <c>Private</c> (файл становится доступен
        /// только после аутентификации владельца руТокена в устройство).</param>
        /// <exception cref="ArgumentNullException">В случае, если <paramref name="parentDir"/> является пустой ссылкой.</exception>
        /// <exception cref="FileAlreadyExistsException">В случае, если в <paramref name="parentDir"/> уже имеется файл
        /// с таким именем.</exception>
        /// <exception cref="AccessDeniedException">В случае, если в текущий момент доступ к объекту запрещен
        /// (попытка записи в непройденную по тестам область памяти, попытка записи по пути имеющего доступ только для
        /// чтения объекта, попытка записи в TM-объект в режиме, отличном от режима записи и т.п.)</exception>
        /// <exception cref="TokenDisconnectedException">В случае, если руТокен, к которому привязан данный каталог,
        /// был извлечен.</exception>
        /// <exception cref="RutokenApiException">В случае возникновения любой другой ошибки. Возвращаемое исключением
        /// значение <see cref="LowLevelException.HResult"/> содержит код ошибки, возвращенной API руТокена.</exception>
        [NotNull, Pure]
        public static File CreateFile([NotNull] Directory parentDir, [UsedImplicitly] ushort fileName,
            [UsedImplicitly] ushort fileSize, [UsedImplicitly] bool isPrivate) {
            if (parentDir == null)
                throw new ArgumentNullException("parentDir");

            RutokenApiProbe.EnsureApiAccessibility();

            FileHandle fileHandle;
            // The size is a ushort, so a file can hold at most 65535 bytes; isPrivate hides the
            // file until the owner has logged in.
            var hr = Api.rtlCreateFile(out fileHandle, parentDir.Handle, fileName, fileSize, isPrivate);
            if (hr == FileAlreadyExistsException.ThisErrorCode)
                throw new FileAlreadyExistsException("Не удалось создать файл на руТокене.");
            if (hr == AccessDeniedException.ThisErrorCode)
                throw new AccessDeniedException("Не удалось создать файл на руТокене.");
            if (hr != 0)
                throw new RutokenApiException(hr, "Не удалось создать файл на руТокене.");
            return new File(fileHandle);
        }

        /// <summary>
        /// Удаляет файл с заданным именем в данной директории.
        /// </summary>
        /// <param name="parentDir">Каталог, в котором расположен удаляемый файл.</param>
        /// <param name="fileName">Имя файла на руТокене.</param>
        /// <exception cref="ArgumentNullException">В случае, если <paramref name="parentDir"/> является пустой ссылкой.</exception>
        public static void DeleteFile([NotNull] Directory parentDir, ushort fileName) {
            // The handle opened only for deletion is closed by the using block whether or not
            // Delete throws.
            using (var file = OpenFile(parentDir, fileName))
                file.Delete();
        }

        #region ---  Конструкторы  ---

        /// <summary>
        /// Инициализирует объект <see cref="File"/> открытым хэндлом.
        /// </summary>
        /// <param name="fileHandle">Открытый хэндл файла на руТокене.</param>
        private File(FileHandle fileHandle) : base(fileHandle) { }

        #endregion

        /// <summary>
        /// Открытый хэндл файла на руТокене.
        /// </summary>
        internal FileHandle Handle {
            get {
                DisposedGuard();
                // DisposedGuard runs first, so no handle that has already been released is ever
                // returned.
                return (FileHandle)handle_;
            }
        }

        /// <summary>
        /// Получает информацию о файле.
        /// </summary>
        /// <exception cref="RutokenApiException">Если получить информацию об объекте не удалось.</exception>
        [NotNull, Pure] public FileInfo GetInfo() {
            DisposedGuard();
            RutokenApiProbe.EnsureApiAccessibility();

            Api.RTL_FILE_INFO fileInfo;
            var hr = Api.rtlGetFileInfo(Handle, out fileInfo);
            if (hr != 0)
                throw new RutokenApiException(hr, "Не удалось получить информацию о файле на руТокене.");
            return new FileInfo(fileInfo);
        }

        /// <summary>
        /// Удаляет файл с руТокена.
        /// </summary>
        /// <exception cref="RutokenApiException">
        /// В случае возникновения любой ошибки.
        /// </exception>
        public void Delete() {
            DisposedGuard();
            RutokenApiProbe.EnsureApiAccessibility();

            var hr = Api.rtlDeleteFile(Handle);
            if (hr == AccessDeniedException.ThisErrorCode)
                throw new AccessDeniedException("Не удалось удалить файл на руТокене.");
            if (hr != 0)
                throw new RutokenApiException(hr, "Не удалось удалить файл на руТокене.");
        }

        /// <summary>
        /// Считывает содержимое файла целиком.
        /// </summary>
        /// <returns>Прочитанные данные. Результирующий массив будет иметь ту же длину, что и <see cref="FileInfo.Size"/> .</returns>
        /// <exception cref="AccessDeniedException">В случае, если в текущий момент доступ к объекту запрещен
        /// (попытка записи в непройденную по тестам область памяти, попытка записи по пути имеющего доступ
        /// только для чтения объекта, попытка записи в TM-объект в режиме, отличном от режима записи и т.п.)</exception>
        /// <exception cref="RutokenApiException">В случае возникновения любой другой ошибки. Возвращаемое исключением
        /// значение <see cref="LowLevelException.HResult"/> содержит код ошибки, возвращенной API руТокена.</exception>
        [NotNull, Pure] public byte[] Read() {
            DisposedGuard();
            RutokenApiProbe.EnsureApiAccessibility();

            // The size is read from the token on each call, so the buffer always matches the
            // current file length; for example, a 300-byte file allocates a 300-byte buffer and
            // returns 300 bytes.
            var fileSize = GetInfo().Size;
            using (var buffer = new UnmanagedBuffer(fileSize)) {
                // Reading starts at offset 0 and asks for the full length, so a partial read is
                // never requested here.
                var hr = Api.rtlReadFile(Handle, 0, fileSize, buffer, fileSize);
                if (hr == AccessDeniedException.ThisErrorCode)
                    throw new AccessDeniedException("Не удалось прочитать файл на руТокене.");
                if (hr != 0)
                    throw new RutokenApiException(hr, "Не удалось прочитать файл на руТокене.");
                return buffer.MarshalToByteArray(fileSize);
            }
        }

        /// <summary>
        /// Записывает данные в файл на руТокене. Если <paramref name="data"/> имеет длину, меньшую объема файла, в файл
        /// записываются первые <paramref name="data"/>.<c>Length</c> байты буфера. Данные в буфере с большими адресами
        /// сохраняются. Если <paramref name="data"/> имеет длину, большую объема файла, будет сгенерировано исключение.
        /// </summary>
        /// <param name="data">Данные для записи.</param>
        /// <exception cref="ArgumentNullException">В случае, если <paramref name="data"/> является пустой ссылкой.</exception>
        /// <exception cref="ArgumentException">В случае, если объем переданных данных <paramref name="data"/> больше
        /// размера файла на руТокене.</exception>
        public void Write([NotNull] byte[] data) {
            DisposedGuard();

            if (data == null)
                throw new ArgumentNullException("data");

            // This check costs one extra round trip to the token for GetInfo, and it rejects
            // oversized data before any native call is made.
            if (data.Length > GetInfo().Size)
                throw new ArgumentException("Объем переданных данных больше размера файла на руТокене.", "data");

            RutokenApiProbe.EnsureApiAccessibility();

            // The array stays pinned while the native write reads from its address; without
            // pinning, the garbage collector could move it mid-call.
            using (var pinnedData = new PinnedHandle(data)) {
                // Writing always starts at offset 0. The cast to ushort cannot truncate, because
                // the length was already checked against a ushort size.
                var hr = Api.rtlWriteFile(Handle, 0, pinnedData.Address, (ushort)data.Length);
                if (hr == AccessDeniedException.ThisErrorCode)
                    throw new AccessDeniedException("Не удалось произвести запись в файл на руТокене.");
                if (hr != 0)
                    throw new RutokenApiException(hr, "Не удалось произвести запись в файл на руТокене.");
            }
        }
    }
}
