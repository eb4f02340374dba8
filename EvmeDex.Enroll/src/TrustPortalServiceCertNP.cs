/*
 * Name policy for trust-portal service certificates. It holds a rule that a service-ID alternative
 * name must be present, and a rule that the ID contains only Latin letters, digits and
 * underscores.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    public sealed class TrustPortalServiceIdFormatNPR : RegexpMatchNPR
    {
        /// <summary>
        /// Requires at least one character, so an empty service ID fails.
        /// </summary>
        public TrustPortalServiceIdFormatNPR()
            : base("^[a-zA-Z0-9_]+$")
        { }

        public override string ErrorMessage
        {
            get
            {
                return "Идентификатор сервиса Портала Доверенных Услуг должен содержать " +
                       "только буквы латинского алфавита, цифры и символы подчеркивания.";
            }
        }
    }

    internal sealed class TrustPortalServiceCertNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.5.2");

        private static readonly RequiredAltNameNPR ServiceIdAltNamePresenceReq =
            new RequiredAltNameNPR(typeof(TrustPortalServiceIdOGN));

        private static readonly TrustPortalServiceIdFormatNPR ServiceIdFormatReq =
            new TrustPortalServiceIdFormatNPR();

        public TrustPortalServiceCertNP()
            : base(OID)
        { }
    }
}
