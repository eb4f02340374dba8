/*
 * Owns a CryptoAPI provider context and releases it with CryptReleaseContext once the SafeHandle
 * is disposed or finalized; the signing code reaches a key container's provider through this type.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.ConstrainedExecution;
using EvmeDex.PInvoke;

namespace EvmeDex.PInvoke.CryptoApi
{
    public sealed class CryptProvHandle : WinApiSafeHandle
    {
        [DllImport("Advapi32.dll", EntryPoint = "CryptReleaseContext", SetLastError = true)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CryptReleaseContext(IntPtr hProv, int dwFlags);


        private CryptProvHandle() :
            base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            // CryptReleaseContext takes no flags, so zero is passed.
            bool result = CryptReleaseContext(handle, 0);
            handle = InvalidHandleValue;
            return result;
        }

        public static readonly CryptProvHandle Zero = new CryptProvHandle();
    }
}
