/*
 * Requirement for the CN of an SOS certificate. It takes the whole DN because the CN must equal
 * "СОС " followed by the organization value.
 */
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка формата атрибута имени Контур-Экстерн-сертификата СОС.
    /// </summary>
    public sealed class SosCnFormatNPR : NamePolicyRequirement
    {
        public bool Satisfied(DistinguishedName dn)
        {
            string cn = dn[KnownDnAttributes.CommonName];
            string o = dn[KnownDnAttributes.Organization];

            // string.Equals is ordinal and case-sensitive. For example, organization "Alpha"
            // requires a CN of exactly "СОС Alpha", and a missing CN or organization fails.
            return cn != null && o != null && cn.Equals("СОС " + o);
        }

        public override string ErrorMessage
        { get { return string.Format("Атрибут имени владельца сертификата '{0}' должен содержать строку вида 'СОС<пробел><ЗначениеАтрибутаИмени_{1}>'.", KnownDnAttributes.CommonName.ToString(true), KnownDnAttributes.Organization.ToString(true)); } }
    }
}
