/*
 * Pattern for a monitoring-user id: "MONITORING_" then four digits, 3-3 digits or 2-2 digits. For
 * example, "MONITORING_12-34" matches and "MONITORING_1234-" does not.
 */
namespace EvmeDex.Enroll
{
    /// <summary>
    /// Проверка идентификатора пользователя мониторинга.
    /// </summary>
    public sealed class MonitoringUserIdFormatNPR : RegexpMatchNPR
    {
        public MonitoringUserIdFormatNPR()
            : base("^MONITORING_(\\d{4}|\\d{3}-\\d{3}|\\d{2}-\\d{2})$") //MONITORING_XXXX|MONITORING_XXX-XXX|MONITORING_XX-XX
        {}

        public override string ErrorMessage
        { get { return "Идентификатор пользователя АРМ «Мониторинг» должен быть указан в формате 'MONITORING_XXXX', 'MONITORING_XX-XX' или 'MONITORING_XXX-XXX'."; } }
    }
}
