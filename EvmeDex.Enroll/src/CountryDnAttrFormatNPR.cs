/*
 * Requirement that accepts a country value only when it is non-null and exactly two characters
 * long, so a three-letter value fails.
 */
namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка формата атрибута имени Страна.
    /// </summary>
    public sealed class CountryDnAttrFormatNPR : NamePolicyRequirement
    {
        public bool Satisfied(string data)
        {
            return data != null && data.Length == 2;
        }

        public override string ErrorMessage
        { get { return "Поле 'Страна' должно иметь длину 2."; } }
    }
}
