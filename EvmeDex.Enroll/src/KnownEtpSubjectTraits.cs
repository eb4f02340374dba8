/*
 * Declares seven fixed OIDs as shared read-only fields, so that code can test a set of extended
 * key usages against them, for instance with ContainAnyOf.
 */
namespace EvmeDex.Enroll
{
	/// <summary>
	/// EKU OIDs, задающие признаки субъекта ЭТП.
	/// </summary>
	public static class KnownEtpSubjectTraits
	{
		/// <summary>
		/// The first three values share the arc 1.2.643.6.3.1.2 and differ only in their last
		/// number.
		/// </summary>
		public static readonly Oid JuridicalPerson = new Oid("1.2.643.6.3.1.2.1");
		public static readonly Oid NaturalPerson = new Oid("1.2.643.6.3.1.2.2");
		public static readonly Oid SoleProprietor = new Oid("1.2.643.6.3.1.2.3");
		public static readonly Oid Competitor = new Oid("1.2.643.6.3.1.3.1");
		public static readonly Oid Administrator = new Oid("1.2.643.6.3.1.4.1");
		public static readonly Oid AuthorizedOfficer = new Oid("1.2.643.6.3.1.4.2");
		public static readonly Oid CertifyingOfficer = new Oid("1.2.643.6.3.1.4.3");
	}
}
