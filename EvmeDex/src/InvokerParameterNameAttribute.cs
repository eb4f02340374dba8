namespace EvmeDex
{
	using System;

	/// <summary>
	/// Indicates that the function is a dynamic method invoker.
	/// </summary>
	/// <remarks>
	/// <para>Parameter, which contains the name of a method, must be provided.</para>
	/// <para>Methods decorated with this attribute can invoke other methods
	/// with the corresponding parameter set to a <see langword="string"/> literal of a particular method name.
	/// If the method cannot be found or is ambiguous,
	/// then the compiler should mark the <see langword="string"/> literal with
	/// the "value cannot be evaluated" state.</para>
	/// </remarks>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	public sealed class InvokerParameterNameAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="InvokerParameterNameAttribute"/>
		/// class.
		/// </summary>
		public InvokerParameterNameAttribute()
		{
		}
	}
}
