/*
 * Policy for FST client certificates. The same client-id format is applied in two places. In the
 * DN, the unstructured name must be present and match FstKeClientIdFormatNPR. In the alternative
 * names, a KonturExternClientIdOGN entry must be present, and only then is its text
 * format-checked. A missing alternative name yields one presence violation keyed by that OGN's
 * OID.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Сертификат системы ФСТ-КЕ.
    /// </summary>
    internal sealed class FstCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.3");

        private static readonly DnAttributePresenceNPR UnPresenceReq = new RequiredDnAttributeNPR(KnownDnAttributes.UnstructuredName);
        private static readonly RequiredAltNameNPR AltNamePresenceReq = new RequiredAltNameNPR(typeof(KonturExternClientIdOGN));
        private static readonly FstKeClientIdFormatNPR FstKeClientIdFormatReq = new FstKeClientIdFormatNPR();

        public FstCertNP()
            : base(OID)
        {}

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            if (!UnPresenceReq.Satisfied(dn))
                pr.AddPolicyViolation(this, UnPresenceReq, KnownDnAttributes.UnstructuredName, null);

            // The value is read and format-checked even when the presence check above failed.
            string unstructuredName = dn[KnownDnAttributes.UnstructuredName];

            if (!FstKeClientIdFormatReq.Satisfied(unstructuredName))
                pr.AddPolicyViolation(this, FstKeClientIdFormatReq, KnownDnAttributes.UnstructuredName, unstructuredName);
        }

        public override void Verify(AlternativeNames altNames, NamePolicyResult pr)
        {
            if (!AltNamePresenceReq.Satisfied(altNames))
            {
                pr.AddPolicyViolation(this, AltNamePresenceReq, KonturExternClientIdOGN.OID, null);
            }
            else
            {
                // AltNamePresenceReq.Satisfied returned true only if FindOtherName for this OID
                // gave an object of exactly KonturExternClientIdOGN, which is what lets this cast
                // go through.
                string keClientId = ((KonturExternClientIdOGN)altNames.FindOtherName(KonturExternClientIdOGN.OID)).Name;
                
                if (!FstKeClientIdFormatReq.Satisfied(keClientId))
                    pr.AddPolicyViolation(this, FstKeClientIdFormatReq, KonturExternClientIdOGN.OID, keClientId);
            }
        }
    }
}
