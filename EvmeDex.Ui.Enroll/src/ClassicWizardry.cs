namespace EvmeDex.Ui.Enroll.ClassicWizardry
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Стиль страницы мастера в прежней модели страниц, которой пользуется
    /// <see cref="CreateRequestWizardForm"/>.
    /// </summary>
    public enum WizardPageStyle
    {
        /// <summary>
        /// Обычная страница с заголовком и описанием вверху.
        /// </summary>
        Standard,

        /// <summary>
        /// Страница приветствия с изображением слева.
        /// </summary>
        Welcome,

        /// <summary>
        /// Завершающая страница; оформлена так же, как страница приветствия.
        /// </summary>
        Finish
    }

    /// <summary>
    /// Мастер <see cref="EvmeDex.Ui.Wizardry.Wizard"/>, экземпляр которого можно создать напрямую.
    /// </summary>
    [DesignerCategory("NotDesignable")]
    public class Wizard : EvmeDex.Ui.Wizardry.Wizard
    {
    }

    /// <summary>
    /// Страница мастера прежней модели: заголовок и описание задаются снаружи, оформление
    /// выбирается свойством <see cref="Style"/>. Оформление рисует вложенная страница
    /// EvmeDex.Ui.Wizardry — <see cref="EvmeDex.Ui.Wizardry.StandardWizardPage"/> либо
    /// <see cref="EvmeDex.Ui.Wizardry.WelcomeFinishWizardPage"/>; элементы, добавленные на
    /// страницу, лежат поверх нее на своих местах.
    /// </summary>
    [DesignerCategory("NotDesignable")]
    public class WizardPage : EvmeDex.Ui.Wizardry.WizardPage
    {
        private WizardPageStyle style_;
        private EvmeDex.Ui.Wizardry.WizardPage look_;

        public WizardPage()
        {
            SetLook(new StandardLook());
        }

        public new string Title
        {
            get { return base.Title; }
            set
            {
                base.Title = value;
                ((ILook)look_).SetText(Title, Description);
            }
        }

        public new string Description
        {
            get { return base.Description; }
            set
            {
                base.Description = value;
                ((ILook)look_).SetText(Title, Description);
            }
        }

        public WizardPageStyle Style
        {
            get { return style_; }
            set
            {
                style_ = value;

                // Прозрачные элементы страницы показывают ее фон, поэтому он совпадает с фоном оформления.
                BackColor = value == WizardPageStyle.Standard ? SystemColors.Control : SystemColors.Window;
                SetLook(value == WizardPageStyle.Standard ? (EvmeDex.Ui.Wizardry.WizardPage)new StandardLook() : new WelcomeFinishLook());
            }
        }

        private void SetLook(EvmeDex.Ui.Wizardry.WizardPage look)
        {
            if (look_ != null)
            {
                look_.Dispose();
            }

            // Наибольший TabIndex, чтобы при показе страницы фокус получал ее первый элемент, а не
            // оформление.
            look_ = look;
            look_.TabIndex = int.MaxValue;
            AttachLook();
            ((ILook)look_).SetText(Title, Description);
        }

        /// <summary>
        /// Оформлению нужен тот же мастер-владелец, что и странице: от него берутся изображения
        /// и шрифты. Назначение владельца переносит страницу оформления в мастер, поэтому затем она
        /// возвращается сюда, под остальные элементы.
        /// </summary>
        private void AttachLook()
        {
            look_.Owner = Owner;
            look_.Parent = this;
            look_.SendToBack();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            // Родитель меняется, в частности, когда мастер назначает себя владельцем страницы.
            if (look_.Owner != Owner)
            {
                AttachLook();
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);

            // Добавляемые элементы остаются поверх оформления.
            if (look_ != null)
            {
                look_.SendToBack();
            }
        }

        private interface ILook
        {
            void SetText(string title, string description);
        }

        private sealed class StandardLook : EvmeDex.Ui.Wizardry.StandardWizardPage, ILook
        {
            public void SetText(string title, string description)
            {
                Title = title;
                Description = description;
                Invalidate(true);
            }
        }

        private sealed class WelcomeFinishLook : EvmeDex.Ui.Wizardry.WelcomeFinishWizardPage, ILook
        {
            public void SetText(string title, string description)
            {
                Title = title;
                Description = description;
                Invalidate(true);
            }
        }
    }
}
