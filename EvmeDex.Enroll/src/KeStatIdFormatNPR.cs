/*
 * Pattern for a TOFSGS id: two digits, a hyphen, two digits, such as "12-34". This matches
 * StatCnRegexpMatchNPR's Id group.
 */
namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка идентификатора ТОФСГС.
    /// </summary>
    public sealed class KeStatIdFormatNPR : RegexpMatchNPR
    {
        public KeStatIdFormatNPR()
            : base("^\\d{2}-\\d{2}$") //<XX-XX (4 цифры)>
        {}
        
        public override string ErrorMessage
        { get { return "Идентификатор ТОФСГС в системе Контур-Экстерн должен быть указан в формате 'XX-XX'."; } }
    }
}
