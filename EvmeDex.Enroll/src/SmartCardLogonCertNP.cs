/*
 * Checks the name policy for smart card logon certificates. The alternative names must carry a
 * principal name, and that name must match the pattern of a user identifier with an optional
 * domain. Each failed check is recorded in the policy result rather than thrown.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    public sealed class UpnFormatNPR : RegexpMatchNPR
    {
        public UpnFormatNPR()
            : base("^([a-zA-Z0-9_\\-]+)(@(([a-zA-Z0-9_\\-]+\\.)+)([a-zA-Z]{2,4}))?$")
        { }

        public override string ErrorMessage
        {
            get
            {
                return "Имя субъекта для входа в систему со смарт-картой " +
                       "должно быть указано в формате '<ИДЕНТИФИКАТОР ПОЛЬЗОВАТЕЛЯ>[@<ИМЯ ДОМЕНА>]', где " +
                       "<ИДЕНТИФИКАТОР ПОЛЬЗОВАТЕЛЯ> может содержать только буквы латинского алфавита, цифры, " +
                       "дефисы и символы подчеркивания.";
            }
        }
    }

    internal sealed class SmartCardLogonCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.4");

        private static readonly RequiredAltNameNPR UpnAltNamePresenceReq =
            new RequiredAltNameNPR(typeof(PrincipalNameOGN));

        private static readonly UpnFormatNPR UpnFormatReq =
            new UpnFormatNPR();
       
        public SmartCardLogonCertNP()
            : base(OID)
        { }

        public override void Verify(AlternativeNames altNames, NamePolicyResult pr)
        {
            // A missing name is reported with a null value and the format check is skipped, so at
            // most one violation is added.
            if (!UpnAltNamePresenceReq.Satisfied(altNames))
                pr.AddPolicyViolation(this, UpnAltNamePresenceReq, PrincipalNameOGN.OID, null);
            else
            {
                string upn = ((PrincipalNameOGN)altNames.FindOtherName(PrincipalNameOGN.OID)).Name;

                if (!UpnFormatReq.Satisfied(upn))
                    pr.AddPolicyViolation(this, UpnFormatReq, PrincipalNameOGN.OID, upn);
            }
        }
    }
}
