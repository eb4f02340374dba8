/*
 * Shows an exception in a modal window: ShowException creates the form, runs ShowDialog and
 * disposes it afterwards. The constructor fills the title, widens the form to fit it, and fills
 * two text boxes: the inner-message chain and the full details plus environment info. It also
 * shows the help button only when a help provider is passed. The first Load collapses the details
 * pane. After that, the details button toggles ShowDetails and HideDetails through
 * showingDetails_, and both reset the client height.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace EvmeDex.Ui
{
	/// <summary>
	/// Modal error window with a short message chain, a collapsible technical details pane and an
	/// optional help button.
	/// </summary>
	public class ErrorInfoForm : Form
	{
		private bool formLoaded_;
		/// <summary>
		/// Set only by ShowDetails and HideDetails, so the details button flips to the opposite
		/// state on each click.
		/// </summary>
		private bool showingDetails_;
		private Label lblTitle_;
		private Label lblDetails_;
		private TextBox tbxMessage_;
		private TextBox tbxDetails_;
		private Button btnOk_;
		private Button btnDetails_;
		private Button btnHelp_;

		public static void ShowException(string title, Exception exception, IWin32Window owner)
		{
			ShowException(title, exception, owner, null);
		}

		/// <summary>
		/// A null helpProvider is allowed; it only hides the help button.
		/// </summary>
		public static void ShowException(string title, Exception exception, IWin32Window owner, HelpProvider helpProvider)
		{
			using (var frm = new ErrorInfoForm(title, exception, helpProvider))
				frm.ShowDialog(owner);
		}

		/// <summary>
		/// Private; instances are created and disposed only through ShowException.
		/// </summary>
		private ErrorInfoForm(string title, Exception exception, HelpProvider helpProvider)
		{
			InitializeComponent();
			lblTitle_.Text = title;

			// Widens the form when the title is wider than its label, so a long title is not
			// clipped.
			UpdateSize(title);


			// The short message lists each exception's Message, outer to inner, one per line.
			tbxMessage_.Text = BuildDetailedMessage(exception).NormalizeNewLineCharacters();
			var messageBuilder = new StringBuilder();
			// Formatting the exception with {0} uses its ToString, so the details include the
			// type, messages and stack trace, not just Message.
			messageBuilder.AppendFormat("{0}{1}", exception, Environment.NewLine);
			messageBuilder.AppendLine();
			messageBuilder.AppendLine(PkiEnvironment.GetEnvironmentInfo());
			// Details hold the full exception text followed by a blank line and environment info.
			tbxDetails_.Text = messageBuilder.ToString().NormalizeNewLineCharacters();

			// Visibility follows helpProvider once at construction; the click handler captures the
			// same helpProvider and exception.
			btnHelp_.Visible = helpProvider != null;
			btnHelp_.Click += 
				(sender, args) =>
				{
					if (helpProvider == null)
						return;
					helpProvider.ShowHelp(exception);
				};
			Load +=
				(sender, e) =>
				{
					// Load runs once per show; the flag keeps the details pane collapsed only on
					// the first load.
					if (formLoaded_)
						return;
					formLoaded_ = true;
					HideDetails();
				};
		}

		private void InitializeComponent()
		{
			this.btnOk_ = new System.Windows.Forms.Button();
			this.lblTitle_ = new System.Windows.Forms.Label();
			this.tbxMessage_ = new System.Windows.Forms.TextBox();
			this.tbxDetails_ = new System.Windows.Forms.TextBox();
			this.lblDetails_ = new System.Windows.Forms.Label();
			this.btnDetails_ = new System.Windows.Forms.Button();
			this.btnHelp_ = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnOk_
			// 
			this.btnOk_.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk_.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk_.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk_.Location = new System.Drawing.Point(458, 16);
			this.btnOk_.Name = "btnOk_";
			this.btnOk_.Size = new System.Drawing.Size(104, 23);
			this.btnOk_.TabIndex = 0;
			this.btnOk_.Text = "Закрыть";
			// 
			// lblTitle_
			// 
			this.lblTitle_.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblTitle_.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblTitle_.Location = new System.Drawing.Point(16, 16);
			this.lblTitle_.Name = "lblTitle_";
			this.lblTitle_.Size = new System.Drawing.Size(426, 16);
			this.lblTitle_.TabIndex = 1;
			this.lblTitle_.Text = "Во время выполнения произошла следующая необработанная ошибка:";
			// 
			// tbxMessage_
			// 
			this.tbxMessage_.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tbxMessage_.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxMessage_.Location = new System.Drawing.Point(16, 40);
			this.tbxMessage_.Multiline = true;
			this.tbxMessage_.Name = "tbxMessage_";
			this.tbxMessage_.ReadOnly = true;
			this.tbxMessage_.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbxMessage_.Size = new System.Drawing.Size(426, 56);
			this.tbxMessage_.TabIndex = 2;
			// 
			// tbxDetails_
			// 
			this.tbxDetails_.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tbxDetails_.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxDetails_.Location = new System.Drawing.Point(16, 131);
			this.tbxDetails_.Multiline = true;
			this.tbxDetails_.Name = "tbxDetails_";
			this.tbxDetails_.ReadOnly = true;
			this.tbxDetails_.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbxDetails_.Size = new System.Drawing.Size(428, 132);
			this.tbxDetails_.TabIndex = 3;
			this.tbxDetails_.WordWrap = false;
			this.tbxDetails_.KeyDown += tbxInfo_KeyDown;
			// 
			// lblDetails_
			// 
			this.lblDetails_.AutoSize = true;
			this.lblDetails_.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblDetails_.Location = new System.Drawing.Point(16, 113);
			this.lblDetails_.Name = "lblDetails_";
			this.lblDetails_.Size = new System.Drawing.Size(77, 13);
			this.lblDetails_.TabIndex = 4;
			this.lblDetails_.Text = "Подробности:";
			// 
			// btnDetails_
			// 
			this.btnDetails_.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnDetails_.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDetails_.Location = new System.Drawing.Point(458, 45);
			this.btnDetails_.Name = "btnDetails_";
			this.btnDetails_.Size = new System.Drawing.Size(104, 23);
			this.btnDetails_.TabIndex = 5;
			this.btnDetails_.Text = "Подробности >>";
			this.btnDetails_.Click += btnDetails__Click;
			// 
			// btnHelp_
			// 
			this.btnHelp_.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHelp_.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnHelp_.Location = new System.Drawing.Point(458, 73);
			this.btnHelp_.Name = "btnHelp_";
			this.btnHelp_.Size = new System.Drawing.Size(104, 23);
			this.btnHelp_.TabIndex = 6;
			this.btnHelp_.Text = "Помощь...";
			// 
			// ErrorInfoForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOk_;
			this.ClientSize = new System.Drawing.Size(580, 284);
			this.Controls.Add(this.btnHelp_);
			this.Controls.Add(this.btnDetails_);
			this.Controls.Add(this.lblDetails_);
			this.Controls.Add(this.tbxDetails_);
			this.Controls.Add(this.tbxMessage_);
			this.Controls.Add(this.lblTitle_);
			this.Controls.Add(this.btnOk_);
			this.DoubleBuffered = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(575, 140);
			this.Name = "ErrorInfoForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Информация об ошибке";
			this.SizeChanged += ErrorInfoForm_SizeChanged;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void UpdateSize(string title)
		{
			// Example: a 500-pixel title on a 426-pixel label widens the form by 74 pixels.
			var titleSize = lblTitle_.CreateGraphics().MeasureString(title, lblTitle_.Font).ToSize();
			// The form only grows here; a title shorter than the label leaves the width unchanged.
			if (lblTitle_.Width < titleSize.Width)
				Width += titleSize.Width - lblTitle_.Width;
		}

		private void btnDetails__Click(object sender, EventArgs e)
		{
			if (showingDetails_)
				HideDetails();
			else
				ShowDetails();
		}

		private void ShowDetails()
		{
			btnDetails_.Text = "<< Подробности";
			lblDetails_.Visible = true;
			tbxDetails_.Visible = true;

			// Bottom margin mirrors the title's top offset; the expanded height never drops below
			// 300.
			var selfHeight = tbxDetails_.Top + tbxDetails_.Height + lblTitle_.Top;
			// With the designer layout, 131 + 132 + 16 = 279, so the floor raises the height to
			// 300.
			selfHeight = selfHeight < 300 ? 300 : selfHeight;
			ClientSize = new System.Drawing.Size(ClientSize.Width, selfHeight);
			showingDetails_ = true;
		}

		private void HideDetails()
		{
			btnDetails_.Text = "Подробности >>";
			lblDetails_.Visible = false;
			tbxDetails_.Visible = false;
			// With the designer layout, the collapsed client height is 40 + 56 + 16 = 112.
			ClientSize = new System.Drawing.Size(ClientSize.Width, tbxMessage_.Top + tbxMessage_.Height + lblTitle_.Top);
			showingDetails_ = false;
		}

		/// <summary>
		/// While details are hidden the height is pinned to the message box, so resizing changes
		/// only the width.
		/// </summary>
		private void ErrorInfoForm_SizeChanged(object sender, EventArgs e)
		{
			// Setting ClientSize here raises SizeChanged again, but the second pass sets the same
			// height, so the handler settles.
			if (!tbxDetails_.Visible)
				ClientSize = new System.Drawing.Size(ClientSize.Width, tbxMessage_.Top + tbxMessage_.Height + lblTitle_.Top);
		}

		/// <summary>
		/// Ctrl+A selects all text in the details box.
		/// </summary>
		private void tbxInfo_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Control && e.KeyCode == Keys.A)
				((TextBox) sender).SelectAll();
		}

		private static string BuildDetailedMessage(Exception e)
		{
			var messageBuilder = new StringBuilder();
			// Walks outward to inner until InnerException is null; a null exception yields an
			// empty string.
			for (; e != null; e = e.InnerException)
				messageBuilder.AppendLine(e.Message);
			return messageBuilder.ToString();
		}
	}
}
