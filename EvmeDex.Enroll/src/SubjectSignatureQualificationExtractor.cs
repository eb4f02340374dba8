/*
 * Derives the certificate owner's signature qualification flags from certificate policy OIDs. The
 * overloads for a certificate, a request and raw request data pass their extensions to the
 * extensions overload. That overload gets the policy identifiers from
 * CertificatePolicyIdentifiersExtractor and hands them to Extract. Extract ORs in one flag for
 * each matching OID, so several policies combine into one value.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using EvmeDex.Asn1;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll
{
    public static class SubjectSignatureQualificationExtractor
    {
        public static SubjectSignatureQualification ExtractSubjectSignatureQualification([NotNull] this Certificate certificate)
        {
            return ExtractSubjectSignatureQualification(certificate.Extensions);
        }

        public static SubjectSignatureQualification ExtractSubjectSignatureQualification([NotNull] this CertificateRequest certificateRequest)
        {
            return ExtractSubjectSignatureQualification(certificateRequest.CertificateExtensions);
        }

        public static SubjectSignatureQualification ExtractSubjectSignatureQualification([NotNull] this RawCertificateRequestData certificateRequestData)
        {
            return ExtractSubjectSignatureQualification(certificateRequestData.CertificateExtensions);
        }

        public static SubjectSignatureQualification ExtractSubjectSignatureQualification([CanBeNull] this CertificateExtensions certExts)
        {
            return Extract(CertificatePolicyIdentifiersExtractor.ExtractCertificatePolicyIdentifiers(certExts));
        }

        /// <summary>
        /// Метод, извлекающий данные о статусе владельца подписи из идентификаторов политик, содержащихся в сертификате.
        /// </summary>
        public static SubjectSignatureQualification Extract([NotNull] IEnumerable<Oid> certPolicyIdentifiers)
        {
            // The result starts from None, so an empty list, or one with no matching OID, yields
            // None.
            var result = SubjectSignatureQualification.None;
            foreach (var policyOid in certPolicyIdentifiers)
            {
                // The captured number picks the flag. Example: "1.2.643.3.131.5.0.3.4.1" captures
                // "4" and adds AuthorizedRepresentative.
                var match = Regex.Match(policyOid.Value, @"^1\.2\.643\.3\.131\.\d+\.0\.3.(?<SignatureQualificationDigit>\d+).\d+$");
                if (!match.Success)
                    continue;

                var signatureQualificationDigit = match.Groups["SignatureQualificationDigit"].Value;
                // Digits 1 to 6 map to one flag each. Any other number, or "01" under this exact
                // string compare, matches the pattern but adds nothing.
                if (signatureQualificationDigit.Equals("1"))
                    result |= SubjectSignatureQualification.Executive;
                if (signatureQualificationDigit.Equals("2"))
                    result |= SubjectSignatureQualification.ChiefAccountant;
                if (signatureQualificationDigit.Equals("3"))
                    result |= SubjectSignatureQualification.ExecutiveAndChiefAccountant;
                if (signatureQualificationDigit.Equals("4"))
                    result |= SubjectSignatureQualification.AuthorizedRepresentative;
                if (signatureQualificationDigit.Equals("5"))
                    result |= SubjectSignatureQualification.SoleProprietor;
                if (signatureQualificationDigit.Equals("6"))
                    result |= SubjectSignatureQualification.ResponsibleExecutor;
            }

            return result;
        }
    }
}
