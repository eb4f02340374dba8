/*
 * Reads the certificate policy OIDs from a certificate or certificate request. Both of those
 * overloads pass their extension collection to the third overload. It returns the policy
 * identifiers of the certificate policies extension, or an empty sequence when the collection is
 * null or lacks that extension.
 */
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Asn1;

namespace EvmeDex.Enroll {
  public static class CertificatePolicyIdentifiersExtractor {
    [NotNull]
    public static IEnumerable<Oid> ExtractCertificatePolicyIdentifiers(
        [NotNull] this Certificate certificate) {
      return certificate.Extensions.ExtractCertificatePolicyIdentifiers();
    }

    [NotNull]
    public static IEnumerable<Oid> ExtractCertificatePolicyIdentifiers(
        [NotNull] this CertificateRequest certificateRequest) {
      return certificateRequest.CertificateExtensions.ExtractCertificatePolicyIdentifiers();
    }

    [NotNull]
    public static IEnumerable<Oid> ExtractCertificatePolicyIdentifiers(
        [CanBeNull] this CertificateExtensions certExts) {
      if (certExts == null)
        return Enumerable.Empty<Oid>();

      var certPolicies = (CertificatePoliciesCE)certExts.Find(CertificatePoliciesCE.OID);
      if (certPolicies == null)
        return Enumerable.Empty<Oid>();

      return certPolicies.PolicyIdentifiers;
    }
  }
}
