namespace EvmeDex
{
	using System;

	/// <summary>
	/// Indicates that the marked method is an assertion method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class AssertionMethodAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="AssertionMethodAttribute"/>
		/// class.
		/// </summary>
		public AssertionMethodAttribute()
		{
		}
	}
}
