/*
 * Token reader error with a fixed message that the key medium is not initialized, optionally
 * wrapping an inner exception.
 */
namespace EvmeDex.Enroll
{
	using System;

	public sealed class TokenIsNotInitializedException : TokenReaderException
	{
		private const string message_ = "Ключевой носитель не инициализирован.";

		public TokenIsNotInitializedException()
			: base(message_)
		{
			// Do nothing
		}

		public TokenIsNotInitializedException(Exception innerException)
			: base(message_, innerException)
		{
			// Do nothing
		}
	}
}
