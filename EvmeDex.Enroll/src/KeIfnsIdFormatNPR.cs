/*
 * Pattern for a tax-office id: exactly four digits. This is the same shape as the Id group
 * captured by IfnsCnRegexpMatchNPR.
 */
namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка идентификатора ИФНС.
    /// </summary>
    public sealed class KeIfnsIdFormatNPR : RegexpMatchNPR
    {
        public KeIfnsIdFormatNPR()
            : base("^\\d{4}$") //XXXX (4 цифры)
        {}
        
        public override string ErrorMessage
        { get { return "Идентификатор ИФНС в системе Контур-Экстерн должен быть указан в формате 'XXXX'."; } }
    }
}
