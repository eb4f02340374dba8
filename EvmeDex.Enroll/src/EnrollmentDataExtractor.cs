/*
 * Builds RawEnrollmentData directly from what a certificate, a certificate request or raw request
 * data already holds: usage template, subject DN, alternative names and certificate policy OIDs.
 * Unlike EnrollmentDataConversions, this code applies no template rules and fills in or recomputes
 * nothing; each overload passes the values as read.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll {
  public static class EnrollmentDataExtractor {
    [NotNull]
    public static RawEnrollmentData ExtractEnrollmentData(
        [NotNull] this Certificate certificate) {
      var certificateUsage = certificate.ExtractCertificateUsage();
      var alternativeNames = certificate.ExtractAlternativeNames();
      var certificatePolicies = certificate.ExtractCertificatePolicyIdentifiers();

      return new RawEnrollmentData(certificateUsage, certificate.Subject.Dn, alternativeNames, certificatePolicies);
    }

    [NotNull]
    public static RawEnrollmentData ExtractEnrollmentData(
        [NotNull] this CertificateRequest certificateRequest) {
      var certificateUsage = certificateRequest.ExtractCertificateUsage();
      var alternativeNames = certificateRequest.ExtractAlternativeNames();
      var certificatePolicies = certificateRequest.ExtractCertificatePolicyIdentifiers();

      return new RawEnrollmentData(certificateUsage, certificateRequest.Subject.Dn, alternativeNames, certificatePolicies);
    }

    /// <summary>
    /// The raw request data overload reads all three values from its CertificateExtensions and
    /// takes its subject name as given.
    /// </summary>
    [NotNull]
    public static RawEnrollmentData ExtractEnrollmentData(
        [NotNull] this RawCertificateRequestData certificateRequestData) {
      var certificateUsage = certificateRequestData.CertificateExtensions.ExtractCertificateUsage();
      var alternativeNames = certificateRequestData.CertificateExtensions.ExtractAlternativeNames();
      var certificatePolicies = certificateRequestData.CertificateExtensions.ExtractCertificatePolicyIdentifiers();

      return new RawEnrollmentData(certificateUsage, certificateRequestData.SubjectName, alternativeNames, certificatePolicies);
    }
  }
}
