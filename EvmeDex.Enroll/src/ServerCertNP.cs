/*
 * Name policy for server certificates. It requires a CommonName, forbids an unstructured address,
 * and requires the CommonName to look like a host name. ServerNameFormatNPR holds the host-name
 * pattern, and ServerCertNP reports each unmet presence rule and then the format check.
 */
using EvmeDex.Asn1;
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Enroll
{
    public sealed class ServerNameFormatNPR : RegexpMatchNPR
    {
        /// <summary>
        /// Dot-separated labels, each either a single asterisk or 1 to 63 letters, digits and
        /// hyphens that neither begin nor end with a hyphen. Example: "*.host-1" matches, while
        /// "-host" and "a..b" do not.
        /// </summary>
        public ServerNameFormatNPR()
            : base("^(\\*|[a-zA-Z0-9]([a-zA-Z0-9\\-]{0,61}[a-zA-Z0-9])?)(\\.(\\*|[a-zA-Z0-9]([a-zA-Z0-9\\-]{0,61}[a-zA-Z0-9])?))*$")
        { }

        public override string ErrorMessage
        {
            get
            {
                return "Строка должна содержать корректное имя сервера.";
            }
        }
    }

    internal sealed class ServerCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.1");

        private static readonly ServerNameFormatNPR FormatReq =
            new ServerNameFormatNPR();

        /// <summary>
        /// Each rule pairs an attribute OID with whether it must be present or absent. The
        /// DnAttributeId of each rule becomes the reported field.
        /// </summary>
        private static readonly List<DnAttributePresenceNPR> PresencePolicyReqs =
            new List<DnAttributePresenceNPR> 
            {
                new RequiredDnAttributeNPR(KnownDnAttributes.CommonName),
                new ForbiddenDnAttributeNPR(KnownDnAttributes.UnstructuredAddress)
            };

        public ServerCertNP()
            : base(OID)
        { }

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            // Only the unmet rules are reported. The current value is passed along, so a forbidden
            // attribute's actual value appears in the report.
            foreach (DnAttributePresenceNPR req in
                     PresencePolicyReqs.Where(req => !req.Satisfied(dn)))
            {
                pr.AddPolicyViolation(
                    this,
                    req,
                    req.DnAttributeId,
                    dn[req.DnAttributeId]);
            }

            // The format check runs even when the presence rule has already reported a missing
            // CommonName.
            string commonName = dn[KnownDnAttributes.CommonName];

            if (!FormatReq.Satisfied(commonName))
            {
                pr.AddPolicyViolation(
                    this,
                    FormatReq,
                    KnownDnAttributes.CommonName,
                    commonName);
            }
        }
    }
}
