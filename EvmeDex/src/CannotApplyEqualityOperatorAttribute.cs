namespace EvmeDex
{
	using System;

	/// <summary>
	/// When applied to a target attribute, specifies a requirement for any type that is marked with 
	/// the
	/// <see cref="CannotApplyEqualityOperatorAttribute"/>
	/// to trigger a warning if any class is equality compared 
	/// to it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
	public sealed class CannotApplyEqualityOperatorAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="CannotApplyEqualityOperatorAttribute"/>
		/// class.
		/// </summary>
		public CannotApplyEqualityOperatorAttribute()
		{
		}
	}
}
