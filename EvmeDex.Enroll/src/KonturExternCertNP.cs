/*
 * Policy for Kontur-Extern certificates. It requires seven DN attributes: surname, common name,
 * organization, locality, state, country and email address. Verify reports each missing attribute
 * as a separate violation with a null value. Violations come out in list order.
 */
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Сертификат системы Контур-Экстерн.
    /// </summary>
    internal sealed class KonturExternCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.2");

        private static readonly List<DnAttributePresenceNPR> PolicyReqs = new List<DnAttributePresenceNPR>() {
            new RequiredDnAttributeNPR(KnownDnAttributes.Surname),
            new RequiredDnAttributeNPR(KnownDnAttributes.CommonName),
            new RequiredDnAttributeNPR(KnownDnAttributes.Organization),
            new RequiredDnAttributeNPR(KnownDnAttributes.Locality),
            new RequiredDnAttributeNPR(KnownDnAttributes.State),
            new RequiredDnAttributeNPR(KnownDnAttributes.Country),
            new RequiredDnAttributeNPR(KnownDnAttributes.EmailAddress)
        };

        public KonturExternCertNP()
            : base(OID)
        {}

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            // Where filters lazily, so each requirement is tested once as the loop reaches it.
            // Each requirement's own DnAttributeId names the missing attribute.
            foreach (DnAttributePresenceNPR req in PolicyReqs.Where(req => !req.Satisfied(dn)))
                pr.AddPolicyViolation(this, req, req.DnAttributeId, null);
        }
    }
}
