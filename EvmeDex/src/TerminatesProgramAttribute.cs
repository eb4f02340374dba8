namespace EvmeDex
{
	using System;

	/// <summary>
	/// Indicates that the marked method unconditionally terminates control flow execution.
	/// 
	/// E.g. it can unconditionally throw exception.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class TerminatesProgramAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="TerminatesProgramAttribute"/>
		/// class.
		/// </summary>
		public TerminatesProgramAttribute()
		{
		}
	}
}
