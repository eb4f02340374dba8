/*
 * Token reader error with a fixed message saying the key medium is blocked. The Rutoken reader
 * raises it, wrapping the cause, when login reports a blocked device.
 */
namespace EvmeDex.Enroll
{
	using System;

	public sealed class TokenIsBlockedException : TokenReaderException
	{
		private const string message_ =
			"Ключевой носитель заблокирован " +
			"(вероятно, было предпринято слишком много неудачных попыток ввода pin-кода).";

		public TokenIsBlockedException()
			: base(message_)
		{
			// Do nothing
		}

		public TokenIsBlockedException(Exception innerException)
			: base(message_, innerException)
		{
			// Do nothing
		}
	}
}
