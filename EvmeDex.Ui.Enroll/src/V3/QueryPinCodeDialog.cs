/*
 * A prompt for a token PIN: a masked text box of up to 16 characters with Enter and Cancel
 * buttons. The buttons close the dialog through their DialogResult values, and the caller then
 * reads PinCode. PinCode returns the text box contents no matter which button closed the dialog.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace EvmeDex.Ui.Enroll.V3
{
	[DesignerCategory("NotDesignable")]
	public class QueryPinCodeDialog : DialogForm
	{
		private readonly TextBox tbxPinCode_;

		public QueryPinCodeDialog()
		{
			Text = "Запрос pin-кода";
			SuspendLayout();

			var flp = new FlowLayoutPanel
			{
				Parent = this,
				AutoSize = true,
				Margin = Padding.Empty,
				Padding = new Padding(8, 14, 8, 0),
				FlowDirection = FlowDirection.TopDown,
			};

			new CaptionLabel("Введите pin-код для доступа к руТокену:", flp);
			tbxPinCode_ = new TextBox
				{
					Parent = flp,
					Anchor = (AnchorStyles.Left | AnchorStyles.Right),
					MaxLength = 16,
					UseSystemPasswordChar = true
				};

			var flpButtons = new FlowLayoutPanel
			{
				Parent = flp,
				AutoSize = true,
				Margin = new Padding(0, 6, 0, 0),
				Padding = Padding.Empty,
				Anchor = AnchorStyles.Bottom,
				FlowDirection = FlowDirection.LeftToRight,
			};

			var btnOk = new Button
			{
				Parent = flpButtons,
				AutoSize = true,
				Margin = new Padding(0, 0, 4, 0),
				Padding = new Padding(6, 0, 6, 0),
				DialogResult = DialogResult.OK,
				Text = "Ввод"
			};

			// The Enter key presses btnOk, which closes the dialog with OK.
			AcceptButton = btnOk;

			var btnCancel = new Button
				{
					Parent = flpButtons,
					AutoSize = true,
					Margin = Padding.Empty,
					Padding = Padding.Empty,
					DialogResult = DialogResult.Cancel,
					Text = "Отмена"
				};

			// The Escape key presses btnCancel, which closes the dialog with Cancel.
			CancelButton = btnCancel;

			ResumeLayout(true);
		}

		public string PinCode
		{
			get { return tbxPinCode_.Text; }
		}
	}
}
