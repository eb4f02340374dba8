namespace EvmeDex.Ui.Enroll
{
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Поле ввода страницы сбора данных, растягиваемое по ширине ячейки таблицы.
    /// </summary>
    [DesignerCategory("NotDesignable")]
    internal class InputTextBox : TextBox
    {
        public InputTextBox()
        {
            Anchor = AnchorStyles.Left | AnchorStyles.Right;
            Margin = new Padding(0, 2, 0, 2);
        }
    }
}
