namespace EvmeDex
{
	using System;

	/// <summary>
	/// Indicates that the value of the marked element could be <c>null</c> sometimes,
	/// so checking for <c>null</c> is required before its usage.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
		AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
	public sealed class CanBeNullAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="CanBeNullAttribute"/>
		/// class.
		/// </summary>
		public CanBeNullAttribute()
		{
		}
	}
}
