using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace EvmeDex.PInvoke.RutokenApi {
    /// <summary>
    /// <see cref="SafeHandle"/> для хэндлов считывателей руТокенов.
    /// </summary>
    public sealed class ReadersEnumHandle : WinApiSafeHandle {
        [DllImport("rtAPIlt.dll")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        static extern int rtlCloseReadersEnum(IntPtr hReadersEnum);

        /// <summary>
        /// Пустой хэндл. Используется для создания хэндла в случае, когда соответствующая функция возвращает
        /// пустой хэндл в случае неудачи.
        /// </summary>
        [UsedImplicitly] public static readonly ReadersEnumHandle Zero = new ReadersEnumHandle();

        /// <summary>
        /// Не разрешаем создавать пустые хэндлы.
        /// </summary>
        private ReadersEnumHandle() : base(true) {}

        /// <summary>
        /// Освобождает хэндл.
        /// </summary>
        protected override bool ReleaseHandle() {
            // The handle is reset even when the close fails, so a second release cannot pass a
            // stale value; a non-zero status makes ReleaseHandle return false.
            var status = rtlCloseReadersEnum(handle);
            handle = InvalidHandleValue;

            return status == 0;
        }
    }

    /// <summary>
    /// <see cref="SafeHandle"/> для хэндла привязанного к руТокену объекта.
    /// </summary>
    public sealed class TokenHandle : WinApiSafeHandle {
        /// <summary>
        /// Пустой хэндл. Используется для создания хэндла в случае, когда соответствующая функция возвращает
        /// пустой хэндл в случае неудачи.
        /// </summary>
        public static readonly TokenHandle Zero = new TokenHandle();

        [DllImport("rtAPIlt.dll")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        static extern int rtlUnbindToken(IntPtr hToken);

        /// <summary>
        /// Не разрешаем создавать пустые хэндлы.
        /// </summary>
        private TokenHandle() : base(true) {}

        /// <summary>
        /// Освобождает хэндл.
        /// </summary>
        protected override bool ReleaseHandle() {
            // Unbinding also marks the handle invalid regardless of status, and a non-zero native
            // result is reported to the runtime as a failed release.
            var status = rtlUnbindToken(handle);
            handle = InvalidHandleValue;

            return status == 0;
        }
    }

    /// <summary>
    /// <see cref="SafeHandle"/> для хэндла перечислителя файловых систем руТокена.
    /// </summary>
    public sealed class DirsEnumHandle : WinApiSafeHandle {
        [DllImport("rtAPIlt.dll")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        static extern int rtlCloseDirEnum(IntPtr hDirsEnum);

        /// <summary>
        /// Пустой хэндл. Используется для создания хэндла в случае, когда соответствующая функция возвращает
        /// пустой хэндл в случае неудачи.
        /// </summary>
        [UsedImplicitly] public static readonly DirsEnumHandle Zero = new DirsEnumHandle();

        /// <summary>
        /// Не разрешаем создавать пустые хэндлы.
        /// </summary>
        private DirsEnumHandle() : base(true) {}

        /// <summary>
        /// Освобождает хэндл.
        /// </summary>
        protected override bool ReleaseHandle() {
            // The handle is invalidated after the close call whatever the result, so the same
            // native enumerator is never closed twice.
            var status = rtlCloseDirEnum(handle);
            handle = InvalidHandleValue;

            return status == 0;
        }
    }

    /// <summary>
    /// <see cref="SafeHandle"/> для хэндла файловой системы руТокена (корневой или вторичной).
    /// </summary>
    public sealed class DirHandle : WinApiSafeHandle {
        /// <summary>
        /// Пустой хэндл. Используется для создания хэндла в случае, когда соответствующая функция возвращает
        /// пустой хэндл в случае неудачи.
        /// </summary>
        [UsedImplicitly] public static readonly DirHandle Zero = new DirHandle();

        [DllImport("rtAPIlt.dll")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        static extern int rtlCloseDir(IntPtr hDir);

        /// <summary>
        /// Не разрешаем создавать пустые хэндлы.
        /// </summary>
        private DirHandle() : base(true) {}


        /// <summary>
        /// Освобождает хэндл.
        /// </summary>
        protected override bool ReleaseHandle() {
            // Closing the directory handle follows the same pattern: the handle is invalidated
            // unconditionally, and a non-zero status returns false.
            var status = rtlCloseDir(handle);
            handle = InvalidHandleValue;

            return status == 0;
        }
    }

    /// <summary>
    /// <see cref="SafeHandle"/> для хэндла перечислителя файлов руТокена.
    /// </summary>
    public sealed class FilesEnumHandle : WinApiSafeHandle {
        [DllImport("rtAPIlt.dll")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        static extern int rtlCloseFilesEnum(IntPtr hFilesEnum);

        /// <summary>
        /// Пустой хэндл. Используется для создания хэндла в случае, когда соответствующая функция возвращает
        /// пустой хэндл в случае неудачи.
        /// </summary>
        [UsedImplicitly] public static readonly FilesEnumHandle Zero = new FilesEnumHandle();

        /// <summary>
        /// Не разрешаем создавать пустые хэндлы.
        /// </summary>
        private FilesEnumHandle() : base(true) {}

        /// <summary>
        /// Освобождает хэндл.
        /// </summary>
        protected override bool ReleaseHandle() {
            // The native close result decides the return value, while the stored handle is cleared
            // in every case.
            var status = rtlCloseFilesEnum(handle);
            handle = InvalidHandleValue;

            return status == 0;
        }
    }

    /// <summary>
    /// <see cref="SafeHandle"/> для хэндла файла на руТокене.
    /// </summary>
    public sealed class FileHandle : WinApiSafeHandle {
        /// <summary>
        /// Пустой хэндл. Используется для создания хэндла в случае, когда соответствующая функция возвращает
        /// пустой хэндл в случае неудачи.
        /// </summary>
        [UsedImplicitly] public static readonly FileHandle Zero = new FileHandle();

        [DllImport("rtAPIlt.dll")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        static extern int rtlCloseFile(IntPtr hFile);

        /// <summary>
        /// Не разрешаем создавать пустые хэндлы.
        /// </summary>
        private FileHandle() : base(true) {}

        /// <summary>
        /// Освобождает хэндл.
        /// </summary>
        protected override bool ReleaseHandle() {
            // The file handle is cleared after rtlCloseFile whether or not it succeeds, so a later
            // release never reuses it.
            var status = rtlCloseFile(handle);
            handle = InvalidHandleValue;

            return status == 0;
        }
    }
}
