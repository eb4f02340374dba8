/*
 * Decides whether a certificate may be renewed. It must expire soon but not yet, be valid as the
 * end entity of its chain, have a root from a trusted CA and carry a known usage template. The
 * chain is built at most once per instance and shared by all the chain-based properties. The
 * static IsValid combines the checks in that order and short-circuits, so chain building is
 * skipped when the date test fails.
 */
namespace EvmeDex.Enroll
{
	using System;
	using System.Linq;
	using System.Security.Cryptography.X509Certificates;

	using EvmeDex.Asn1;

	public class ReneweeCertificateValidator
	{
		private readonly Certificate cert_;
		private readonly bool disableCrlCheck_;

		/// <summary>
		/// Stays null until a chain-based property is first read, then is reused.
		/// </summary>
		private CertificateChain chain_;

		public ReneweeCertificateValidator(Certificate certificateToRenew, bool disableCrlCheck)
		{
			if (certificateToRenew == null)
			{
				throw new ArgumentNullException("certificateToRenew");
			}

			cert_ = certificateToRenew;
			disableCrlCheck_ = disableCrlCheck;
		}

		public string CertificateChainStatus
		{
			get
			{
				BuildChain();
				return chain_.ChainStatus;
			}
		}

		public bool IsCertificateValid
		{
			get
			{
				BuildChain();
				return chain_.IsEndEntityCertificateValid;
			}
		}

		public bool IsExpirationDateValid
		{
			get
			{
				// Both bounds are strict. Example with a 30-day window: a certificate expiring in
				// 10 days passes, one expiring in 60 days fails, and one already expired fails.
				return cert_.NotAfter > DateTime.UtcNow && cert_.NotAfter < DateTime.UtcNow.Add(Config.ProlongationTimeFrame);
			}
		}

		public bool IsCertificateIssuedByTrustedCa
		{
			get
			{
				BuildChain();

				// Достаточно сравнения идентификаторов из расширения SubjectKeyIdentifier - SKI - доверенных корневых УЦ
				// с корневым сертификатом построенной цепочки.

				var trustedSkis = TrustedCaCertificates.Root
					.Select(c => SubjectKeyIdExtractor.ExtractSubjectKeyId(c).ToUpper());

				// Only the root of the built chain is compared, by subject key identifier;
				// upper-casing both sides makes the comparison ignore case.
				return trustedSkis.Contains(SubjectKeyIdExtractor.ExtractSubjectKeyId(chain_.RootCaCertificate).ToUpper());
			}
		}

		public bool IsCertificateUsageTemplateKnown
		{
			get { return Config.PredefinedCertUsages.ContainsKey(CertificateUsageExtractor.ExtractCertificateUsage(cert_).Id); }
		}

		public static bool IsValid(X509Certificate2 certificateToRenew, bool disableCrlCheck)
		{
			// Converts the platform certificate through its raw bytes and applies the same checks.
			return IsValid(PkiFactory.CreateCertificate(certificateToRenew.RawData), disableCrlCheck);
		}

		public static bool IsValid(Certificate certificateToRenew, bool disableCrlCheck)
		{
			var validator = new ReneweeCertificateValidator(certificateToRenew, disableCrlCheck);
			return validator.IsExpirationDateValid
					&& validator.IsCertificateValid
					&& validator.IsCertificateIssuedByTrustedCa
					&& validator.IsCertificateUsageTemplateKnown;
		}

		private void BuildChain()
		{
			if (chain_ == null)
			{
				chain_ = CertificateChain.Build(cert_, disableCrlCheck_);
			}
		}
	}
}
