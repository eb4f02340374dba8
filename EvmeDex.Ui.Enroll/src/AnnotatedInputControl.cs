namespace EvmeDex.Ui.Enroll
{
    using System.Windows.Forms;

    /// <summary>
    /// Элемент ввода страницы сбора данных вместе с подписью к нему.
    /// </summary>
    internal class AnnotatedInputControl<T>
        where T : Control
    {
        private readonly string caption_;

        /// <param name="control">Элемент ввода.</param>
        /// <param name="caption">Подпись без завершающего двоеточия.</param>
        /// <param name="mandatory">Обязательно ли поле для заполнения; такая подпись помечается звездочкой.</param>
        public AnnotatedInputControl(T control, string caption, bool mandatory)
        {
            caption_ = caption;
            InputControl = control;
            CaptionLabel = new CaptionLabel(mandatory ? caption + "*:" : Caption, new Padding(0, 0, 4, 0)) { Anchor = AnchorStyles.Left };
        }

        public T InputControl { get; private set; }

        /// <summary>
        /// Подпись с двоеточием, в том виде, в каком она показывается на странице проверки данных.
        /// </summary>
        public string Caption
        {
            get { return caption_ + ":"; }
        }

        /// <summary>
        /// Метка с подписью, размещаемая на странице рядом с элементом ввода.
        /// </summary>
        public Label CaptionLabel { get; private set; }

        /// <summary>
        /// Делает недоступными и элемент ввода, и его подпись.
        /// </summary>
        public void Disable()
        {
            CaptionLabel.Enabled = false;
            InputControl.Enabled = false;
        }
    }
}
