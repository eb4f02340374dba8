namespace EvmeDex
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// When applied to a target attribute, specifies a requirement for any type marked with the
	/// target attribute to implement or inherit specific type or types.
	/// </summary>
	[BaseTypeRequired(typeof(Attribute))]
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class BaseTypeRequiredAttribute : Attribute
	{
		/// <summary>
		/// Kept by reference. An attribute with no arguments gets an empty array, while an explicit
		/// null argument leaves it null.
		/// </summary>
		private readonly Type[] myBaseTypes;

		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="BaseTypeRequiredAttribute"/>
		/// class.
		/// </summary>
		/// <param name="baseTypes">The base types to consider.</param>
		public BaseTypeRequiredAttribute(params Type[] baseTypes)
		{
			myBaseTypes = baseTypes;
		}

		/// <summary>
		/// The base types to consider.
		/// </summary>
		public IEnumerable<Type> BaseTypes
		{
			get
			{
				return myBaseTypes;
			}
		}
	}
}
