/*
 * Name policy that requires the Locality DN attribute. The resolver adds it to the universal set
 * only for one configured CA identifier.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    internal sealed class UcTelnoVikNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.1.4");

        private static readonly DnAttributePresenceNPR LocalityPresenceReq =
            new RequiredDnAttributeNPR(KnownDnAttributes.Locality);

        public UcTelnoVikNP()
            : base(OID)
        { }

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            if (!LocalityPresenceReq.Satisfied(dn))
            {
                // The value is null because the attribute is missing, which the report shows with
                // its not-filled placeholder.
                pr.AddPolicyViolation(
                    this,
                    LocalityPresenceReq,
                    LocalityPresenceReq.DnAttributeId,
                    null);
            }
        }
    }
}
