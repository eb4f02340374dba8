/*
 * Returns the string SID of the user a process runs as. It opens the process token for query,
 * reads TokenUser from it with GetTokenInformation, and converts the SID inside that buffer with
 * ConvertSidToStringSid. In GetOwnerSid, every exception from the body is caught, logged and
 * turned into an empty string, while access denial gives an empty string without logging. The
 * token handle is a private SafeHandle closed with CloseHandle.
 */
using System;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using EvmeDex.PInvoke;
using log4net;

namespace EvmeDex.PInvoke
{
    public static class ProcessInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ProcessInfo));

        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int TOKEN_QUERY = 8;

        private enum TOKEN_INFORMATION_CLASS
        {
            /// <summary>
            /// Members after TokenUser take consecutive values from 2 to match the native
            /// enumeration's order, so only their position keeps them correct.
            /// </summary>
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId,
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SID_AND_ATTRIBUTES
        {
            /// <summary>
            /// Points to the SID inside the same native buffer the structure was read from, so it
            /// is valid only while that buffer lives.
            /// </summary>
            public IntPtr Sid;
            public int Attributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_USER
        {
            public SID_AND_ATTRIBUTES User;
        }

        private sealed class AccessTokenHandle : WinApiSafeHandle
        {
            [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Bool)]
            private static extern bool CloseHandle(IntPtr hToken);

            private AccessTokenHandle() :
                base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                bool result = CloseHandle(handle);
                handle = InvalidHandleValue;
                return result;
            }

            public static readonly AccessTokenHandle Zero = new AccessTokenHandle();
        }

        [DllImport("advapi32.dll", EntryPoint = "OpenProcessToken", SetLastError = true)]
        private static extern bool OpenProcessToken(
            IntPtr hProcess, int dwDesiredAccess, out AccessTokenHandle phToken);
        
        [DllImport("advapi32.dll", EntryPoint = "GetTokenInformation", SetLastError = true)]
        private static extern bool GetTokenInformation(
            AccessTokenHandle hToken,
            [In] TOKEN_INFORMATION_CLASS tokenInfoClass,
            UnmanagedBuffer pTokenInfo,
            int dwBufferSize,
            ref int pdwTokenInfoLength);

        [DllImport("advapi32.dll", EntryPoint = "ConvertSidToStringSid", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ConvertSidToStringSid(
                IntPtr pSid, [MarshalAs(UnmanagedType.LPTStr)] out string stringSid);

        public static string GetOwnerSid(Process process)
        {
            try
            {
                AccessTokenHandle accessTokenHandle;
                // TOKEN_QUERY is enough for GetTokenInformation; on success the marshaller places
                // the token in an AccessTokenHandle.
                if (!OpenProcessToken(process.Handle, TOKEN_QUERY, out accessTokenHandle))
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    // Access denied is answered with an empty string at once, without logging.
                    if (errorCode == ERROR_ACCESS_DENIED)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        throw new WinApiException(Marshal.GetLastWin32Error(), "Не удалось получить маркер доступа для процесса.");
                    }
                }

                // The token handle is closed when this block ends, whether or not reading the SID
                // succeeds.
                using (accessTokenHandle)
                {
                    return GetUserSid(accessTokenHandle);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Не удалось определить SID владельца процесса.", exception);
                return string.Empty;
            }
        }

        private static string GetUserSid(AccessTokenHandle tokenHandle)
        {
            int tokenInfoLength = 0;
            // The first call with no buffer is expected to fail with ERROR_INSUFFICIENT_BUFFER and
            // report the needed size in tokenInfoLength; any other error throws.
            if (!GetTokenInformation(tokenHandle, TOKEN_INFORMATION_CLASS.TokenUser, UnmanagedBuffer.Zero, 0, ref tokenInfoLength))
            {
                int errorCode = Marshal.GetLastWin32Error();
                if (errorCode != ERROR_INSUFFICIENT_BUFFER)
                {
                    throw new WinApiException(errorCode,
                        "Не удалось определить размер буфера для получения информации из маркера доступа.");
                }
            }

            using (var tokenInfoBuffer = new UnmanagedBuffer(tokenInfoLength))
            {
                if (!GetTokenInformation(
                        tokenHandle, TOKEN_INFORMATION_CLASS.TokenUser, tokenInfoBuffer, tokenInfoLength,
                        ref tokenInfoLength))
                {
                    throw new WinApiException(
                        Marshal.GetLastWin32Error(), "Не удалось извлечь информацию из маркера доступа.");
                }

                // The structure and the SID it points to are converted before the using block
                // frees the buffer, since the Sid pointer refers into it.
                var tokenUser = (TOKEN_USER)tokenInfoBuffer.MarshalToStructure(typeof (TOKEN_USER));
                string stringSid;
                // Produces the textual S-1-... form of the SID.
                if (!ConvertSidToStringSid(tokenUser.User.Sid, out stringSid))
                {
                    throw new WinApiException(Marshal.GetLastWin32Error(), "Не удалось получить строковое представление SID.");
                }

                return stringSid;
            }
        }
    }
}
