/*
 * Lists the subdirectories of an open directory through a native enumeration handle. The
 * constructor starts with a placeholder handle and stores the real one only after rtlOpenDirEnum
 * succeeds, so a failed open throws before anything is stored. Enumerate then pulls entries one at
 * a time until the native call reports ERROR_NO_MORE_ITEMS.
 */
using System.Collections;
using System.Collections.Generic;

namespace EvmeDex.PInvoke.RutokenApi
{
    public sealed class DirectoryEnumerator : WinApiDisposable
    {
        public DirectoryEnumerator(Directory parentDir) :
            base(DirsEnumHandle.Zero)
        {
            RutokenApiProbe.EnsureApiAccessibility();

            DirsEnumHandle dirsEnumHandle;
            int hr = Api.rtlOpenDirEnum(out dirsEnumHandle, parentDir.Handle);
            if (hr != 0)
            {
                throw new RutokenApiException(hr, "Не удалось получить хэндл перечислителя директорий руТокена.");
            }

            handle_ = dirsEnumHandle;
        }

        internal DirsEnumHandle Handle
        {
            get
            {
                DisposedGuard();
                return (DirsEnumHandle) handle_;
            }
        }

        /// <summary>
        /// As an iterator, its checks and native calls run only when enumeration begins, not when
        /// Enumerate is called. It keeps no position of its own; each step asks the native handle
        /// for its next entry.
        /// </summary>
        public IEnumerable<DirectoryInfo> Enumerate()
        {
            DisposedGuard();
            RutokenApiProbe.EnsureApiAccessibility();

            while (true)
            {
                Api.RTL_DIR_INFO dirInfo;
                int hr = Api.rtlGetNextDir(Handle, out dirInfo);
                if (hr == Api.ERROR_NO_MORE_ITEMS)
                {
                    break;
                }
                if (hr != 0)
                {
                    throw new RutokenApiException(hr, "Не удалось перечислить директории руТокена.");
                }

                yield return new DirectoryInfo(dirInfo);
            }
        }
    }
}
