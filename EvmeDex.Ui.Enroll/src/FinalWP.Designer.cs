namespace EvmeDex.Ui.Enroll
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;

	using EvmeDex.Ui.Wizardry;

	internal class FinalWP : StandardWizardPage
	{
		private readonly string[] lblTexts_;
		private readonly FlowLayoutPanel pnlVrt_;
		private CheckBox cbxPrintForm_;
		private string formFullname_;

		public FinalWP(bool centerContentVertically, string[] lblTexts)
			: base(centerContentVertically ? BodyContentStyle.CenteredVertically : BodyContentStyle.Filled)
		{
			this.lblTexts_ = lblTexts;

			this.pnlVrt_ = new FlowLayoutPanel
			{
				Parent = this.PageBodyPanel,
				AutoSize = true,
				Padding = new Padding(10),
				FlowDirection = FlowDirection.TopDown
			};

			this.Reset();
		}

		public string OutputFolderName
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Запрос на сертификат");
			}
		}

		public void Reset()
		{
			this.Title = "Подождите, идет формирование запроса...";
			this.Description = string.Empty;
			this.pnlVrt_.Controls.Clear();
			this.Refresh();
		}

		public void DisplaySuccess(string reqFilename, string formFilename, string privateDataFilename, bool showPrintFormCheckBox)
		{
			this.SuspendLayout();

			this.Title = "Запрос успешно создан";

			var flpHrz = new FlowLayoutPanel
			{
				Parent = this.pnlVrt_,
				AutoSize = true,
				FlowDirection = FlowDirection.LeftToRight
			};

			new PaddedLabel(flpHrz, "Необходимые файлы сохранены в папке Запрос на сертификат\r\nна Рабочем столе.", Padding.Empty);

			var ebtn = new Button
			{
				Parent = flpHrz,
				AutoSize = true,
				Text = "Открыть папку"
			};

			ebtn.Click += (sender, e) =>
			{
				var dir = this.OutputFolderName;
				if (Directory.Exists(dir))
				{
					Process.Start(dir);
				}
			};

			var lblps = new Padding(0, 10, 0, 0);

			new PaddedLabel(this.pnlVrt_, string.Format(this.lblTexts_[0], reqFilename, privateDataFilename), lblps);

			if (!string.IsNullOrEmpty(this.lblTexts_[1]))
			{
				new PaddedLabel(this.pnlVrt_, this.lblTexts_[1], lblps);
			}

			var fk = new PaddedLinkLabel(this.pnlVrt_, string.Format(this.lblTexts_[2], formFilename), lblps);
			this.formFullname_ = Path.Combine(this.OutputFolderName, formFilename);
			fk.Links.Add(fk.Text.IndexOf(formFilename), formFilename.Length, this.formFullname_);

			fk.LinkClicked +=
				delegate(object sender, LinkLabelLinkClickedEventArgs e)
				{
					Process.Start(e.Link.LinkData as string);
				};

			if (showPrintFormCheckBox)
			{
				this.cbxPrintForm_ = new CheckBox
				{
					Parent = this.pnlVrt_,
					AutoSize = true,
					Margin = new Padding(2, 20, 0, 0),
					CheckAlign = ContentAlignment.MiddleLeft,
					Text = "Распечатать бланк запроса на сертификат",
					Checked = true
				};
			}

			this.ResumeLayout(false);
			this.Refresh();
		}

		public void DisplayFailure(Exception e)
		{
			var cae = e as EvmeDex.PInvoke.CryptoApi.CryptoApiException;
			var canceled = cae != null && cae.ErrorCode == unchecked ((int)0x8010006E);

			this.SuspendLayout();

			this.Title = "Операция была прервана";
			this.Description = canceled
								? "Действие было отменено пользователем."
								: "В процессе формирования запроса произошла ошибка.";

			if (!canceled)
			{
				ErrorInfoForm.ShowException("В процессе формирования запроса произошла ошибка:", e, this);

				if (cae != null && cae.ErrorCode == unchecked ((int)0x8009000F))
				{
					#region Can not open key container with auto-generated name - have to check registry

					new PaddedLabel(this.pnlVrt_, "Не удалось создать ключевой контейнер с автоматически сформированным именем,\r\n\t\t\t\t\t\tнесмотря на то, что в процессе его выбора ключевых контейнеров с таким именем\r\n\t\t\t\t\t\tв системе обнаружено не было. Эта ошибка может быть вызвана тем, что в реестре\r\n\t\t\t\t\t\tбыл сохранен пароль на ключевой контейнер, расположенный на съемном носителе,\r\n\t\t\t\t\t\tс таким же именем. Удалите сохраненные пароли при помощи оснастки КриптоПро\r\n\t\t\t\t\t\tи повторите попытку формирования запроса.", new Padding(0, 10, 0, 0));

					#endregion
				}
			}

			this.ResumeLayout(false);

			this.Refresh();

			this.Owner.BackEnabled = true;
		}

		public void PrintFormIfNecessary()
		{
			if (this.cbxPrintForm_ == null ||
					!this.cbxPrintForm_.Checked)
			{
				return;
			}

			FormViewerForm.ShowModal(this.formFullname_, this);
		}
	}
}
