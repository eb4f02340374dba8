/*
 * Second page of the offline wizard, which shows the loaded request form and, for new forms, a
 * secret phrase field. InitState rebuilds the page body on each call.
 */
using System;
using System.Windows.Forms;

using EvmeDex.Enroll;
using EvmeDex.Enroll.Client;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.Ui.Wizardry;


namespace EvmeDex.Ui.Enroll.V3
{
	public class RequestDetailsWP : StandardWizardPage
	{
		public RequestDetailsWP() : base(BodyContentStyle.Filled)
		{
			Title = "Реквизиты запроса";
		}
		
		public void InitState([NotNull] ImmutableRequestForm requestForm)
		{
			if (requestForm == null) throw new ArgumentNullException("requestForm");

			// Old controls are removed first, so repeated calls do not stack panels.
			PageBodyPanel.Controls.Clear();

			var pc = new StretchedTableLayoutPanel(1, 3);
			pc.Parent = PageBodyPanel;
			pc.Padding = new Padding(10);
			pc.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			pc.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			pc.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			
			var panel = new RequestFormDetailsPanel(requestForm) { Parent = pc };
			
			pnlSecretPhrase_ = new SecretPhrasePanel
			{
				Margin = new Padding(0, 8, 0, 0),
				Visible = requestForm.FormState == RequestFormState.New
			};
			// Placed in row 2 so the stretching middle row keeps it at the bottom.
			pc.Controls.Add(pnlSecretPhrase_, 0, 2);
		}

		public string SecretPhrase
		{
			get { return pnlSecretPhrase_.Text; }
		}

		private SecretPhrasePanel pnlSecretPhrase_;
	}
}
