/*
 * A name policy under OID 1.2.643.3.7.2.1.1.2.2.7 whose DN check accepts only a common name of
 * "RTN_" followed by exactly two digits. For example, "RTN_05" passes and "RTN_5" fails. A failure
 * is reported with the CN value.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    internal sealed class KonturExternRtnCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.2.7");
        private static readonly RequiredAltNameNPR AltNamePresenceReq = new RequiredAltNameNPR(typeof(KonturExternRtnIdOGN));
        private static readonly KeRtnIdFormatNPR AltNameFormatReq = new KeRtnIdFormatNPR();
        private static readonly RtnCnRegexpMatchNPR CnFormatReq = new RtnCnRegexpMatchNPR();

        public KonturExternRtnCertNP() : base(OID) {}

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            var cn = dn[KnownDnAttributes.CommonName];
            if (!CnFormatReq.Satisfied(cn))
            {
                pr.AddPolicyViolation(this, CnFormatReq, KnownDnAttributes.CommonName, cn);
            }
        }
    }
}
