/*
 * A regex requirement for a CN of "RTN_" followed by exactly two digits. The static Match also
 * exposes those digits through the named group Id.
 */
using System.Text.RegularExpressions;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Требование формата атрибута DN для договоров с Территориальными Органами (ТОГВ).
    /// </summary>
    public sealed class RtnCnRegexpMatchNPR : RegexpMatchNPR
    {
        private static readonly string CnRegexp = @"^RTN_(?<Id>\d{2})$";

        public static Match Match(string cn)
        {
            // Example: "RTN_42" gives Success, with Groups["Id"].Value equal to "42".
            return Regex.Match(cn, CnRegexp);
        }

        public RtnCnRegexpMatchNPR() : base(CnRegexp) {}

        public override string ErrorMessage
        {
            get { return string.Format("Атрибут имени владельца сертификата '{0}' должен содержать строку в формате 'RTN_XX'.", KnownDnAttributes.CommonName.ToString(true)); }
        }
    }
}
