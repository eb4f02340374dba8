namespace EvmeDex
{
	using System;

	/// <summary>
	/// Indicates that the value of the marked type (or its derivatives)
	/// cannot be <c>null</c>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
		AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
	public sealed class NotNullAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="NotNullAttribute"/>
		/// class.
		/// </summary>
		public NotNullAttribute()
		{
		}
	}
}
