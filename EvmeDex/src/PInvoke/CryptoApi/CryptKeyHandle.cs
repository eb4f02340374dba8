/*
 * Owns a CryptoAPI key handle and destroys it with CryptDestroyKey on release;
 * CryptImportPublicKeyInfoEx in PublicKeyContext returns its key through an out parameter of this
 * type.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using EvmeDex.PInvoke;

namespace EvmeDex.PInvoke.CryptoApi
{
    public sealed class CryptKeyHandle : WinApiSafeHandle
    {
        [DllImport("Advapi32.dll", EntryPoint = "CryptDestroyKey", SetLastError = true)]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CryptDestroyKey(IntPtr hKey);


        private CryptKeyHandle() :
            base(true)
        {
        }

        /// <summary>
        /// SafeHandle only calls this for a non-zero handle it owns; resetting the field afterwards
        /// keeps a later IsInvalid check from seeing the destroyed key.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            bool result = CryptDestroyKey(handle);
            handle = InvalidHandleValue;
            return result;
        }

        public static readonly CryptKeyHandle Zero = new CryptKeyHandle();
    }
}
