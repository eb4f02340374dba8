/*
 * Policy for monitoring-user certificates. Verify checks only the common name against
 * MonitoringUserIdFormatNPR and has no separate presence requirement.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Сертификат пользователя мониторинга системы Контур-Экстерн.
    /// </summary>
    internal sealed class KonturExternMonitoringCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.2.6");

        private static readonly MonitoringUserIdFormatNPR MonitoringUserIdFormatReq = new MonitoringUserIdFormatNPR();
        
        public KonturExternMonitoringCertNP()
            : base(OID)
        {}

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            // The CN value goes straight to the format check and is recorded as the violating
            // value.
            string monitoringUserId = dn[KnownDnAttributes.CommonName];
                
            if (!MonitoringUserIdFormatReq.Satisfied(monitoringUserId))
                pr.AddPolicyViolation(this, MonitoringUserIdFormatReq, KnownDnAttributes.CommonName, monitoringUserId);
        }
    }
}
