namespace EvmeDex.Ui.Enroll
{
    using System.ComponentModel;

    /// <summary>
    /// Поле ввода идентификатора пользователя Портала доверенных услуг.
    /// </summary>
    [DesignerCategory("NotDesignable")]
    internal class TrustPortalUserIdInputTextBox : InputTextBox
    {
    }
}
