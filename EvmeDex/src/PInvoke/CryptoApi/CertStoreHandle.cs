/*
 * Owns a certificate store handle and closes it with CertCloseStore when the SafeHandle is
 * released. The private constructor lets the interop marshaller create instances for handles
 * returned through out parameters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using EvmeDex.PInvoke;

namespace EvmeDex.PInvoke.CryptoApi
{
    public sealed class CertStoreHandle : WinApiSafeHandle
    {
        [DllImport("Crypt32.dll", EntryPoint = "CertCloseStore", SetLastError = true)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CertCloseStore(IntPtr hCertStore, int dwFlags);


        private CertStoreHandle() :
            base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            // A flags value of zero asks for neither a forced nor a checked close; afterwards the
            // field is reset to zero so IsInvalid reports true.
            bool result = CertCloseStore(handle, 0);
            handle = InvalidHandleValue;
            return result;
        }

        public static readonly CertStoreHandle Zero = new CertStoreHandle();
    }
}
