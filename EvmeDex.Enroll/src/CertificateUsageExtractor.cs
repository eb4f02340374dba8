/*
 * Maps the extended key usage OIDs of a certificate, a certificate request or raw request data to
 * a CertificateUsage. The three typed overloads pass their extensions to the extensions overload,
 * which finds the ExtendedKeyUsageCE extension and hands its OIDs to Extract. Missing extensions
 * or a missing EKU extension give CertificateUsage.Empty. Extract tries three steps in order: an
 * exact match against Config.PredefinedCertUsages, then a predefined usage that differs only by
 * OIDs listed in OidRepository.Instance.FakeEkus, then a usage named after the OIDs themselves.
 */
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    public static class CertificateUsageExtractor
    {
        [NotNull]
        public static CertificateUsage ExtractCertificateUsage([NotNull] this Certificate certificate)
        {
            return ExtractCertificateUsage(certificate.Extensions);
        }

        [NotNull]
        public static CertificateUsage ExtractCertificateUsage([NotNull] this CertificateRequest certificateRequest)
        {
            return ExtractCertificateUsage(certificateRequest.CertificateExtensions);
        }

        [NotNull]
        public static CertificateUsage ExtractCertificateUsage([NotNull] this RawCertificateRequestData certificateRequestData)
        {
            return ExtractCertificateUsage(certificateRequestData.CertificateExtensions);
        }

        [NotNull]
        public static CertificateUsage ExtractCertificateUsage([CanBeNull] this CertificateExtensions certExts)
        {
            if (certExts == null) return CertificateUsage.Empty;
            var ekuCertExt = (ExtendedKeyUsageCE)certExts.Find(ExtendedKeyUsageCE.OID);
            if (ekuCertExt == null)
                return CertificateUsage.Empty;
            return Extract(ekuCertExt.Usages);
        }

        [NotNull]
        public static CertificateUsage Extract([CanBeNull] IEnumerable<Oid> ekus)
        {
            if (ekus == null) return CertificateUsage.Empty;
            // The first predefined entry whose EKUs AreEkusEqual decides wins, and its shared
            // instance is returned as is. A null Value means no entry matched, so control moves to
            // the fake-EKU step.
            var certUsage = Config.PredefinedCertUsages.FirstOrDefault(cu => CertificateUsage.AreEkusEqual(ekus.ToList(), cu.Value.Ekus)).Value;
            if (certUsage != null) return certUsage;

            // An entry qualifies when every OID in the symmetric difference is a fake EKU.
            // Example: with input {A, F}, where F is fake, and a predefined usage {A}, the
            // difference is {F}. That usage is chosen, and its Id and Name are kept with the
            // caller's OIDs.
            var certUsageWithFakeEkus = Config.PredefinedCertUsages.FirstOrDefault(
                    cu => !SymmetricDiff(ekus, cu.Value.Ekus).Any(IsNotFakeEku)).Value;
            if (certUsageWithFakeEkus != null) return new CertificateUsage(certUsageWithFakeEkus.Id, certUsageWithFakeEkus.Name, ekus);

            // For the last fallback, both Id and Name are the OID values joined by commas, e.g.
            // "1.2.3,1.2.4" for two OIDs.
            var id = string.Join(",", ekus.Select(oid => oid.Value).ToArray());
            return new CertificateUsage(id, id, ekus);
        }

        /// <summary>
        /// Симметрическая разность коллекций без учета дубликатов
        /// или объединение исключений этих коллекций.
        /// </summary>
        private static IEnumerable<Oid> SymmetricDiff(IEnumerable<Oid> lhs, IEnumerable<Oid> rhs)
        {
            // Except yields distinct elements, so {A, A, B} against {B} gives {A}, and the second
            // half adds nothing.
            return lhs.Except(rhs).Concat(rhs.Except(lhs));
        }

        // используется в качестве предиката при определении назначения сертификата
        private static bool IsNotFakeEku(Oid eku)
        {
            return !OidRepository.Instance.FakeEkus.Contains(eku);
        }
    }
}
