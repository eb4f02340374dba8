/*
 * Reports that the native token API library is not available. The one-argument constructor
 * supplies a default message naming the missing library and suggesting missing drivers, and keeps
 * the original exception as inner.
 */
using System;

namespace EvmeDex.PInvoke.RutokenApi
{
    public class RutokeApiIsNotAccessibleException : Exception
    {
        private const string defaultMessage_ =
            "Библиотека rtAPIlt.dll, предоставляющая API для работы с руТокенами, в системе не обнаружена. " +
            "Вероятно, не установлены драйверы Rutoken.";

        public RutokeApiIsNotAccessibleException(Exception innerException) :
            this(defaultMessage_, innerException)
        {
        }

        public RutokeApiIsNotAccessibleException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
