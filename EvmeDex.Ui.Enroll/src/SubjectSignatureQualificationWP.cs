/*
 * A wizard page where the user picks the certificate owner's signature qualification from radio
 * buttons built from ChoiceItem values, plus an authorized-representative checkbox. Each radio
 * button stores its flag value in Tag. Choosing a button or toggling the checkbox rebuilds the
 * combined SubjectSignatureQualification flags. Next stays disabled while this page is shown until
 * a radio button has raised CheckedChanged. GuessSignatureQualificationChoice preselects controls
 * from an existing flag value, and Personilize puts the owner's name and organization into the
 * message texts.
 */
using System.Drawing;
using System.Windows.Forms;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.Ui.Wizardry;

namespace EvmeDex.Ui.Enroll
{
	internal class SubjectSignatureQualificationWP : StandardWizardPage
	{
		/// <summary>
		/// Holds a {0} placeholder that is shown as is until Personilize fills in the owner's name.
		/// The representative message below works the same way with the organization.
		/// </summary>
		private const string introMsg_ = "Выберите одно из перечисленных значений, соответствующее квалификации подписи\r\nвладельца сертификата ({0}), и при необходимости\r\nотметьте пункт под списком.";
		private const string authRepresenativeMsg_ = "Ваша организация ({0}) подключена\r\nк системе Вектор-Отчёт по тарифу обслуживающей бухгалтерии (оказывает другим\r\nорганизациям услуги по представлению отчетности в налоговые органы или отправляет\r\nотчетность за свои обособленные подразделения и филиалы).";
		private readonly RadioButton[] rbSignatureQualificationChoices_;
		private readonly CheckBox cbxAuthorizedRepresentative_;
		private readonly PaddedLabel lblIntro_;
		/// <summary>
		/// Set to whichever button raised CheckedChanged last. It stays null until a user click or
		/// GuessSignatureQualificationChoice checks one.
		/// </summary>
		private RadioButton selectedQualificationChoice_;

		public SubjectSignatureQualificationWP(params ChoiceItem[] signatureQualificationChoices) : base(BodyContentStyle.Filled)
		{
			SuspendLayout();

			Title = "Квалификация подписи";
			Description = "Укажите полномочия подписи владельца сертификата.";

			var tlp = new StretchedTableLayoutPanel(1, 0) { Parent = PageBodyPanel, Padding = new Padding(10) };

			lblIntro_ = new PaddedLabel(tlp, introMsg_, new Padding(0, 0, 0, 20));

			rbSignatureQualificationChoices_ = new RadioButton[signatureQualificationChoices.Length];

			// Each choice adds a radio button followed by its comment label, so the two alternate
			// down the single-column table.
			for (int i = 0; i != signatureQualificationChoices.Length; ++i)
			{
				var rb = new RadioButton
				{
					Parent = tlp,
					AutoSize = true,
					Margin = new Padding(13, 3, 3, 0),
					Tag = signatureQualificationChoices[i].SubjectSignatureQualification,
					Text = signatureQualificationChoices[i].Name
				};

				rb.CheckedChanged += ChangeSelectedQualificationChoice;
				// The button gets a bold copy of its font, and the comment label below gets a font
				// one unit smaller, so the choice stands apart from its description.
				rb.Font = new Font(rb.Font, rb.Font.Style | FontStyle.Bold);
				rbSignatureQualificationChoices_[i] = rb;

				var lbl = new PaddedLabel(tlp, signatureQualificationChoices[i].Comment, new Padding(30, 0, 0, 14));
				lbl.Font = new Font(lbl.Font.FontFamily, lbl.Font.Size - 1, lbl.Font.Style);
			}

			cbxAuthorizedRepresentative_ = new CheckBox
			{
				Parent = tlp,
				AutoSize = true,
				Margin = new Padding(0, 6, 0, 0),
				CheckAlign = System.Drawing.ContentAlignment.TopLeft,
				Text = authRepresenativeMsg_
			};

			cbxAuthorizedRepresentative_.CheckedChanged += (sender, args) => UpdateSubjectSignatureQualification();
			ResumeLayout(false);
			// Takes effect only if this page is already the wizard's selected page. Otherwise
			// OnAfterSwitchPages does it when the page is shown.
			SyncNavigationButtonsState();
		}

		public SubjectSignatureQualification SubjectSignatureQualification { get; private set; }
		
		public override void OnAfterSwitchPages(Wizard.AfterSwitchPagesEventArgs e)
		{
			SyncNavigationButtonsState();
		}

		public void GuessSignatureQualificationChoice(SubjectSignatureQualification signatureQualification)
		{
			foreach (RadioButton rb in rbSignatureQualificationChoices_)
			{
				// Checks the first button, in list order, whose flag overlaps the given value. For
				// example, a value holding the flags of two choices selects the earlier one. If no
				// flag overlaps, no button changes.
				if ((signatureQualification & (SubjectSignatureQualification)rb.Tag) != 0)
				{
					rb.Checked = true;
					break;
				}
			}

			// Setting Checked raises the checkbox handler, which rebuilds the combined flags when
			// the state changes.
			cbxAuthorizedRepresentative_.Checked = ((signatureQualification & SubjectSignatureQualification.AuthorizedRepresentative) != 0);
		}

		public void Personilize(CertificateRequestData certRequestData)
		{
			lblIntro_.Text = string.Format(introMsg_, certRequestData.SubjectName.Fio);
			cbxAuthorizedRepresentative_.Text = string.Format(authRepresenativeMsg_, certRequestData.SubjectName.Organization);
		}

		private void ChangeSelectedQualificationChoice(object sender, System.EventArgs args)
		{
			selectedQualificationChoice_ = (RadioButton)sender;
			UpdateSubjectSignatureQualification();
			SyncNavigationButtonsState();
		}

		private void UpdateSubjectSignatureQualification()
		{
			// Rebuilt from scratch each time as ResponsibleExecutor, plus the selected button's
			// flag, plus AuthorizedRepresentative when the box is checked.
			SubjectSignatureQualification = SubjectSignatureQualification.ResponsibleExecutor;

			if (selectedQualificationChoice_ != null)
			{
				SubjectSignatureQualification |= (SubjectSignatureQualification)selectedQualificationChoice_.Tag;
			}

			if (cbxAuthorizedRepresentative_.Checked)
			{
				SubjectSignatureQualification |= SubjectSignatureQualification.AuthorizedRepresentative;
			}
		}

		private void SyncNavigationButtonsState()
		{
			if (Owner != null && Owner.SelectedPage == this)
			{
				// Only the wizard's current page controls Next. It is enabled once any choice has
				// been made.
				Owner.NextEnabled = (selectedQualificationChoice_ != null);
			}
		}

		/// <summary>
		/// Describes one radio option: Name is the bold button text, Comment is the smaller label
		/// under it, and the flag value goes into the button's Tag.
		/// </summary>
		public class ChoiceItem
		{
			public ChoiceItem(string name, string comment, SubjectSignatureQualification subjectSignatureQualification)
			{
				Name = name;
				Comment = comment;
				SubjectSignatureQualification = subjectSignatureQualification;
			}

			public string Name { get; private set; }

			public string Comment { get; private set; }

			public SubjectSignatureQualification SubjectSignatureQualification { get; private set; }
		}
	}
}
