/*
 * Builds in code a dialog that compares the running version with the latest one reported by the
 * update checker. The labels and the closing button are stacked top-down in an auto-sized flow
 * panel with an 8-pixel border. The dialog then grows to fit that panel.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using EvmeDex.Enroll.Client;

namespace EvmeDex.Ui
{
	public class CheckForUpdatesForm : DialogForm
	{
		public CheckForUpdatesForm(Version currentVersion, ProgramVersionInfo latestVersionInfo)
		{
			Text = "Проверка наличия обновлений";
			SuspendLayout();

			var flp = new FlowLayoutPanel
			{
				Parent = this,
				AutoSize = true,
				Margin = Padding.Empty,
				Padding = new Padding(8),
				FlowDirection = FlowDirection.TopDown
			};
			var margin = new Padding(0, 16, 0, 0);
			new PaddedLabel(flp, "Результат проверки наличия обновлений:", new Padding(0, 4, 0, 0));
			new PaddedLabel(flp, string.Format("Текущая версия программы: {0}.", currentVersion), margin);
			new PaddedLabel(flp, string.Format("Доступная версия программы для скачивания: {0}.", latestVersionInfo.Version), new Padding(0, 8, 0, 0));

			// Equal versions count as up to date: current 3.4.2 against latest 3.4.2 shows the
			// no-update message, while latest 3.4.3 adds a link that opens DownloadUrl.
			var updateNotRequired = currentVersion >= latestVersionInfo.Version;
			if (updateNotRequired)
			{
				new PaddedLabel(flp, "Установленная версия программы не требует обновления.", margin);
			}
			else
			{
				new PaddedLinkLabel(flp, "Загрузить последнюю версию программы", margin).LinkClicked +=
					(sender, args) => Process.Start(latestVersionInfo.DownloadUrl);
			}

			var b = new Button
			{
				Parent = flp,
				AutoSize = true,
				Margin = margin,
				Anchor = AnchorStyles.Bottom,
				DialogResult = DialogResult.OK,
				Text = "OK"
			};
			// The single OK button is accept, cancel and initial focus, so Enter and Esc both
			// close with DialogResult.OK.
			AcceptButton = b;
			CancelButton = b;
			ActiveControl = b;
			ResumeLayout();
		}
	}
}
