/*
 * Reports unexpected errors by logging them as fatal through log4net, then showing them on the
 * console or in an error window depending on consoleOutput. OnAppDomainException matches the
 * AppDomain.UnhandledException handler shape and forwards real exceptions to
 * LogAndShowExceptionDetails. Thrown objects that are not exceptions are described by their type
 * and text instead.
 */
using System;
using System.Windows.Forms;
using log4net;

namespace EvmeDex.Ui
{
	public class UnhandledExceptionHandler
	{
		private readonly ILog log_;
		private readonly bool consoleOutput_;
		/// <summary>
		/// Optional; the two-argument constructor leaves it null, and it is passed on to
		/// ErrorInfoForm.
		/// </summary>
		private readonly HelpProvider helpProvider_;

		public UnhandledExceptionHandler(ILog log, bool consoleOutput) :
			this(log, consoleOutput, null)
		{}

		public UnhandledExceptionHandler(ILog log, bool consoleOutput, HelpProvider helpProvider)
		{
			log_ = log;
			consoleOutput_ = consoleOutput;
			helpProvider_ = helpProvider;
		}

		public void LogAndShowExceptionDetails(Exception e)
		{
			// Logging comes before display, so the record exists even if showing the error fails
			// or blocks.
			log_.Fatal("Произошла непредвиденная ошибка:", e);

			if (consoleOutput_)
				Console.WriteLine("{0}\r\n{1}.", "Произошла непредвиденная ошибка:", e);
			else
				ErrorInfoForm.ShowException("Произошла непредвиденная ошибка:", e, null, helpProvider_);
		}

		public void OnAppDomainException(object sender, UnhandledExceptionEventArgs eventArgs)
		{
			// ExceptionObject is typed as object and may not derive from Exception when
			// non-CLS-compliant code throws it; such values take the else branch.
			var exception = eventArgs.ExceptionObject as Exception;
			if (exception != null)
				LogAndShowExceptionDetails(exception);
			else
			{
				var eMessage = String.Format(
					"Необработанное исключение, не совместимое с CLS, типа {0} с сообщением '{1}'.",
					eventArgs.ExceptionObject.GetType(), eventArgs.ExceptionObject);
				log_.Fatal(eMessage);
				if (consoleOutput_)
					Console.WriteLine(eMessage);
				else
					MessageBox.Show(eMessage);
			}
		}
	}
}
