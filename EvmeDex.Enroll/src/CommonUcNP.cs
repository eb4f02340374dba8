/*
 * Name policy that checks only that the subject DN has a common name. When it is missing, Verify
 * records one violation with the common name OID and no value.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Доверенный центр сертификации (на основе СПО Microsoft Windows Certificate Services).
    /// </summary>
    internal sealed class CommonUcNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.1.5");

        private static readonly DnAttributePresenceNPR CnPresenceReq = new RequiredDnAttributeNPR(KnownDnAttributes.CommonName);

        public CommonUcNP()
            : base(OID)
        {}

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            // The requirement's own DnAttributeId is passed, so the reported attribute is the one
            // that was checked.
            if (!CnPresenceReq.Satisfied(dn))
                pr.AddPolicyViolation(this, CnPresenceReq, CnPresenceReq.DnAttributeId, null);
        }
    }
}
