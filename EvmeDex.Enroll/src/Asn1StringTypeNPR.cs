namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка принадлежности строки типу Asn1-строки.
    /// </summary>
    public sealed class Asn1StringTypeNPR : NamePolicyRequirement
    {
        private readonly Asn1StringType stringType_;
        
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="stringType">Тип Asn1-строки для проверки.</param>
        public Asn1StringTypeNPR(Asn1StringType stringType)
        {
            stringType_ = stringType;
        }

        /// <returns>True, если строка <paramref name="data"/> принадлежит типу Asn1-строки, заданному при конструировании правила.</returns>
        public bool Satisfied(string data)
        {
            // A null fails here before reaching the checker, whose regex checks would throw on
            // null. An unknown string type throws from this call, not from the constructor.
            return data != null && Asn1StringTypeChecker.IsStringOfAsn1Type(data, stringType_);
        }

        public override string ErrorMessage
        { get { return string.Format("Строка должна иметь тип Asn1.{0}.", stringType_); } }
    }
}
