/*
 * Pattern for an OPFR id: exactly five digits. This is the same shape as the Id group captured by
 * OpfrCnRegexpMatchNPR.
 */
namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка идентификатора ОПФР.
    /// </summary>
    public sealed class KeOpfrIdFormatNPR : RegexpMatchNPR
    {
        public KeOpfrIdFormatNPR()
            : base("^\\d{5}$") //XXXXX (5 цифр)
        {}
        
        public override string ErrorMessage
        { get { return "Идентификатор ОПФР в системе Контур-Экстерн должен быть указан в формате 'XXXXX'."; } }
    }
}
