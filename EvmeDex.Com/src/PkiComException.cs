/*
 * Wraps any exception raised inside a COM method so that the message lists the whole inner chain
 * and the HResult reflects a Win32 error code when one exists.
 */
using System;
using System.Text;
using EvmeDex.PInvoke;
using JetBrains.Annotations;

namespace EvmeDex.Com
{
    /// <summary>
    /// Исключение, которое может быть создано EvmeDex.Com-типами.
    /// </summary>
    [PublicAPI]
    public class PkiComException : Exception
    {
        private static string GetFullExceptionDescription(Exception e)
        {
            var description = new StringBuilder();
            // Each message in the InnerException chain goes on its own line: an outer "A" wrapping
            // an inner "B" gives "A", newline, "B", newline.
            for(; e != null; e = e.InnerException)
            {
                description.AppendLine(e.Message);
            }
            return description.ToString();
        }
        public PkiComException(Exception innerException)
            : base(GetFullExceptionDescription(innerException), innerException)
        {
            var winApiException = innerException as WinApiException;
            if(winApiException != null)
            {
                // COM callers receive this HResult as the failure code.
                HResult = winApiException.ErrorCode;
            }
        }
    }
}
