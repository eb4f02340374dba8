/*
 * Pattern for an OPFR certificate CN: "PF_" plus five digits, captured in the Id group. For
 * example, "PF_12345" gives Id "12345".
 */
using System.Text.RegularExpressions;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка формата атрибута имени Контур-Экстерн-сертификата ОПФР.
    /// </summary>
    public sealed class OpfrCnRegexpMatchNPR : RegexpMatchNPR
    {
        private static readonly string CnRegexp = "^PF_(?<Id>\\d{5})$";

        /// <summary>
        /// The same pattern as the base requirement, exposed so callers can read the Id group. A
        /// null argument makes Regex.Match throw.
        /// </summary>
        public static Match Match(string cn)
        {
            return Regex.Match(cn, CnRegexp);
        }

        public OpfrCnRegexpMatchNPR()
            : base(CnRegexp)
        {}
        
        public override string ErrorMessage
        { get { return string.Format("Атрибут имени владельца сертификата '{0}' должен содержать строку в формате 'PF_XXXXX'.", KnownDnAttributes.CommonName.ToString(true)); } }
    }
}
