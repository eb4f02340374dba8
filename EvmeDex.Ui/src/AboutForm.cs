/*
 * Shows the about dialog: the program version, an image, environment details, a home-page link and
 * an optional update check. The optional gateway proxy factory passed to the constructor decides
 * two things. It controls whether the home-page URL is opened as is or first passed through the
 * factory, and whether the update button is shown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.Annotations;
using log4net;
using EvmeDex.Enroll.Client;
using EvmeDex.Ui.Resources;

namespace EvmeDex.Ui
{
	public class AboutForm : Form
	{
		private const string aboutUrl_ = "http://www.vendor.example/support/utilities/pki";
		private static readonly ILog Log = LogManager.GetLogger(typeof(ProgramUpdatesChecker));
		private readonly IGatewayProxyFactory gatewayProxyFactory_;
		private readonly Version currentProgramVersion_;
		private System.ComponentModel.IContainer components;
		private Button btnOk_;
		private Button btnCheckForUpdates_;
		private TextBox tbxEnvironmentInfo_;
		private Label lblEnvironmentInfo_;
		private PictureBox pbxIcon_;
		private Label lblVersion_;
		private Label lblCopyright_;
		private LinkLabel lblHomePage_;

		/// <summary>
		/// Used where no gateway is available: the update button stays hidden and the link opens
		/// the fixed URL directly.
		/// </summary>
		public AboutForm()
			: this(null)
		{
		}

		public AboutForm([CanBeNull] IGatewayProxyFactory gatewayProxyFactory)
		{
			gatewayProxyFactory_ = gatewayProxyFactory;
			currentProgramVersion_ = EvmeDexVersionInfo.Version;
			InitializeComponent();

			pbxIcon_.Image = ImageResources.AboutFormImage;
			lblVersion_.Text = string.Format("EvmeDex v{0}", currentProgramVersion_);
			lblHomePage_.LinkClicked +=
				(sender, args) => Process.Start(gatewayProxyFactory_ == null ? aboutUrl_ : gatewayProxyFactory_.GetResourceHttpUrl(aboutUrl_));
			tbxEnvironmentInfo_.Text = PkiEnvironment.GetEnvironmentInfo();
			btnCheckForUpdates_.Visible = gatewayProxyFactory_ != null;
		}

		/// <summary>
		/// Wired only to the update button, which is visible only when a factory was given. Any
		/// failure, including one inside the result dialog, is logged and shown in an error form
		/// owned by this dialog.
		/// </summary>
		private void CheckForUpdates(object sender, EventArgs args)
		{
			try
			{
				var checker = gatewayProxyFactory_.GetProgramUpdatesChecker();
				var latestVersionInfo = checker.GetLatestVersionInfo();
				new CheckForUpdatesForm(currentProgramVersion_, latestVersionInfo).ShowDialog(this);
			}
			catch (Exception e)
			{
				Log.Error("Не удалось проверить наличие обновлений:", e);
				ErrorInfoForm.ShowException("Не удалось проверить наличие обновлений:", e, this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.btnOk_ = new System.Windows.Forms.Button();
			this.btnCheckForUpdates_ = new System.Windows.Forms.Button();
			this.tbxEnvironmentInfo_ = new System.Windows.Forms.TextBox();
			this.lblEnvironmentInfo_ = new System.Windows.Forms.Label();
			this.pbxIcon_ = new System.Windows.Forms.PictureBox();
			this.lblVersion_ = new System.Windows.Forms.Label();
			this.lblCopyright_ = new System.Windows.Forms.Label();
			this.lblHomePage_ = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize) (this.pbxIcon_)).BeginInit();
			this.SuspendLayout();
			// 
			// btnOk_
			// 
			this.btnOk_.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOk_.AutoSize = true;
			this.btnOk_.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk_.Location = new System.Drawing.Point(268, 215);
			this.btnOk_.Name = "btnOk_";
			this.btnOk_.Size = new System.Drawing.Size(75, 23);
			this.btnOk_.TabIndex = 0;
			this.btnOk_.Text = "OK";
			this.btnOk_.UseVisualStyleBackColor = true;
			// 
			// btnCheckForUpdates_
			// 
			this.btnCheckForUpdates_.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCheckForUpdates_.AutoSize = true;
			this.btnCheckForUpdates_.Location = new System.Drawing.Point(12, 215);
			this.btnCheckForUpdates_.Name = "btnCheckForUpdates_";
			this.btnCheckForUpdates_.Size = new System.Drawing.Size(188, 23);
			this.btnCheckForUpdates_.TabIndex = 1;
			this.btnCheckForUpdates_.Text = "Проверить наличие обновлений...";
			this.btnCheckForUpdates_.UseVisualStyleBackColor = true;
			this.btnCheckForUpdates_.Click += CheckForUpdates;
			// 
			// tbxEnvironmentInfo_
			// 
			this.tbxEnvironmentInfo_.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tbxEnvironmentInfo_.BackColor = System.Drawing.SystemColors.Window;
			this.tbxEnvironmentInfo_.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxEnvironmentInfo_.Location = new System.Drawing.Point(12, 106);
			this.tbxEnvironmentInfo_.Multiline = true;
			this.tbxEnvironmentInfo_.Name = "tbxEnvironmentInfo_";
			this.tbxEnvironmentInfo_.ReadOnly = true;
			this.tbxEnvironmentInfo_.Size = new System.Drawing.Size(331, 100);
			this.tbxEnvironmentInfo_.TabIndex = 4;
			this.tbxEnvironmentInfo_.WordWrap = false;
			// 
			// lblEnvironmentInfo_
			// 
			this.lblEnvironmentInfo_.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblEnvironmentInfo_.AutoSize = true;
			this.lblEnvironmentInfo_.Location = new System.Drawing.Point(12, 90);
			this.lblEnvironmentInfo_.Name = "lblEnvironmentInfo_";
			this.lblEnvironmentInfo_.Size = new System.Drawing.Size(114, 13);
			this.lblEnvironmentInfo_.TabIndex = 5;
			this.lblEnvironmentInfo_.Text = "Сведения о системе:";
			// 
			// pbxIcon_
			// 
			this.pbxIcon_.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pbxIcon_.BackColor = System.Drawing.SystemColors.Control;
			this.pbxIcon_.Location = new System.Drawing.Point(263, 12);
			this.pbxIcon_.Name = "pbxIcon_";
			this.pbxIcon_.Size = new System.Drawing.Size(80, 80);
			this.pbxIcon_.TabIndex = 6;
			this.pbxIcon_.TabStop = false;
			// 
			// lblVersion_
			// 
			this.lblVersion_.AutoSize = true;
			this.lblVersion_.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
			this.lblVersion_.Location = new System.Drawing.Point(12, 12);
			this.lblVersion_.Name = "lblVersion_";
			this.lblVersion_.Size = new System.Drawing.Size(135, 13);
			this.lblVersion_.TabIndex = 7;
			this.lblVersion_.Text = "EvmeDex v3.4.2.00000";
			// 
			// lblCopyright_
			// 
			this.lblCopyright_.AutoSize = true;
			this.lblCopyright_.Location = new System.Drawing.Point(12, 36);
			this.lblCopyright_.Name = "lblCopyright_";
			this.lblCopyright_.Size = new System.Drawing.Size(200, 13);
			this.lblCopyright_.TabIndex = 8;
			this.lblCopyright_.Text = "© 2006-2010 Example Software ";
			// 
			// lblHomePage_
			// 
			this.lblHomePage_.AutoSize = true;
			this.lblHomePage_.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
			this.lblHomePage_.Location = new System.Drawing.Point(12, 59);
			this.lblHomePage_.Name = "lblHomePage_";
			this.lblHomePage_.Size = new System.Drawing.Size(112, 13);
			this.lblHomePage_.TabIndex = 9;
			this.lblHomePage_.TabStop = true;
			this.lblHomePage_.Text = "Домашняя страница";
			// 
			// AboutForm
			// 
			this.AcceptButton = this.btnOk_;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnOk_;
			this.ClientSize = new System.Drawing.Size(355, 250);
			this.Controls.Add(this.lblHomePage_);
			this.Controls.Add(this.lblCopyright_);
			this.Controls.Add(this.lblVersion_);
			this.Controls.Add(this.pbxIcon_);
			this.Controls.Add(this.lblEnvironmentInfo_);
			this.Controls.Add(this.tbxEnvironmentInfo_);
			this.Controls.Add(this.btnCheckForUpdates_);
			this.Controls.Add(this.btnOk_);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "О программе";
			((System.ComponentModel.ISupportInitialize) (this.pbxIcon_)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
