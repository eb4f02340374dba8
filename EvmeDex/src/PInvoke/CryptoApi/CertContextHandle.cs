/*
 * Owns a native certificate context and frees it with CertFreeCertificateContext when the
 * SafeHandle is released. If SuppressRelease has been set, release leaves the context allocated
 * and still reports success.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.ConstrainedExecution;
using EvmeDex.PInvoke;

namespace EvmeDex.PInvoke.CryptoApi
{
    public sealed class CertContextHandle : WinApiSafeHandle
    {
        [DllImport("Crypt32.dll", EntryPoint = "CertFreeCertificateContext")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CertFreeCertificateContext(IntPtr pCertContext);


        private CertContextHandle() :
            base(true)
        {
            SuppressRelease = false;
        }

        /// <summary>
        /// When true, ReleaseHandle frees nothing, leaves the handle value as it is and returns
        /// true.
        /// </summary>
        public bool SuppressRelease { get; set; }

        protected override bool ReleaseHandle()
        {
            bool result = true;
            if (!SuppressRelease)
            {
                result = CertFreeCertificateContext(handle);
                handle = InvalidHandleValue;
            }
            return result;
        }

        public static readonly CertContextHandle Zero = new CertContextHandle();
    }
}
