/*
 * Defines the certificate lifecycle around key containers and certificate stores. It builds a
 * certificate request from either raw enrollment data or raw request data together with a key
 * container, and wraps a request in a CMS message signed with an existing certificate. It installs
 * issued and CA certificates, and lists, matches or deletes containers and personal certificates.
 * Several members take useLocalMachineStore to pick the store location they work on.
 */
namespace EvmeDex.Enroll
{
	using System.Collections.Generic;
	using JetBrains.Annotations;
	using PInvoke.CryptoApi;
	using Asn1;

	public interface ICertificateEnrollment
	{
		[NotNull]
		CertificateRequest GenerateRequest([NotNull] RawEnrollmentData enrollmentData, [NotNull] KeyContainerDescriptor keyContainer);

		[NotNull]
		CertificateRequest GenerateRequest([NotNull] RawCertificateRequestData rawCertificateRequestData, [NotNull] KeyContainerDescriptor keyContainer);

		[NotNull]
		CmsMessage SignRequest([NotNull] CertificateRequest pkcs10Request, [NotNull] Certificate signerCertificate, bool useLocalMachineStore);

		void InstallCertificate([NotNull] Certificate certificate, bool useLocalMachineStore);

		void InstallCertificate(Certificate certificate, KeyContainerDescriptor keyContainer);

		void InstallCaCertificates([NotNull] Certificate rootCaCertificate, [NotNull] IEnumerable<Certificate> intermediateCaCertificates, bool useLocalMachineStore);

		[NotNull]
		IEnumerable<KeyContainerDescriptor> GetKeyContainersList([NotNull] Csp csp, bool useLocalMachineStore);

		void DeleteKeyContainer([NotNull] KeyContainerDescriptor keyContainer);

		[CanBeNull]
		Certificate ExtractCertificate([NotNull] KeyContainerDescriptor keyContainer);

		/// <summary>
		/// May return null, per its CanBeNull mark, so callers must check the result.
		/// </summary>
		[CanBeNull]
		Certificate FindCertificateMatchingKeyContainer([NotNull] KeyContainerDescriptor keyContainer, [NotNull] IEnumerable<Certificate> certificates);

		[NotNull]
		IEnumerable<Certificate> GetPersonalCertificatesList(bool useLocalMachineStore);
	}
}
