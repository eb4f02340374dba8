namespace EvmeDex.Ui.Enroll
{
    using System;
    using System.ComponentModel;
    using System.Drawing;

    using EvmeDex.Enroll;

    /// <summary>
    /// Поле ввода идентификатора пользователя Портала доверенных услуг. Идентификатор, не
    /// удовлетворяющий требованию <see cref="TrustPortalUserIdFormatNPR"/>, выделяется красным.
    /// </summary>
    [DesignerCategory("NotDesignable")]
    internal class TrustPortalUserIdInputTextBox : InputTextBox
    {
        private readonly TrustPortalUserIdFormatNPR formatReq_ = new TrustPortalUserIdFormatNPR(Config.CaId);

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            // Пустое поле не выделяется: о незаполненном идентификаторе сообщит проверка политик имен.
            ForeColor = (TextLength == 0 || formatReq_.Satisfied(Text)) ? SystemColors.WindowText : Color.Red;
        }
    }
}
