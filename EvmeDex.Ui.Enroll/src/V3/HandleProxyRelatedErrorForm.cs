/*
 * A dialog that shows an optional message and a proxy settings panel prefilled with the current
 * settings, so the user can change them after a connection problem. Save and Cancel close it
 * through their DialogResult values, and the caller then reads WebProxySettings, which reads the
 * panel's controls at that moment. When an exception is passed in, an extra button shows it in an
 * error info window.
 */
using System;
using System.Windows.Forms;
using EvmeDex.Configuration;

namespace EvmeDex.Ui.Enroll.V3
{
	public class HandleProxyRelatedErrorForm : DialogForm
	{
		private readonly ProxySettingsPanel pnlProxySettings_;
		private Button btnShowError_;

		public HandleProxyRelatedErrorForm(WebProxySettings currentProxySettings, [CanBeNull] Exception error, string infoMessage)
		{
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Изменение настроек прокси-сервера";
			SuspendLayout();

			var flp = new FlowLayoutPanel
				{
					Parent = this,
					AutoSize = true,
					Margin = Padding.Empty,
					Padding = new Padding(8),
					FlowDirection = FlowDirection.TopDown
				};

			if (!string.IsNullOrEmpty(infoMessage))
			{
				new CaptionLabel(infoMessage, flp, new Padding(0, 0, 0, 10));
			}

			pnlProxySettings_ = new ProxySettingsPanel
				{
					Parent = flp,
					Settings = currentProxySettings
				};

			// Must run before the Click subscription on the next line because it creates
			// btnShowError_. The button is always created but is hidden when error is null.
			SetupFooterButtons(flp, error != null);
			btnShowError_.Click += (sender, args) => ErrorInfoForm.ShowException("При соединении с сервером произошла ошибка:", error, this);
			
			ResumeLayout();
		}

		private void SetupFooterButtons(Control parent, bool showErroButton)
		{
			var flpButtons = new FlowLayoutPanel
				{
					Parent = parent,
					AutoSize = true,
					Margin = new Padding(0, 8, 0, 0),
					Anchor = (AnchorStyles.Bottom | AnchorStyles.Right),
					FlowDirection = FlowDirection.LeftToRight
				};

			// DialogResult.None keeps the dialog open after the error window is shown.
			btnShowError_ = new Button
				{
					Parent = flpButtons,
					AutoSize = true,
					Margin = new Padding(0, 0, 4, 0),
					DialogResult = DialogResult.None,
					Text = "Показать информацию об ошибке",
					Visible = showErroButton
				};

			var btnApply = new Button
				{
					Parent = flpButtons,
					AutoSize = true,
					Margin = new Padding(0, 0, 4, 0),
					DialogResult = DialogResult.OK,
					Text = "Сохранить настройки"
				};

			var btnCancel = new Button
				{
					Parent = flpButtons,
					AutoSize = true,
					Margin = Padding.Empty,
					DialogResult = DialogResult.Cancel,
					Text = "Отмена"
				};

			AcceptButton = btnApply;
			CancelButton = btnCancel;
			// Initial focus goes to Cancel rather than to Save.
			ActiveControl = btnCancel;
		}

		public WebProxySettings WebProxySettings
		{
			get { return pnlProxySettings_.Settings; }
		}
	}
}
