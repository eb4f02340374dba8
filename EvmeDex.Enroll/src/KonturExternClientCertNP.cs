/*
 * Policy for subscriber certificates. It applies KeClientIdFormatNPR in two places. In the DN, the
 * unstructured name must be present and match the format. In the alternative names, a
 * KonturExternClientIdOGN entry must exist, and only then is its text checked. A DN lacking the
 * attribute can get both a presence violation and a format violation, because both checks always
 * run.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Сертификат абонента системы Контур-Экстерн.
    /// </summary>
    internal sealed class KonturExternClientCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.2.1");

        private static readonly DnAttributePresenceNPR UnPresenceReq = new RequiredDnAttributeNPR(KnownDnAttributes.UnstructuredName);
        private static readonly RequiredAltNameNPR AltNamePresenceReq = new RequiredAltNameNPR(typeof(KonturExternClientIdOGN));
        private static readonly KeClientIdFormatNPR KeClientIdFormatReq = new KeClientIdFormatNPR();
        
        public KonturExternClientCertNP()
            : base(OID)
        {}

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            if (!UnPresenceReq.Satisfied(dn))
                pr.AddPolicyViolation(this, UnPresenceReq, KnownDnAttributes.UnstructuredName, null);

            // The value is read and format-checked even when the presence check above failed.
            string unstructuredName = dn[KnownDnAttributes.UnstructuredName];

            if (!KeClientIdFormatReq.Satisfied(unstructuredName))
                pr.AddPolicyViolation(this, KeClientIdFormatReq, KnownDnAttributes.UnstructuredName, unstructuredName);
        }

        public override void Verify(AlternativeNames altNames, NamePolicyResult pr)
        {
            if (!AltNamePresenceReq.Satisfied(altNames))
            {
                pr.AddPolicyViolation(this, AltNamePresenceReq, KonturExternClientIdOGN.OID, null);
            }
            else
            {
                // The presence check passed only if FindOtherName for this OID returned an object
                // of exactly KonturExternClientIdOGN, so the cast matches what was found.
                string keClientId = ((KonturExternClientIdOGN)altNames.FindOtherName(KonturExternClientIdOGN.OID)).Name;
                
                if (!KeClientIdFormatReq.Satisfied(keClientId))
                    pr.AddPolicyViolation(this, KeClientIdFormatReq, KonturExternClientIdOGN.OID, keClientId);
            }
        }
    }
}
