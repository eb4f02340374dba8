/*
 * Pins a managed object so its address stays fixed for native calls until Dispose or the finalizer
 * frees the GCHandle. Address throws after disposal, and freeing happens at most once.
 */
using System;
using System.Runtime.InteropServices;

namespace EvmeDex.PInvoke
{
    public sealed class PinnedHandle : IDisposable
    {
        private bool disposed_;
        private readonly GCHandle handle_;

        public PinnedHandle(object objectToPin)
        {
            // Pinning fails for objects whose layout cannot be pinned; the byte arrays callers
            // pass can be pinned.
            handle_ = GCHandle.Alloc(objectToPin, GCHandleType.Pinned);
            disposed_ = false;
        }

        ~PinnedHandle()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IntPtr Address
        {
            get
            {
                DisposedGuard();
                return handle_.AddrOfPinnedObject();
            }
        }

        private void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                handle_.Free();
            }
            disposed_ = true;
        }

        private void DisposedGuard()
        {
            if (disposed_)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
    }
}
