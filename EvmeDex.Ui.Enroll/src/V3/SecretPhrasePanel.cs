/*
 * Shows a gray panel for an optional secret phrase: a caption, a horizontally stretched text box
 * and a note that the phrase may be needed to revoke the certificate. Text maps onto the text box,
 * and the getter returns String.Empty for a null or empty value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace EvmeDex.Ui.Enroll.V3
{
	[DesignerCategory("NotDesignable")]
	internal class SecretPhrasePanel : StretchedTableLayoutPanel
	{
		private readonly TextBox tbxSecretPhrase_;

		public SecretPhrasePanel()
			: base(1, 0)
		{
			this.Padding = new Padding(2);
			this.BackColor = Color.FromArgb(211, 211, 211);

			new CaptionLabel("Кодовая фраза:", this);
			tbxSecretPhrase_ = new TextBox { Parent = this, Margin = new Padding(2), Anchor = AnchorStyles.Left | AnchorStyles.Right };
			new CaptionLabel("Кодовую фразу указывать не обязательно, она может потребоваться вам\r\nдля отзыва сертификата.", this);
		}

		public override string Text
		{
			// Never returns null, so callers such as ReneweeSelectionWP.SecretPhrase can pass the
			// value on without a null check.
			get { return String.IsNullOrEmpty(tbxSecretPhrase_.Text) ? String.Empty : tbxSecretPhrase_.Text; }
			set { tbxSecretPhrase_.Text = value; }
		}
	}
}
