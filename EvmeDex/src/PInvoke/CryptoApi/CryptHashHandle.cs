/*
 * Owns a CryptoAPI hash object and destroys it with CryptDestroyHash when released. The SafeHandle
 * base may call ReleaseHandle from its critical finalizer, which is why the import carries a
 * reliability contract.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using EvmeDex.PInvoke;

namespace EvmeDex.PInvoke.CryptoApi
{
    public sealed class CryptHashHandle : WinApiSafeHandle
    {
        [DllImport("Advapi32.dll", EntryPoint = "CryptDestroyHash", SetLastError = true)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CryptDestroyHash(IntPtr hHash);

        private CryptHashHandle() :
            base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            bool result = CryptDestroyHash(handle);
            handle = InvalidHandleValue;
            return result;
        }

        /// <summary>
        /// This instance never wraps a native handle, so its IsInvalid is true and release does
        /// nothing for it.
        /// </summary>
        public static readonly CryptHashHandle Zero = new CryptHashHandle();
    }
}
