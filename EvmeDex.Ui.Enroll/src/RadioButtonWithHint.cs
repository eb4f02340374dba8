/*
 * A composite control that places a radio button and a small question-mark icon left to right in
 * an auto-sizing flow panel. Text and Checked forward to the inner radio button. Its
 * CheckedChanged event and clicks on the icon are re-raised as this control's CheckedChanged and
 * HelpRequested, with this control as the sender. A non-empty constructor string becomes the
 * icon's tooltip. Each inner radio button is the only one in its own panel, so WinForms does not
 * automatically uncheck radio buttons in other instances.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EvmeDex.Ui.Resources;

namespace EvmeDex.Ui.Enroll
{
    /// <summary>
    /// Keeps the Forms designer from opening this class; all child controls are built in code.
    /// </summary>
    [System.ComponentModel.DesignerCategory("NotDesignable")]
    internal class RadioButtonWithHint : FlowLayoutPanel
    {
        private readonly PictureBox pbHint_;
        private readonly RadioButton rbChoice_;


        public override string Text { get { return rbChoice_.Text; } set { rbChoice_.Text = value; } }
        public bool Checked { get { return rbChoice_.Checked; } set { rbChoice_.Checked = value; } }

        #region Events Declaration

        /// <summary>
        /// Starts as an empty delegate, so it can be invoked without a null check even when nothing
        /// is subscribed. The add and remove accessors below route to this field.
        /// </summary>
        private EventHandler CheckedChangedHandlers = delegate { };

        public event EventHandler CheckedChanged
        {
            add { CheckedChangedHandlers += value; }
            remove { CheckedChangedHandlers -= value; }
        }

        private EventHandler HelpRequestedHandlers = delegate { };

        public event EventHandler HelpRequested
        {
            add { HelpRequestedHandlers += value; }
            remove { HelpRequestedHandlers -= value; }
        }
        #endregion

        

        public RadioButtonWithHint(string hintToolTip)
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Margin = Padding.Empty;
            Padding = Padding.Empty;

            rbChoice_ = new RadioButton
            {
                Parent = this,
                AutoSize = true,
                Margin = Padding.Empty
            };
            // Re-raises the event with this as the sender, so handlers see the composite control
            // rather than the inner radio button.
            rbChoice_.CheckedChanged += (sender, args) => CheckedChangedHandlers(this, args);

            // A fixed 11x11 host for the icon. The picture box fills it and centres the image, so
            // a larger image is clipped instead of resizing the row.
            var placehoder = new Panel
            {
                Parent = this,
                Padding = Padding.Empty,
                Margin = Padding.Empty,
                Size = new Size(11, 11)
            };

            pbHint_ = new PictureBox
            {
                Parent = placehoder,
                Dock = DockStyle.Fill,
                Padding = Padding.Empty,
                Margin = Padding.Empty,
                SizeMode = PictureBoxSizeMode.CenterImage,
                Image = ImageResources.HintQuestionMark
            };
            pbHint_.Click += (sender, args) => HelpRequestedHandlers(this, args);

            // Null or empty hint text creates no tooltip.
            if (!string.IsNullOrEmpty(hintToolTip))
            {
                var toolTip = new ToolTip();
                toolTip.SetToolTip(pbHint_, hintToolTip);
            }
        }
    }
}
