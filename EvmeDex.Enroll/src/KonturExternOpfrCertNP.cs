/*
 * Policy for OPFR certificates. Verify checks only the common name, which must match "PF_"
 * followed by five digits. A failure is reported under the common name OID with the value found.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Сертификат ОПФР системы Контур-Экстерн.
    /// </summary>
    internal sealed class KonturExternOpfrCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.2.4");

        private static readonly RequiredAltNameNPR AltNamePresenceReq = new RequiredAltNameNPR(typeof(KonturExternOpfrIdOGN));
        private static readonly KeOpfrIdFormatNPR AltNameFormatReq = new KeOpfrIdFormatNPR();
        private static readonly OpfrCnRegexpMatchNPR CnFormatReq = new OpfrCnRegexpMatchNPR();
        
        public KonturExternOpfrCertNP()
            : base(OID)
        { }

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            // A missing common name is not reported on its own; only the format requirement can
            // flag it.
            string cn = dn[KnownDnAttributes.CommonName];

            if (!CnFormatReq.Satisfied(cn))
                pr.AddPolicyViolation(this, CnFormatReq, KnownDnAttributes.CommonName, cn);
        }
    }
}
