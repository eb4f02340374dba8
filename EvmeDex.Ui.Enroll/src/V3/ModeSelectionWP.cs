/*
 * A wizard page offers two enrollment modes as radio buttons, each with an indented, smaller
 * description label beneath it. Each button's Tag holds its EnrollmentMode value. Their shared
 * CheckedChanged handler copies the sender's Tag into SelectedMode, which the wizard reads to
 * learn the user's choice.
 */
using System.Drawing;
using System.Windows.Forms;
using EvmeDex.Ui.Wizardry;


namespace EvmeDex.Ui.Enroll.V3
{
	internal class ModeSelectionWP : StandardWizardPage
	{
		public ModeSelectionWP()
			: base(BodyContentStyle.Filled)
		{
			SuspendLayout();
			
			Title = "Выбор режима работы";

			var mainPanel = new StretchedTableLayoutPanel(1, 0)
			{
				Parent = PageBodyPanel,
				Padding = new Padding(10),
			};

			new PaddedLabel(mainPanel, "Выберите режим работы:", new Padding(0, 0, 0, 4));

			// The Normal button starts checked, but its handler is attached only after the
			// initializer runs, so that initial check raises no event. SelectedMode keeps the
			// enum's default value until the user changes the choice.
			var rbtnNormalMode = new RadioButton
			{
				Parent = mainPanel,
				AutoSize = true,
				Margin = new Padding(3, 3, 3, 0),
				Tag = CertificateEnrollmentWizard.EnrollmentMode.Normal,
				Text = "Получить сертификат",
				Checked = true,
			};
			rbtnNormalMode.CheckedChanged += UpdateSelectedMode;
			// The bold font is built from the button's current font with Bold added to its
			// existing style.
			rbtnNormalMode.Font = new Font(rbtnNormalMode.Font, rbtnNormalMode.Font.Style | FontStyle.Bold);

			var lblDescriptionNormalMode = new PaddedLabel(
				mainPanel,
				"Используйте данный режим, если вы только что подключились к системе BrileZa,\r\n" +
				"и вам необходимо получить свой первый сертификат; либо вы уже работаете в системе\r\n" +
				"BrileZa, но произошла смена ответственного лица, изменились реквизиты\r\n" +
				"организации, или предыдущий сертификат был утерян, скомпрометирован, или у него истёк\r\n" +
				"срок действия, и вам необходимо его заменить. Также в этом режиме работы вы можете\r\n" +
				"получить информацию о статусе запросов в УЦ, отправленных вами ранее.",
				new Padding(20, 0, 0, 14));
			// Description text is one point smaller than the inherited font.
			lblDescriptionNormalMode.Font = new Font(lblDescriptionNormalMode.Font.FontFamily, lblDescriptionNormalMode.Font.Size - 1, lblDescriptionNormalMode.Font.Style);

			// Both radio buttons share mainPanel as parent, and WinForms groups radio buttons by
			// container, which makes the two choices mutually exclusive.
			var rbtnProlongationMode = new RadioButton
			{
				Parent = mainPanel,
				AutoSize = true,
				Margin = new Padding(3, 3, 3, 0),
				Tag = CertificateEnrollmentWizard.EnrollmentMode.Prolongation,
				Text = "Обновить действующий сертификат",
			};
			rbtnProlongationMode.CheckedChanged += UpdateSelectedMode;
			rbtnProlongationMode.Font = new Font(rbtnProlongationMode.Font, rbtnProlongationMode.Font.Style | FontStyle.Bold);

			// A left padding of 20 indents the description under its button, and no bottom padding
			// is needed because this is the last item.
			var lblDescriptionProlongationMode = new PaddedLabel(
				mainPanel,
				"В этом режиме вы можете создать запрос на обновление сертификата, срок действия\r\n" +
				"которого подходит к концу, при условии сохранения всех его реквизитов без изменений.\r\n" +
				"Если требуется поменять какие-либо данные в действующем сертификате, обратитесь\r\n" +
				"в сервисный центр.",
				new Padding(20, 0, 0, 0));
			// This label is shrunk by one point, like the first description.
			lblDescriptionProlongationMode.Font = new Font(lblDescriptionProlongationMode.Font.FontFamily, lblDescriptionProlongationMode.Font.Size - 1, lblDescriptionProlongationMode.Font.Style);

			ResumeLayout(false);
		}

		public CertificateEnrollmentWizard.EnrollmentMode SelectedMode
		{
			get;
			private set;
		}

		/// <summary>
		/// The cast assumes every sender's Tag holds an EnrollmentMode, which both buttons set.
		/// </summary>
		private void UpdateSelectedMode(object sender, System.EventArgs args)
		{
			// Runs for the unchecked button too; the checked one fires second, so the final value
			// is correct.
			SelectedMode = (CertificateEnrollmentWizard.EnrollmentMode)((RadioButton)sender).Tag;
		}
	}
}
