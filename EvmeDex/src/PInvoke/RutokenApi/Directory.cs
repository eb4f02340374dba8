/*
 * Wraps a directory handle from the native token file API and creates, opens, inspects and deletes
 * directories through it. Each operation first calls RutokenApiProbe.EnsureApiAccessibility. It
 * then maps selected native return codes to typed exceptions and any other non-zero code to
 * RutokenApiException. Delete removes a whole subtree: it recurses into subdirectories through
 * DeleteDirectory, deletes files, and only then deletes the directory itself.
 */
using System;

namespace EvmeDex.PInvoke.RutokenApi
{
    public class Directory : WinApiDisposable
    {
        public static Directory OpenDirectory(Directory parentDir, ushort dirName)
        {
            // Opening is always relative to an already open parent, whose Handle throws if it has
            // been disposed.
            if (parentDir == null)
            {
                throw new ArgumentNullException("parentDir");
            }
            RutokenApiProbe.EnsureApiAccessibility();

            DirHandle dirHandle;
            int hr = Api.rtlOpenDir(out dirHandle, dirName, parentDir.Handle);
            if (hr == FileNotFoundException.ThisErrorCode)
            {
                throw new FileNotFoundException("Не удалось открыть директорию на руТокене.");
            }
            if (hr != 0)
            {
                throw new RutokenApiException(hr, "Не удалось открыть директорию на руТокене.");
            }

            return new Directory(dirHandle);
        }

        public static Directory CreateDirectory(Directory parentDir, ushort dirName)
        {
            if (parentDir == null)
            {
                throw new ArgumentNullException("parentDir");
            }
            RutokenApiProbe.EnsureApiAccessibility();

            DirHandle dirHandle;
            int hr = Api.rtlCreateDir(out dirHandle, parentDir.Handle, dirName, false);
            // Zero means success; the already-exists and access-denied codes get their own
            // exception types before the general case.
            if (hr == FileAlreadyExistsException.ThisErrorCode)
            {
                throw new FileAlreadyExistsException("Не удалось создать директорию на руТокене.");
            }
            if (hr == AccessDeniedException.ThisErrorCode)
            {
                throw new AccessDeniedException("Не удалось создать директорию на руТокене.");
            }
            if (hr != 0)
            {
                throw new RutokenApiException(hr, "Не удалось создать директорию на руТокене.");
            }

            return new Directory(dirHandle);
        }

        public static void DeleteDirectory(Directory parentDir, ushort dirName)
        {
            // The opened directory is disposed after Delete, so its handle is released even if
            // deletion throws.
            using (Directory dir = OpenDirectory(parentDir, dirName))
            {
                dir.Delete();
            }
        }

        protected Directory(DirHandle dirHandle) :
            base(dirHandle)
        {
        }

        internal DirHandle Handle
        {
            get
            {
                DisposedGuard();
                // The cast holds because the only constructor takes a DirHandle.
                return (DirHandle) handle_;
            }
        }

        public DirectoryInfo GetInfo()
        {
            DisposedGuard();
            RutokenApiProbe.EnsureApiAccessibility();

            Api.RTL_DIR_INFO dirInfo;
            int hr = Api.rtlGetDirInfo(Handle, out dirInfo);
            if (hr != 0)
            {
                throw new RutokenApiException(hr, "Не удалось получить информацию о директории на руТокене.");
            }

            return new DirectoryInfo(dirInfo);
        }

        public void Delete()
        {
            DisposedGuard();
            RutokenApiProbe.EnsureApiAccessibility();

            // Each subdirectory is deleted through DeleteDirectory, which opens it and calls
            // Delete on it, so nesting of any depth is handled recursively.
            using (var dirEnumerator = new DirectoryEnumerator(this))
            {
                foreach (DirectoryInfo subDirInfo in dirEnumerator.Enumerate())
                {
                    DeleteDirectory(this, subDirInfo.Name);
                }
            }

            using (var fileEnumerator = new FileEnumerator(this))
            {
                foreach (FileInfo fileInfo in fileEnumerator.Enumerate())
                {
                    File.DeleteFile(this, fileInfo.Name);
                }
            }

            // This runs only after all subdirectories and files have been removed; the
            // access-denied code gets its own exception type.
            int hr = Api.rtlDeleteDir(Handle);
            if (hr == AccessDeniedException.ThisErrorCode)
            {
                throw new AccessDeniedException("Не удалось удалить директорию на руТокене.");
            }
            if (hr != 0)
            {
                throw new RutokenApiException(hr, "Не удалось удалить директорию на руТокене.");
            }
        }
    }
}
