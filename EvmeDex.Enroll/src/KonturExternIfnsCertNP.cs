/*
 * Checks names for the certificate type with the OID below. The subject CommonName must pass a
 * format rule. The alternative names must hold a KonturExternIfnsIdOGN other name whose value
 * passes its own format rule. Failures are added to the given NamePolicyResult rather than thrown.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Сертификат ИФНС системы Контур-Экстерн.
    /// </summary>
    internal sealed class KonturExternIfnsCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.2.3");

        /// <summary>
        /// Rule objects are static, so every instance of this policy shares them.
        /// </summary>
        private static readonly RequiredAltNameNPR AltNamePresenceReq = new RequiredAltNameNPR(typeof(KonturExternIfnsIdOGN));
        private static readonly KeIfnsIdFormatNPR AltNameFormatReq = new KeIfnsIdFormatNPR();
        private static readonly IfnsCnRegexpMatchNPR CnFormatReq = new IfnsCnRegexpMatchNPR();
        
        public KonturExternIfnsCertNP()
            : base(OID)
        { }

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            // Only the CommonName format is checked here. An absent CommonName gives null, which
            // CnFormatReq rejects.
            string cn = dn[KnownDnAttributes.CommonName];

            if (!CnFormatReq.Satisfied(cn))
                pr.AddPolicyViolation(this, CnFormatReq, KnownDnAttributes.CommonName, cn);
        }

        public override void Verify(AlternativeNames altNames, NamePolicyResult pr)
        {
            if (!AltNamePresenceReq.Satisfied(altNames))
                pr.AddPolicyViolation(this, AltNamePresenceReq, KonturExternIfnsIdOGN.OID, null);
            else
            {
                // This line runs only after the presence rule has passed, so the lookup is
                // expected to find the name, and the cast assumes it has that type.
                string ifnsId = ((KonturExternIfnsIdOGN)altNames.FindOtherName(KonturExternIfnsIdOGN.OID)).Name;

                if (!AltNameFormatReq.Satisfied(ifnsId))
                    pr.AddPolicyViolation(this, AltNameFormatReq, KonturExternIfnsIdOGN.OID, ifnsId);
            }
        }
    }
}
