namespace EvmeDex
{
	using System;

	/// <summary>
	/// Indicates that the marked symbol is used implicitly
	/// e.g. via reflection, in external library.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class UsedImplicitlyAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="UsedImplicitlyAttribute"/>
		/// class.
		/// </summary>
		[UsedImplicitly]
		public UsedImplicitlyAttribute()
			: this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
		{
		}

		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="UsedImplicitlyAttribute"/>
		/// class.
		/// </summary>
		/// <param name="useKindFlags">The use kind flags.</param>
		/// <param name="targetFlags">The target flags.</param>
		[UsedImplicitly]
		public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
		{
			// All other constructors chain here, so this is the only place the flags are assigned.
			// Omitted flags default to Default.
			this.UseKindFlags = useKindFlags;
			this.TargetFlags = targetFlags;
		}

		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="UsedImplicitlyAttribute"/>
		/// class.
		/// </summary>
		/// <param name="useKindFlags">The use kind flags.</param>
		[UsedImplicitly]
		public UsedImplicitlyAttribute(ImplicitUseKindFlags useKindFlags)
			: this(useKindFlags, ImplicitUseTargetFlags.Default)
		{
		}

		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="UsedImplicitlyAttribute"/>
		/// class.
		/// </summary>
		/// <param name="targetFlags">The target flags.</param>
		[UsedImplicitly]
		public UsedImplicitlyAttribute(ImplicitUseTargetFlags targetFlags)
			: this(ImplicitUseKindFlags.Default, targetFlags)
		{
		}

		/// <summary>
		/// The use kind flags.
		/// </summary>
		[UsedImplicitly]
		public ImplicitUseKindFlags UseKindFlags
		{
			// The private setter means the flags cannot be given as named arguments in attribute
			// syntax. Only the constructors set them.
			get; private set;
		}

		/// <summary>
		/// The target flags.
		/// </summary>
		[UsedImplicitly]
		public ImplicitUseTargetFlags TargetFlags
		{
			// Fixed after construction, for the same reason as UseKindFlags.
			get; private set;
		}
	}
}
