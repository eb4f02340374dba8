/*
 * Requirement for the CN of a tax-office certificate. It accepts "IFNS_" plus four digits, or
 * "UFNS_" plus two digits and "00". In both cases the four digits are captured in the Id group.
 */
using System.Text.RegularExpressions;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка формата атрибута имени Контур-Экстерн-сертификата ИФНС.
    /// </summary>
    public sealed class IfnsCnRegexpMatchNPR : NamePolicyRequirement
    {
        private static readonly string CnRegexpIfns = "^IFNS_(?<Id>\\d{4})$";
        private static readonly string CnRegexpUfns = "^UFNS_(?<Id>\\d{2}00)$";

        /// <summary>
        /// The IFNS pattern is tried first, and otherwise the UFNS Match is returned, whether it
        /// succeeded or not. For example, "UFNS_7700" gives Id "7700", while "UFNS_7701" fails.
        /// </summary>
        public static Match Match(string cn)
        {
            Match m = Regex.Match(cn, CnRegexpIfns);
            if (m.Success)
                return m;
            else
                return Regex.Match(cn, CnRegexpUfns);
        }

        public bool Satisfied(string cn)
        {
            // Regex.Match throws ArgumentNullException on null, so the null test must come first.
            return cn != null && Match(cn).Success;
        }

        public override string ErrorMessage
        { get { return string.Format("Атрибут имени владельца сертификата '{0}' должен содержать строку в формате 'IFNS_XXXX' или 'UFNS_XX00'.", KnownDnAttributes.CommonName.ToString(true)); } }
    }
}
