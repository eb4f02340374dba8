/*
 * Name policy for trust-portal client certificates, together with the requirement that checks a
 * portal user ID against two address patterns built from the CA identifier. The policy holds a
 * rule that a principal-name alternative name must be present, and a format rule created from the
 * configured CA identifier when the class is first used.
 */
using EvmeDex.Asn1;
using System;
using System.Text.RegularExpressions;

namespace EvmeDex.Enroll
{
    public sealed class TrustPortalUserIdFormatNPR : NamePolicyRequirement
    {
        /// <summary>
        /// The CA identifier is lowercased and placed into both patterns unescaped. The first
        /// pattern has the user ID followed by the CA identifier as a subdomain of a fixed suffix.
        /// The second has user ID, underscore and CA identifier before a fixed domain.
        /// </summary>
        public TrustPortalUserIdFormatNPR(string caId)
        {
            caId_ = caId.ToLower();
            rx1 = new Regex("^([a-zA-Z0-9_]+)@" + caId_ + "\\.services\\.example$");
            // Only the CA part of the second pattern ignores case. Example: for CA identifier
            // "Abc", an ID ending in "_ABC" before the fixed domain matches here, but an uppercase
            // "ABC" subdomain in the first form does not.
            rx2 = new Regex("^([a-zA-Z0-9_]+)_(?i:" + caId_ + ")@services\\.example$");
        }

        /// <summary>
        /// A null ID fails without running either pattern. Otherwise either form is enough.
        /// </summary>
        public bool Satisfied(string data)
        {
            return data != null && (rx1.IsMatch(data) || rx2.IsMatch(data));
        }

        public override string ErrorMessage
        {
            get
            {
                return String.Format(
                    "Идентификатор пользователя Портала Доверенных Услуг должен быть " +
                    "указан в формате " +
                    "'<ИДЕНТИФИКАТОР ПОЛЬЗОВАТЕЛЯ>@{0}.services.example', " +
                    "либо " +
                    "'<ИДЕНТИФИКАТОР ПОЛЬЗОВАТЕЛЯ>_{0}@services.example', где " +
                    "<ИДЕНТИФИКАТОР ПОЛЬЗОВАТЕЛЯ> может содержать только буквы " +
                    "латинского алфавита, цифры и символы подчеркивания.", caId_);
            }
        }

        private string caId_;
        private Regex rx1;
        private Regex rx2;
    }

    internal sealed class TrustPortalClientCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.5.1");

        private static readonly RequiredAltNameNPR UpnAltNamePresenceReq =
            new RequiredAltNameNPR(typeof(PrincipalNameOGN));

        /// <summary>
        /// Built from Config.CaId when the static fields are initialized, so changing the CA
        /// identifier later has no effect on this requirement.
        /// </summary>
        private static readonly TrustPortalUserIdFormatNPR UpnFormatReq =
            new TrustPortalUserIdFormatNPR(Config.CaId);

        public TrustPortalClientCertNP()
            : base(OID)
        { }
    }
}
