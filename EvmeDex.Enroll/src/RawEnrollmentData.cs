/*
 * Holds the data needed to enroll for a certificate: subject name, alternative names, usage and
 * certificate policy OIDs. The shorter constructors supply empty alternative names and an empty
 * policy list, then delegate to the full constructor. The full constructor rejects every null
 * argument, and the private setters keep the object fixed after construction.
 */
namespace EvmeDex.Enroll
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using EvmeDex.Asn1;

	public class RawEnrollmentData
	{
		private readonly List<Oid> certificatePolicies_;

		public RawEnrollmentData([NotNull] CertificateUsage certUsage, [NotNull] DistinguishedName dn)
			: this(certUsage, dn, AlternativeNames.Empty)
		{
		}

		public RawEnrollmentData([NotNull] CertificateUsage certUsage, [NotNull] DistinguishedName dn, [NotNull] AlternativeNames altNames)
			: this(certUsage, dn, altNames, Enumerable.Empty<Oid>())
		{
		}

		public RawEnrollmentData([NotNull] CertificateUsage certUsage, [NotNull] DistinguishedName dn, [NotNull] AlternativeNames altNames, [NotNull] IEnumerable<Oid> certPolicies)
		{
			if (dn == null)
			{
				throw new ArgumentNullException("dn");
			}
			if (altNames == null)
			{
				throw new ArgumentNullException("altNames");
			}
			if (certUsage == null)
			{
				throw new ArgumentNullException("certUsage");
			}
			if (certPolicies == null)
			{
				throw new ArgumentNullException("certPolicies");
			}

			Dn = dn;
			AlternativeNames = altNames;
			CertificateUsage = certUsage;
			// Copying into a private list means later changes to the caller's sequence do not
			// reach this object.
			certificatePolicies_ = new List<Oid>(certPolicies);
		}

		[NotNull]
		public DistinguishedName Dn { get; private set; }

		[NotNull]
		public AlternativeNames AlternativeNames { get; private set; }

		[NotNull]
		public CertificateUsage CertificateUsage { get; private set; }

		[NotNull]
		public IEnumerable<Oid> CertificatePolicies
		{
			// The read-only wrapper stops callers from casting the result back to List and
			// changing it.
			get { return certificatePolicies_.AsReadOnly(); }
		}
	}
}
