namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка максимальной длины строки.
    /// </summary>
    public sealed class MaxStringLengthNPR : NamePolicyRequirement
    {
        private readonly uint maxLength_;
        
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="maxLength">Длина строки для проверки.</param>
        public MaxStringLengthNPR(uint maxLength)
        {
            maxLength_ = maxLength;
        }

        /// <returns>True, если длина строки <paramref name="data"/> не превышает значения maxLength, заданного при конструировании правила.</returns>
        public bool Satisfied(string data)
        {
            // A null fails. The comparison is against an unsigned limit, so a limit of 0 admits
            // only the empty string.
            return data != null && data.Length <= maxLength_;
        }

        /// <summary>
        /// This picks the Russian plural: 1, 21 and 101 give "символа", while 11, 2 and 64 give
        /// "символов".
        /// </summary>
        public override string ErrorMessage
        { get { return string.Format("Строка должна быть не длиннее {0} символ{1}.", maxLength_, maxLength_ % 10 == 1 && maxLength_ % 100 != 11 ? "а" : "ов"); } }
    }
}
