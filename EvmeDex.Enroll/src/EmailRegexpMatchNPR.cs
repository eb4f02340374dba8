/*
 * Pattern for an email address: letters, digits, underscore, hyphen or dot before the @, then one
 * or more dot-terminated labels, then 2–4 letters or 1–3 digits.
 */
namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка формата адреса электронной почты (RFC 822).
    /// </summary>
    public sealed class EmailRegexpMatchNPR : RegexpMatchNPR
    {
        public EmailRegexpMatchNPR()
            : base("^([a-zA-Z0-9_\\-\\.]+)@(([a-zA-Z0-9\\-_]+\\.)+)([a-zA-Z]{2,4}|[0-9]{1,3})$")
        {}

        public override string ErrorMessage
        { get { return "Строка должна содержать корректный адрес электронной почты (RFC 822)."; } }
    }
}
