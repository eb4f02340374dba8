namespace EvmeDex
{
	using System;

	/// <summary>
	/// Indicates the condition parameter of the assertion method.
	/// 
	/// The method itself should be marked by
	/// <see cref="AssertionMethodAttribute"/>
	/// attribute. The mandatory argument of the attribute
	/// is the assertion type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	public sealed class AssertionConditionAttribute : Attribute
	{
		/// <summary>
		/// Set once in the constructor and exposed read-only afterwards.
		/// </summary>
		readonly AssertionConditionType myConditionType;

		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="AssertionConditionAttribute"/>
		/// class.
		/// </summary>
		/// <param name="conditionType">
		/// Specifies the assertion type.
		/// If the assertion method argument satisfies the condition, then the execution continues. Otherwise,
		/// execution is assumed to be halted.
		/// </param>
		public AssertionConditionAttribute(AssertionConditionType conditionType)
		{
			// Stored as given. No check is made that the value is a defined member.
			myConditionType = conditionType;
		}

		/// <summary>
		/// A condition parameter of the assertion method.
		/// </summary>
		public AssertionConditionType ConditionType
		{
			get
			{
				return myConditionType;
			}
		}
	}
}
