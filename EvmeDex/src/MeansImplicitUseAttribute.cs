namespace EvmeDex
{
	using System;

	/// <summary>
	/// When applied to a target attribute, specifies a requirement for any type marked 
	/// with the target attribute to implicitly mark other types as used.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public sealed class MeansImplicitUseAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="MeansImplicitUseAttribute"/>
		/// class.
		/// </summary>
		[UsedImplicitly]
		public MeansImplicitUseAttribute()
			: this(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.Default)
		{
		}

		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="MeansImplicitUseAttribute"/>
		/// class.
		/// </summary>
		/// <param name="useKindFlags">The use kind flags.</param>
		/// <param name="targetFlags">The target flags.</param>
		[UsedImplicitly]
		public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags, ImplicitUseTargetFlags targetFlags)
		{
			// Every other constructor chains here. Flags that are not supplied fall back to
			// Default.
			this.UseKindFlags = useKindFlags;
			this.TargetFlags = targetFlags;
		}

		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="MeansImplicitUseAttribute"/>
		/// class.
		/// </summary>
		/// <param name="useKindFlags">The use kind flags.</param>
		[UsedImplicitly]
		public MeansImplicitUseAttribute(ImplicitUseKindFlags useKindFlags)
			: this(useKindFlags, ImplicitUseTargetFlags.Default)
		{
		}

		/// <summary>
		/// Initializes a new instance
		/// of the
		/// <see cref="MeansImplicitUseAttribute"/>
		/// class.
		/// </summary>
		/// <param name="targetFlags">The target flags.</param>
		[UsedImplicitly]
		public MeansImplicitUseAttribute(ImplicitUseTargetFlags targetFlags)
			: this(ImplicitUseKindFlags.Default, targetFlags)
		{
		}

		/// <summary>
		/// The kind flags.
		/// </summary>
		[UsedImplicitly]
		public ImplicitUseKindFlags UseKindFlags
		{
			// The private setter rules out named-argument syntax, so these flags can only come
			// from the constructors.
			get; private set;
		}

		/// <summary>
		/// The target flags.
		/// </summary>
		[UsedImplicitly]
		public ImplicitUseTargetFlags TargetFlags
		{
			// Set only through the constructors, like UseKindFlags.
			get; private set;
		}
	}
}
