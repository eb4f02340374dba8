/*
 * The opening wizard page, with introductory text and a link that opens a video guide. The guide's
 * address is resolved through the gateway proxy factory's GetResourceHttpUrl and stored as the
 * link's data.
 */
using System.Diagnostics;
using System.Windows.Forms;
using EvmeDex.Enroll.Client;
using EvmeDex.Ui.Wizardry;

namespace EvmeDex.Ui.Enroll.V3
{
	internal class IntroWP : StandardWizardPage
	{
		const string videoGuideUrl_ = "http://www.vendor.example/files/picfiles/present_EvmeDex-OnlineClient.zip";

		public IntroWP([NotNull] IGatewayProxyFactory gatewayProxyFactory) : base(BodyContentStyle.Filled)
		{
			SuspendLayout();

			Title = "Начало работы";
			
			var tlp = new StretchedTableLayoutPanel(1, 0) { Parent = PageBodyPanel, Padding = new Padding(10)};

			new PaddedLabel(tlp, "Данная программа предназначена для получения сертификатов ЭЦП (электронной\r\nцифровой подписи), необходимых для работы в системе Вектор-Отчёт и других\r\nсервисах компании Примерсофт.", new Padding(0));
			new PaddedLabel(tlp, "Перед началом работы ознакомьтесь с видеоруководством:", new Padding(0, 20, 0, 4));

			var videoGuideUrl = gatewayProxyFactory.GetResourceHttpUrl(videoGuideUrl_);
			PaddedLinkLabel ll = new PaddedLinkLabel(tlp, "• Смотреть видеоруководство", new Padding(10, 4, 0, 0));
			// The link area starts at index 2, after the bullet and the space, so only the words
			// are clickable. The resolved address is carried as LinkData.
			ll.Links.Add(2, ll.Text.Length - 2, videoGuideUrl);

			// Process.Start on an address string hands it to the shell, which opens it with the
			// default handler.
			ll.LinkClicked += (sender, args) => Process.Start(args.Link.LinkData as string);

			new PaddedLabel(tlp, "В любой момент времени по ссылке «Инструкция» в левом нижнем углу вам доступно \r\nподробное руководство пользователя.", new Padding(0, 20, 0, 4));
			new PaddedLabel(tlp, "Нажмите на кнопку «Далее», чтобы приступить к работе.", new Padding(0, 20, 0, 4));

			ResumeLayout(false);
		}
	}
}
