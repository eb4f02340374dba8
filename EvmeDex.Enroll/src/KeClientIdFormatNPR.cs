/*
 * Pattern for a subscriber id: 10 or 12 digits, a hyphen, 9 digits, a hyphen, then 12 digits.
 * Match exposes the same pattern directly.
 */
using System.Text.RegularExpressions;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка идентификатора абонента.
    /// </summary>
    public sealed class KeClientIdFormatNPR : RegexpMatchNPR
    {
        /// <summary>
        /// The last group accepts any 12 digits, so every id that passes FstKeClientIdFormatNPR
        /// also passes this pattern.
        /// </summary>
        private static readonly string KeIdRegexp = "^(\\d{10}|\\d{12})-\\d{9}-\\d{12}$";

        public static Match Match(string un)
        {
            return Regex.Match(un, KeIdRegexp);
        }

        public KeClientIdFormatNPR()
            : base(KeIdRegexp)
        {}

        public override string ErrorMessage
        { get { return "Идентификатор абонента системы Контур-Экстерн должен быть указан в формате 'ИНН(10|12)-КПП(9)-ИНН(12)'."; } }
    }
}
