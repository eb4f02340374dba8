/*
 * Derives subject traits from a certificate, a certificate request or raw request data. Each path
 * goes down to the certificate extensions and takes the extended key usage OIDs from them. Extract
 * then matches each OID against three lookup tables. Subject type and competitor type take the
 * value of the last matching OID, while the permissions of every matching OID are combined with
 * bitwise OR.
 */
using System.Collections.Generic;

using EvmeDex.Asn1;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.Extensions;

namespace EvmeDex.Enroll
{
    public static class EtpSubjectTraitsExtractor
    {
        public static EtpSubjectTraits ExtractEtpSubjectTraits([NotNull] this Certificate certificate)
        {
            return certificate.Extensions.ExtractEtpSubjectTraits();
        }

        public static EtpSubjectTraits ExtractEtpSubjectTraits([NotNull] this CertificateRequest certificateRequest)
        {
            return certificateRequest.CertificateExtensions.ExtractEtpSubjectTraits();
        }

        public static EtpSubjectTraits ExtractEtpSubjectTraits([NotNull] this RawCertificateRequestData certificateRequestData)
        {
            return certificateRequestData.CertificateExtensions.ExtractEtpSubjectTraits();
        }

        /// <summary>
        /// Null extensions are accepted and passed to the usage extractor, whose Ekus list is then
        /// read here.
        /// </summary>
        public static EtpSubjectTraits ExtractEtpSubjectTraits([CanBeNull] this CertificateExtensions certExts)
        {
            return Extract(CertificateUsageExtractor.ExtractCertificateUsage(certExts).Ekus);
        }

        /// <summary>
        /// With no matching OIDs, both types are NotSpecified and permissions are None. Example:
        /// OIDs that map to subject types A and then B give B, and two OIDs each granting one
        /// permission flag give both flags set.
        /// </summary>
        public static EtpSubjectTraits Extract([NotNull] IEnumerable<Oid> ekus)
        {
            var subjectType = EtpSubjectType.NotSpecified;
            var competitorType = EtpCompetitorType.NotSpecified;
            var permissions = EtpPermissions.None;
            
            foreach (var eku in ekus)
            {
                EtpSubjectType tmpSubjectType;
                if (EtpSubjectTraitsTranscripter.SubjectTypes.TryGetValue(eku, out tmpSubjectType))
                {
                    // Последние по списку имеют приоритет.
                    subjectType = tmpSubjectType;
                }

                EtpCompetitorType tmpCompetitorType;
                if (EtpSubjectTraitsTranscripter.CompetitorTypes.TryGetValue(eku, out tmpCompetitorType))
                {
                    // Последние по списку имеют приоритет.
                    competitorType = tmpCompetitorType;
                }

                EtpPermissions tmpPermissions;
                if (EtpSubjectTraitsTranscripter.AtomicPermissions.TryGetValue(eku, out tmpPermissions))
                {
                    // Накладываются везде и всегда.
                    permissions |= tmpPermissions;
                }
            }

            return new EtpSubjectTraits(subjectType, competitorType, permissions);
        }
    }
}
