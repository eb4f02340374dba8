/*
 * Carries a non-zero return code from the native token API; deriving from WinApiException lets
 * handlers of that type catch these too.
 */
using System;

namespace EvmeDex.PInvoke.RutokenApi
{
    public class RutokenApiException : WinApiException
    {
        public RutokenApiException(int errorCode, string message) :
            base(errorCode, message)
        {
        }

        public RutokenApiException(int errorCode, string message, Exception innerException) :
            base(errorCode, message, innerException)
        {
        }
    }
}
