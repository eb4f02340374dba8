using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Требование чтобы указанный атрибут имени владельца сертификата в DN существовал.
    /// </summary>
    internal sealed class DnAttributeNotEmptyNPR : DnAttributePresenceNPR
    {
        /// <summary>
        /// Checks only that the attribute exists. The value itself is not tested here, even though
        /// the message asks for a real value or '0'.
        /// </summary>
        public DnAttributeNotEmptyNPR(Oid dnAttributeId) : base(dnAttributeId, PresenceRequirement.Required) { }

        public override string ErrorMessage
        {
            get { return string.Format("В атрибуте имени владельца сертификата '{0}' должно быть указано реальное значение соответствующего параметра, либо записан '0'.", DnAttributeId.ToString(true)); }
        }
    }
}
