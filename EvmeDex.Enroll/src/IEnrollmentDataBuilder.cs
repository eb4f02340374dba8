/*
 * Collects a subject name, several external identifiers, a signature qualification, optional ETP
 * traits, a template id and a validity duration through settable properties. It then builds raw
 * request bytes, request data or raw enrollment data. UsedImplicitly with members marks every
 * member as used.
 */
namespace EvmeDex.Enroll
{
	using JetBrains.Annotations;
	using EvmeDex.Enroll.Interfaces;

	[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
	public interface IEnrollmentDataBuilder
	{
		SubjectName SubjectName { get; set; }

		string TrustPortalUserId { get; set; }

		string KonturExternClientId { get; set; }

		string KonturExternIfnsId { get; set; }

		string KonturExternOpfrId { get; set; }

		string KonturExternStatId { get; set; }

		string KonturExternRtnId { get; set; }

		string EtpClientId { get; set; }

		SubjectSignatureQualification SubjectSignatureQualification { get; set; }

		/// <summary>
		/// Nullable, so a builder may leave ETP traits unset.
		/// </summary>
		EtpSubjectTraits? EtpSubjectTraits { get; set; }

		string CertificateUsageTemplateId { get; set; }

		int CertificateValidityDuration { get; set; }

		byte[] BuildRawCertificateRequestData();

		CertificateRequestData BuildCertificateRequestData();

		RawEnrollmentData BuildRawEnrollmentData();
	}
}
