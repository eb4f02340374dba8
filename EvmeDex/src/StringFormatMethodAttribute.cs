namespace EvmeDex
{
	using System;

	/// <summary>
	/// Indicates that the marked method builds string by format pattern and (optional) arguments.
	/// Parameter, which contains format string, should be given in constructor.
	/// </summary>
	/// <remarks>
	/// The format string should be in <see cref="System.String.Format(IFormatProvider,string,object[])"/>-like form.
	/// </remarks>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class StringFormatMethodAttribute : Attribute
	{
		/// <summary>
		/// Refers to the format parameter by name. Renaming that parameter on an annotated method
		/// requires updating the string.
		/// </summary>
		readonly string myFormatParameterName;

		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="StringFormatMethodAttribute"/>
		/// class.
		/// </summary>
		/// <param name="formatParameterName">
		/// Specifies which parameter of an annotated method should be treated as format-string.
		/// </param>
		public StringFormatMethodAttribute(string formatParameterName)
		{
			// Stored without validation. Null or a name that matches no parameter is accepted.
			myFormatParameterName = formatParameterName;
		}

		/// <summary>
		/// Defines which parameter of an annotated method should be treated as the format-string.
		/// </summary>
		public string FormatParameterName
		{
			get
			{
				return myFormatParameterName;
			}
		}
	}
}
