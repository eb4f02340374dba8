/*
 * A modal dialog shows an ImmutableRequestForm's details in a top-down flow. The secret phrase
 * panel and the Save button appear only when the form is in the New state. SecretPhrase reads and
 * writes the panel text, so a caller can preset it and read it back after an OK result.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Client;
using EvmeDex.Enroll.Interfaces;


namespace EvmeDex.Ui.Enroll.V3
{
    [DesignerCategory("NotDesignable")]
	public class RequestDetailsForm : DialogForm
	{
		private readonly SecretPhrasePanel pnlSecretPhrase_;

		public RequestDetailsForm(ImmutableRequestForm requestForm)
		{
			if (requestForm == null) {
				throw new ArgumentNullException("requestForm");
			}

			Text = "Данные запроса";

			SuspendLayout();

			var flpMain = new FlowLayoutPanel
			{
				Parent = this,
				AutoSize = true,
				Margin = Padding.Empty,
				Padding = new Padding(8),
				FlowDirection = FlowDirection.TopDown
			};

			// Dock.Fill (StretchedTableLayoutPanel) inside a FlowLayoutPanel gets no width under Mono.
			var pnlRequestDetails = new RequestFormDetailsPanel(requestForm) { Parent = flpMain, Dock = DockStyle.None };

			// The panel is created even when hidden, so SecretPhrase works for requests in any
			// state.
			this.pnlSecretPhrase_ = new SecretPhrasePanel
			{
				Parent = flpMain,
				Margin = new Padding(0, 8, 0, 0),
				Visible = requestForm.FormState == RequestFormState.New,
			};

			var flpButtons = new FlowLayoutPanel
			{
				Parent = flpMain,
				AutoSize = true,
				Margin = new Padding(0, 8, 0, 0),
				Anchor = AnchorStyles.Right | AnchorStyles.Bottom,
				FlowDirection = FlowDirection.LeftToRight
			};
			{
				// Save returns DialogResult.OK and is the accept button, so Enter triggers it.
				var btnSave = new Button
				{
					Parent = flpButtons,
					AutoSize = true,
					Margin = new Padding(0, 0, 4, 0),
					DialogResult = DialogResult.OK,
					Text = "Сохранить",
					Visible = requestForm.FormState == RequestFormState.New,
				};
				AcceptButton = btnSave;
				ActiveControl = btnSave;

				var btnCancel = new Button
				{
					Parent = flpButtons,
					AutoSize = true,
					Margin = Padding.Empty,
					DialogResult = DialogResult.Cancel,
					Text = "Отмена",
				};
				// Cancel is the cancel button, so Escape closes the dialog with
				// DialogResult.Cancel.
				CancelButton = btnCancel;
			}

			ResumeLayout();
		}

		public string SecretPhrase
		{
			get { return pnlSecretPhrase_.Text; }
			set { pnlSecretPhrase_.Text = value; }
		}
	}
}
