/*
 * A wizard page that puts instructions above a key container list and swaps its title to a wait
 * message while the list refreshes. The list's BeforeRefresh and AfterRefresh events both go
 * through SetTitle, which repaints the owning wizard so the changed title shows at once.
 */
using System.ComponentModel;
using System.Windows.Forms;
using EvmeDex.Ui.Wizardry;

namespace EvmeDex.Ui.Enroll
{
	[DesignerCategory("NotDesignable")]
	internal class KeyContainersListWP : StandardWizardPage
	{
		const string defaultTitle_ = "Установка сертификатов";

		public KeyContainersListWP() : base(BodyContentStyle.Filled)
		{
			const int pad = 10;
			SuspendLayout();

			Title = defaultTitle_;

			var tlp = new StretchedTableLayoutPanel(1, 2) { Parent = PageBodyPanel, Padding = new Padding(pad) };
			tlp.RowStyles.Add(new RowStyle(SizeType.AutoSize));
			// The instruction row sizes to its label, and the list takes all remaining height.
			tlp.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

			new PaddedLabel(tlp, "Вставьте ключевой носитель (Рутокен, дискету) и нажмите «Обновить».\r\nОтметьте в списке нужные сертификаты и нажмите «Установить».\r\nЕсли рядом с нужным сертификатом написано «Нет сертификата», нажмите «Загрузить сертификаты».\r\nПри наличии нескольких ключевых носителей выполните нужные действия с каждым из них.", new Padding(0, 0, 0, 8));

			var keyContainersList = new KeyContainersList { Parent = tlp };
			keyContainersList.BeforeRefresh += (sender, args) => SetTitle("Подождите, идет поиск сертификатов для установки...");
			keyContainersList.AfterRefresh += (sender, args) => SetTitle(defaultTitle_);

			ResumeLayout(false);
		}

		private void SetTitle(string title)
		{
			Title = title;
			// Refreshes the owning wizard right away so the new title is drawn before the refresh
			// work goes on.
			Owner.Refresh();
		}
	}
}
