/*
 * Pattern for a Stat certificate CN: "STAT_" plus two digits, a hyphen and two digits, captured in
 * the Id group. For example, "STAT_12-34" gives Id "12-34".
 */
using System.Text.RegularExpressions;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка формата атрибута имени Контур-Экстерн-сертификата Стат.
    /// </summary>
    public sealed class StatCnRegexpMatchNPR : RegexpMatchNPR
    {
        private static readonly string CnRegexp = "^STAT_(?<Id>\\d{2}-\\d{2})$";

        /// <summary>
        /// The same pattern as the base requirement, exposed so callers can read the Id group. A
        /// null argument makes Regex.Match throw.
        /// </summary>
        public static Match Match(string cn)
        {
            return Regex.Match(cn, CnRegexp);
        }

        public StatCnRegexpMatchNPR()
            : base(CnRegexp)
        {}
        
        public override string ErrorMessage
        { get { return string.Format("Атрибут имени владельца сертификата '{0}' должен содержать строку в формате 'STAT_XX-XX'.", KnownDnAttributes.CommonName.ToString(true)); } }
    }
}
