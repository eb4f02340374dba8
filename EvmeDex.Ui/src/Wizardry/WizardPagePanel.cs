/*
 * Base for the owner-drawn panels of wizard pages, holding the owning page their text comes from,
 * a shared top-left, ellipsis-trimmed text format and an inset constant.
 */
namespace EvmeDex.Ui.Wizardry {
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	[DesignerCategory("NotDesignable")]
	internal abstract class WizardPagePanel : Panel {

		protected readonly StringFormat textFormat_;
		private readonly WizardPage owner_;
		protected const int HEADER_TEXT_PADDING = 8;

		protected WizardPagePanel(WizardPage owner) {
			owner_ = owner;

			textFormat_ = StringFormat.GenericDefault;
			textFormat_.LineAlignment = StringAlignment.Near;
			textFormat_.Alignment = StringAlignment.Near;
			textFormat_.Trimming = StringTrimming.EllipsisCharacter;

			this.Margin = Padding.Empty;
			this.Padding = Padding.Empty;

			// Owner drawing with double buffering avoids flicker, and ResizeRedraw repaints the
			// whole panel on resize because the text layout depends on its size.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.SetStyle(ControlStyles.UserPaint, true);
		}

		protected WizardPage Owner {
			get { return owner_; }
		}
	}
}
