/*
 * Builds a fixed-size settings dialog with two tabs, one editing web proxy settings and one
 * editing certificate-request mode settings, each panel seeded from the constructor arguments. The
 * constructor lays out a two-row table: the tabs fill the upper row and OK/Cancel buttons sit in
 * the lower one. Callers read the edited values back through the two properties, which forward to
 * the panels.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EvmeDex.Ui.Resources;
using AnchorStyles = System.Windows.Forms.AnchorStyles;
using FlowDirection = System.Windows.Forms.FlowDirection;

namespace EvmeDex.Ui.Enroll
{
	[DesignerCategory("NotDesignable")]
	public class EditSettingsForm :
		Form
	{
		private readonly ProxySettingsPanel pnlProxySettings_;
		private readonly CertReqModeSettingsPanel pnlCertReqModeSettings_;

		public EditSettingsForm( [NotNull] HelpProvider helpProvider, EvmeDex.Configuration.WebProxySettings webProxySettings, EvmeDex.Configuration.CertReqModeSettings certReqModeSettings, EvmeDex.Configuration.CertReqMode defaultCertReqMode, bool hideWebProxySettings )
		{
			MaximizeBox = false;
			MinimizeBox = false;

			ShowIcon = true;
			ShowInTaskbar = true;
			Icon = ImageResources.EvmeDexIcon;

			FormBorderStyle = FormBorderStyle.Fixed3D;
			StartPosition = FormStartPosition.CenterScreen;
			Size = new Size( 500, 270 );
			Text = "Настройки";

			// Layout is suspended while children are added, so it runs once at ResumeLayout
			// instead of after every parent assignment.
			SuspendLayout();

			var pnlMain = new StretchedTableLayoutPanel( 1, 2 ) {
				Parent = this,
				Padding = new Padding( 8 ),
			};
			// The first row takes all remaining height for the tabs; the second row shrinks to fit
			// the footer buttons.
			pnlMain.RowStyles.Add( new RowStyle( SizeType.Percent, 100 ) );
			pnlMain.RowStyles.Add( new RowStyle( SizeType.AutoSize ) );

			var tabMain = new TabControl() {
				Parent = pnlMain,
				Margin = Padding.Empty,
				Dock = DockStyle.Fill,
			};

			// The proxy panel is always created, even when its tab is hidden, so the
			// WebProxySettings property still returns the passed-in settings.
			pnlProxySettings_ = new ProxySettingsPanel() {
				Parent = CreateTabPage( tabMain, "Прокси-сервер", !hideWebProxySettings ),
				Settings = webProxySettings
			};
			pnlCertReqModeSettings_ = new CertReqModeSettingsPanel( helpProvider, defaultCertReqMode ) {
				Parent = CreateTabPage( tabMain, "Режим программы", true ),
				Settings = certReqModeSettings
			};

			SetupFooterButtons( pnlMain );

			ResumeLayout();
		}

		/// <summary>
		/// When visible is false the page gets no parent, so it is never added to the tab control.
		/// </summary>
		private static TabPage CreateTabPage( Control parent, string text, bool visible )
		{
			return new TabPage() {
				Parent = visible ? parent : null,
				Dock = DockStyle.Fill,
				Padding = new Padding( 4, 8, 4, 8 ),
				UseVisualStyleBackColor = true,
				Text = text
			};
		}

		private void SetupFooterButtons( Control parent )
		{
			var pnlButtons = new FlowLayoutPanel() {
				Parent = parent,
				AutoSize = true,
				Margin = new Padding(0, 8, 0, 0),
				Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
				FlowDirection = FlowDirection.LeftToRight,
			};

			var btnOk = new Button() {
				Parent = pnlButtons,
				AutoSize = true,
				Margin = new Padding( 0, 0, 4, 0 ),
				DialogResult = DialogResult.OK,
				Text = "Сохранить настройки"
			};
			var btnCancel = new Button() {
				Parent = pnlButtons,
				AutoSize = true,
				Margin = Padding.Empty,
				DialogResult = DialogResult.Cancel,
				Text = "Отмена"
			};

			// Enter and Esc map to the two buttons, whose DialogResult values close a modal dialog
			// with OK or Cancel; initial focus goes to Cancel.
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			ActiveControl = btnCancel;
		}

		public EvmeDex.Configuration.WebProxySettings WebProxySettings {
			get { return pnlProxySettings_.Settings; }
		}

		public EvmeDex.Configuration.CertReqModeSettings CertReqModeSettings {
			get { return pnlCertReqModeSettings_.Settings; }
		}
	}
}
