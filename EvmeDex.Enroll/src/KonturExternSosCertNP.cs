/*
 * Policy for SOS certificates. Verify hands the whole DN to SosCnFormatNPR, because the rule
 * compares the common name with the organization.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Сертификат СОС системы Контур-Экстерн.
    /// </summary>
    internal sealed class KonturExternSosCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.2.2");

        private static readonly SosCnFormatNPR SosIdFormatReq = new SosCnFormatNPR();
        
        public KonturExternSosCertNP()
            : base(OID)
        { }

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            // The reported value is the common name as read from the DN.
            if (!SosIdFormatReq.Satisfied(dn))
                pr.AddPolicyViolation(this, SosIdFormatReq, KnownDnAttributes.CommonName, dn[KnownDnAttributes.CommonName]);
        }
    }
}
