namespace EvmeDex.Ui.Enroll
{
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Поле ввода числового кода заданной разрядности: принимает только цифры и дефис (код вида XX-XX) и не более
    /// <c>digits</c> знаков.
    /// </summary>
    [DesignerCategory("NotDesignable")]
    internal class FixedWidthNumericInputTextBox : InputTextBox
    {
        public FixedWidthNumericInputTextBox(int digits)
        {
            MaxLength = digits;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Управляющие символы (Backspace, Ctrl+C/V и т. п.) пропускаются.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && e.KeyChar != '-')
            {
                e.Handled = true;
            }

            base.OnKeyPress(e);
        }
    }
}
