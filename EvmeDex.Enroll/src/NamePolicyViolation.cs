/*
 * Holds one name policy violation as a plain mutable struct: the policy, the requirement
 * concerned, the OID identifying the data field, and that field's value.
 */
namespace EvmeDex.Enroll
{
	using System.Diagnostics.CodeAnalysis;

	internal struct NamePolicyViolation
	{
		/// <summary>
		/// Each public field repeats this SuppressMessage pair, which silences code analysis rule
		/// CA1051 on visible instance fields under two categories.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields"), SuppressMessage("Microsoft.Performance", "CA1051:DoNotDeclareVisibleInstanceFields")]
		public NamePolicy Policy;

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields"), SuppressMessage("Microsoft.Performance", "CA1051:DoNotDeclareVisibleInstanceFields")]
		public NamePolicyRequirement PolicyRequirement;

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields"), SuppressMessage("Microsoft.Performance", "CA1051:DoNotDeclareVisibleInstanceFields")]
		public Oid DataFieldId;

		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields"), SuppressMessage("Microsoft.Performance", "CA1051:DoNotDeclareVisibleInstanceFields")]
		public string DataFieldValue;
	}
}
