/*
 * Builds the two kinds of CA answer for a request form. A rejection carries only the reason. An
 * issuance carries the DER-encoded certificate and the DER-encoded CA certificates of its chain,
 * with an empty rejection reason; that chain is built with CRL checking turned off.
 */
namespace EvmeDex.Enroll.Server
{
	using System;
	using System.Linq;

	using EvmeDex.Asn1;
	using EvmeDex.Enroll.Interfaces;

	public static class CaResponseBuilder
	{
		public static CaResponse Build(Guid requestFormId, string rejectionReason)
		{
			return new CaResponse
				{
					Certificate = null,
					FormId = requestFormId,
					RejectionReason = rejectionReason,
					TrustChain = null
				};
		}

		public static CaResponse Build(Guid requestFormId, [NotNull] Certificate certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			return new CaResponse
				{
					Certificate = certificate.DerEncoding,
					FormId = requestFormId,
					RejectionReason = string.Empty,
					TrustChain = CertificateChain.Build(certificate, true).CaCertificates
						.Select(c => c.DerEncoding)
						.ToArray()
				};
		}
	}
}
