/*
 * Base for the native handle wrappers. Zero is the invalid value, so SafeHandle skips
 * ReleaseHandle for handles that were never set or were reset to zero after release.
 */
using System;
using System.Runtime.InteropServices;

namespace EvmeDex.PInvoke
{
    public abstract class WinApiSafeHandle : SafeHandle
    {
        protected static readonly IntPtr InvalidHandleValue = IntPtr.Zero;

        protected WinApiSafeHandle(bool ownsHandle) :
            base(InvalidHandleValue, ownsHandle)
        {
        }

        public override bool IsInvalid
        {
            get { return handle == InvalidHandleValue; }
        }
    }
}
