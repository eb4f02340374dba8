namespace EvmeDex.Enroll
{
    /// <summary>
    /// Требование формата атрибута DN для договоров с Территориальными Органами (ТОГВ).
    /// </summary>
    public sealed class KeRtnIdFormatNPR : RegexpMatchNPR
    {
        /// <summary>
        /// Exactly two digits, for example "07". "7" or "007" fail.
        /// </summary>
        public KeRtnIdFormatNPR() : base(@"^\d{2}$") {}

        public override string ErrorMessage
        {
            get { return "Идентификатор ТО Ростехнадзора в системе Отчет-Онлайн должен быть указан в формате 'XX'."; }
        }
    }
}
