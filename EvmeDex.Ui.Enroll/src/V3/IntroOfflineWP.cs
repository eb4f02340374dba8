/*
 * First page of the offline wizard, with introductory text and a picker for the request form XML
 * file. Next is enabled only while a file name is chosen. On leaving the page, the file is
 * deserialized into a RequestForm and wrapped as the ImmutableRequestForm that later pages read.
 * On any failure the error is logged and shown as a warning, and the page switch is cancelled.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;

using log4net;

using EvmeDex.Enroll.Client;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.Ui.Wizardry;


namespace EvmeDex.Ui.Enroll.V3
{	
	internal class IntroOfflineWP : StandardWizardPage
	{
		public IntroOfflineWP() : base(BodyContentStyle.Filled)
		{
			SuspendLayout();

			Title = "Начало работы";

			var pc = new StretchedTableLayoutPanel(1, 0);
			pc.Parent = PageBodyPanel;
			pc.Padding = new Padding(10);

			new PaddedLabel
			(
				pc,
				"Данная программа предназначена для получения сертификатов ЭЦП (электронной\r\n" +
				"цифровой подписи), необходимых для работы в системе Сфера-Отчет и других\r\n" +
				"сервисах компании Сфера Софт.",
				Padding.Empty
			);

			var topMargin = new Padding(0, 20, 0, 4);

			new PaddedLabel
			(
				pc,
				"В любой момент времени по ссылке «Инструкция» в левом нижнем углу вам доступно \r\n" +
				"подробное руководство пользователя.",
				topMargin
			);

			new PaddedLabel
			(
				pc,
				@"Выберите файл с формой запроса на сертификат:",
				topMargin
			);

			fnpRequestForm_ = new RequestFormFileNamePicker();
			fnpRequestForm_.Parent = pc;
			fnpRequestForm_.FileNameChanged += (sender, args) => { SyncNavigationButtonsState(); };

			// An empty label used only for its top margin, which adds space below the picker.
			new PaddedLabel(pc, string.Empty, topMargin);

			ResumeLayout(false);
		}

		public void SyncNavigationButtonsState()
		{
			// Does nothing while Owner is null; the offline wizard also calls this on load.
			if (Owner != null)
			{
				Owner.NextEnabled = !string.IsNullOrEmpty(fnpRequestForm_.FileName);
			}
		}

		public ImmutableRequestForm RequestForm { get; private set; }
		
		public override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
		{			
			string requestFormFile = fnpRequestForm_.FileName;
			try
			{
				using (FileStream fs = File.OpenRead(requestFormFile))
				{
					var formatter = new XmlSerializer(typeof(RequestForm));
					var rawRequestForm = (RequestForm)formatter.Deserialize(fs);
					// Assigned only after a full deserialize, so a failed load keeps the
					// previously loaded form.
					RequestForm = new ImmutableRequestForm(rawRequestForm);
				}
			}
			catch (Exception exc)
			{
				string errorMsg = string.Format("Не удалось загрузить форму запроса на сертификат из файла {0}.", requestFormFile);
				Log.Error(errorMsg, exc);
				ShowWarning(errorMsg + " " + exc.Message);

				// Cancelling keeps the user on this page to pick another file.
				e.Cancel = true;
			}
		}
		
		private static readonly ILog Log = LogManager.GetLogger(typeof(IntroOfflineWP));

		private readonly RequestFormFileNamePicker fnpRequestForm_;

		private class RequestFormFileNamePicker : FileNamePicker
		{
			public RequestFormFileNamePicker() : base("xml", "Файлы форм запросов|*.xml|Все файлы|*.*", "Выберите форму запроса на сертификат")
			{
			}
		}
	}
}
