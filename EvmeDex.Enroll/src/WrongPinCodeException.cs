/*
 * Token reader error with a fixed wrong-PIN message, which the Rutoken reader raises for rejected
 * login arguments or a wrong user PIN.
 */
namespace EvmeDex.Enroll
{
	using System;

	public sealed class WrongPinCodeException : TokenReaderException
	{
		private const string message_ = "Введен неверный pin-код для доступа к ключевому носителю.";

		public WrongPinCodeException()
			: base(message_)
		{
			// Do nothing
		}

		public WrongPinCodeException(Exception innerException)
			: base(message_, innerException)
		{
			// Do nothing
		}
	}
}
