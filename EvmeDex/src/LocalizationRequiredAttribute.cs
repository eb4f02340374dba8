namespace EvmeDex
{
	using System;

	/// <summary>
	/// Indicates whether a particular setting value has to be localized or not.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class LocalizationRequiredAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="LocalizationRequiredAttribute"/>
		/// class.
		/// </summary>
		/// <param name="required">Indicates whether a value has to be localized or not.</param>
		public LocalizationRequiredAttribute(bool required)
		{
			this.Required = required;
		}

		/// <summary>
		/// Indicates whether a value has to be localized or not.
		/// </summary>
		public bool Required { get; set; }

		/// <summary>
		/// Compares this object to another and returns a value indicating whether they are equal or not.
		/// </summary>
		/// <param name="obj">An object to compare to this one.</param>
		/// <returns>
		/// <c>true</c>, if both objects are equal, <c>false</c> otherwise.
		/// </returns>
		public override bool Equals(object obj)
		{
			var attribute = obj as LocalizationRequiredAttribute;
			// Equality considers only Required. Any object that is not a
			// LocalizationRequiredAttribute is unequal.
			return (attribute != null && attribute.Required == this.Required);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>A hash code for this instance.</returns>
		public override int GetHashCode()
		{
			// System.Attribute hashes instance field values. Here that is only the Required
			// backing field, so the hash agrees with Equals.
			return base.GetHashCode();
		}
	}
}
