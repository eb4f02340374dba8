/*
 * Pattern for an FST client id: 10 or 12 digits, a hyphen, 9 digits, a hyphen, then "98" and ten
 * more digits. That is 33 or 35 characters in all.
 */
namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка идентификатора клиента.
    /// </summary>
    public sealed class FstKeClientIdFormatNPR : RegexpMatchNPR
    {
        public FstKeClientIdFormatNPR()
            : base("^(\\d{10}|\\d{12})-\\d{9}-98\\d{10}$") //<ИНН(10|12)-КПП(9)-98СЕРИЯ_ПАСПОРТА(4)НОМЕР_ПАСПОРТА(6)>
        {}
        
        public override string ErrorMessage
        { get { return "Идентификатор учетной записи системы Контур-Экстерн для работы с ФСТ должен быть указан в формате '<ИНН(10|12)>-<КПП(9)>-98<СЕРИЯ_ПАСПОРТА(4)><НОМЕР_ПАСПОРТА(6)>'."; } }
    }
}
