/*
 * Policy for email-protection certificates. In the DN, it checks that an email address attribute
 * is present and that its value matches the email pattern. In the alternative names, it
 * pattern-checks the RFC 822 name only when one is given. A missing RFC 822 name is not reported.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Сертификат защиты электронной почты.
    /// </summary>
    internal sealed class EmailProtectionCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.6");

        private static readonly DnAttributePresenceNPR PresenceReq = new RequiredDnAttributeNPR(KnownDnAttributes.EmailAddress);
        private static readonly EmailRegexpMatchNPR FormatReq = new EmailRegexpMatchNPR();

        public EmailProtectionCertNP()
            : base(OID)
        {}

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            if (!PresenceReq.Satisfied(dn))
                pr.AddPolicyViolation(this, PresenceReq, KnownDnAttributes.EmailAddress, null);
            
            // The format check runs whatever the presence result was, so the two requirements are
            // reported independently.
            string emailAddress = dn[KnownDnAttributes.EmailAddress];
            
            if (!FormatReq.Satisfied(emailAddress))
                pr.AddPolicyViolation(this, FormatReq, KnownDnAttributes.EmailAddress, emailAddress);
        }

        public override void Verify(AlternativeNames altNames, NamePolicyResult pr)
        {
            // The null test keeps a certificate without an RFC 822 alternative name from failing
            // here.
            if (altNames.Rfc822Name != null && !FormatReq.Satisfied(altNames.Rfc822Name.Name))
                pr.AddPolicyViolation(this, FormatReq, KnownDnAttributes.EmailAddress, altNames.Rfc822Name.Name);
        }
    }
}
