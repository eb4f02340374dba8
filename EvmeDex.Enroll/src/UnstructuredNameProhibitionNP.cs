/*
 * Name policy that forbids the UnstructuredName DN attribute and reports its value when it is
 * present. The resolver removes this policy when the request's EKUs allow unstructured names, or
 * when configuration disables it.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    internal sealed class UnstructuredNameProhibitionNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.1.6");

        private static readonly DnAttributePresenceNPR UnPresenceReq =
            new ForbiddenDnAttributeNPR(KnownDnAttributes.UnstructuredName);

        public UnstructuredNameProhibitionNP()
            : base(OID)
        { }

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            if (!UnPresenceReq.Satisfied(dn))
            {
                pr.AddPolicyViolation(
                    this,
                    UnPresenceReq,
                    UnPresenceReq.DnAttributeId,
                    dn[UnPresenceReq.DnAttributeId]);
            }
        }
    }
}
