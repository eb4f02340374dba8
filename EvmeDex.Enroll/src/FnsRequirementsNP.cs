/*
 * A name policy under OID 1.2.643.3.7.2.1.1.2.7 that checks requests against FNS requirements in
 * two passes. The DN pass reports each of seven required attributes that is missing and validates
 * the INN format. The enrollment-data pass picks a set of allowed signature qualification
 * combinations and checks against it the flags extracted from the certificate policies. An INN
 * length of 10 selects the JuridicalPerson set and 12 the SoleProprietor set. Violations are added
 * to the NamePolicyResult rather than thrown, so one call can report several.
 */
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Asn1;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Запрос, содержащий DN, соответствующий требованиям политики для сертификатов
    /// от ФНС.
    /// </summary>
    internal sealed class FnsRequirementsNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.7");

        public FnsRequirementsNP() : base(OID) {}

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            // Every requirement is checked with no early exit, so each missing attribute gets its
            // own violation.
            foreach (var req in DnAttributePresenceReqs)
            {
                if (!req.Satisfied(dn))
                {
                    // we don't need in attribute value, because it's required to be empty or non-empty.
                    pr.AddPolicyViolation(this, req, req.DnAttributeId, null);
                }
            }

            // The INN check runs after the presence loop whatever its outcome, and the offending
            // value is recorded with the violation.
            var inn = dn[KnownDnAttributes.Inn];
            if (!InnFormatReq.Satisfied(inn)) pr.AddPolicyViolation(this, InnFormatReq, KnownDnAttributes.Inn, inn);
        }

        public override void Verify(RawEnrollmentData enrollmentData, NamePolicyResult pr)
        {
            // This is the default when the INN is absent or has another length: any combination
            // valid for either kind of owner.
            var ssqReq = AnyNonEmptySSQReq;
            // A zero CaSducFnsPassportId overrides everything else, and the extracted
            // qualification must then be None.
            if (Config.CaSducFnsPassportId == 0) ssqReq = EmptySSQReq;
            else if (enrollmentData.Dn.HasAttribute(KnownDnAttributes.Inn))
            {
                var inn = enrollmentData.Dn[KnownDnAttributes.Inn];
                // Only the length is used here, e.g. a 10-digit INN selects JuridicalPersonSSQReq.
                // The checksum is checked in the DN pass.
                if (inn.Length == 10) ssqReq = JuridicalPersonSSQReq;
                else if (inn.Length == 12) ssqReq = SoleProprietorSSQReq;
            }
            var ssq = SubjectSignatureQualificationExtractor.Extract(enrollmentData.CertificatePolicies);
            // The violation records the certificate policies extension OID and a transcript of the
            // extracted flags.
            if (!ssqReq.Satisfied(ssq)) pr.AddPolicyViolation(this, ssqReq, CertificatePoliciesCE.OID, ssq.Transcript());
        }

        private static readonly CertificateOwnerInnFormatNPR InnFormatReq = new CertificateOwnerInnFormatNPR();
        private static readonly List<DnAttributeNotEmptyNPR> DnAttributePresenceReqs = new List<DnAttributeNotEmptyNPR>
        {
            new DnAttributeNotEmptyNPR(KnownDnAttributes.Inn),
            new DnAttributeNotEmptyNPR(KnownDnAttributes.Organization),
            new DnAttributeNotEmptyNPR(KnownDnAttributes.OrganizationalUnit),
            new DnAttributeNotEmptyNPR(KnownDnAttributes.Locality),
            new DnAttributeNotEmptyNPR(KnownDnAttributes.State),
            new DnAttributeNotEmptyNPR(KnownDnAttributes.Title),
            new DnAttributeNotEmptyNPR(KnownDnAttributes.EmailAddress)
        };

        /// <summary>
        /// Each entry is one exact flag combination, and Satisfied uses Contains, so an extra or
        /// missing flag makes a value invalid. Every allowed combination in both sets includes
        /// ResponsibleExecutor.
        /// </summary>
        private static readonly IEnumerable<SubjectSignatureQualification> JuridicalPersonValidSignatureQualifications = new[]
        {
            SubjectSignatureQualification.Executive | SubjectSignatureQualification.ResponsibleExecutor,
            SubjectSignatureQualification.Executive | SubjectSignatureQualification.AuthorizedRepresentative | SubjectSignatureQualification.ResponsibleExecutor,
            SubjectSignatureQualification.ExecutiveAndChiefAccountant | SubjectSignatureQualification.ResponsibleExecutor,
            SubjectSignatureQualification.ExecutiveAndChiefAccountant | SubjectSignatureQualification.AuthorizedRepresentative | SubjectSignatureQualification.ResponsibleExecutor,
            SubjectSignatureQualification.ChiefAccountant | SubjectSignatureQualification.AuthorizedRepresentative | SubjectSignatureQualification.ResponsibleExecutor,
            SubjectSignatureQualification.AuthorizedRepresentative | SubjectSignatureQualification.ResponsibleExecutor
        };

        private static readonly IEnumerable<SubjectSignatureQualification> SoleProprietorValidSignatureQualifications = new[]
        {
            // Ваш статус: ИП.
            SubjectSignatureQualification.SoleProprietor | SubjectSignatureQualification.ResponsibleExecutor,
            // Ваш статус: уполн. представитель ИП.
            SubjectSignatureQualification.AuthorizedRepresentative | SubjectSignatureQualification.SoleProprietor | SubjectSignatureQualification.ResponsibleExecutor,
            SubjectSignatureQualification.AuthorizedRepresentative | SubjectSignatureQualification.ResponsibleExecutor
        };

        /// <summary>
        /// This accepts only None, which Extract returns when no policy OID matches its pattern.
        /// </summary>
        private static readonly SubjectSignatureQualificationNPR EmptySSQReq = new SubjectSignatureQualificationNPR(new[] { SubjectSignatureQualification.None });
        private static readonly SubjectSignatureQualificationNPR JuridicalPersonSSQReq = new SubjectSignatureQualificationNPR(JuridicalPersonValidSignatureQualifications);
        private static readonly SubjectSignatureQualificationNPR SoleProprietorSSQReq = new SubjectSignatureQualificationNPR(SoleProprietorValidSignatureQualifications);

        /// <summary>
        /// The union of both sets, used when the owner type cannot be told from the INN.
        /// </summary>
        private static readonly SubjectSignatureQualificationNPR AnyNonEmptySSQReq =
            new SubjectSignatureQualificationNPR(JuridicalPersonValidSignatureQualifications.Concat(SoleProprietorValidSignatureQualifications));
    }
}
