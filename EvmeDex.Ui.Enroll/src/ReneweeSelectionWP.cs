/*
 * Lets the user choose between a request for a new certificate and a renewal request, and for a
 * renewal reads a certificate or certificate request file to supply the subject data for later
 * pages. Each radio button's Tag holds a bool saying whether the file picker should be enabled,
 * and both buttons share one handler. That handler, like a file-name change, recomputes whether
 * Next is enabled. When the wizard leaves the page, OnBeforeSwitchPages parses the chosen file
 * into the public Renewee* properties. ReneweeChanged decides whether that parsing runs again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EvmeDex.Asn1;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.Ui.Wizardry;
using EvmeDex.Ui.Resources;


namespace EvmeDex.Ui.Enroll
{
	internal class ReneweeSelectionWP : StandardWizardPage
	{
		private readonly ReneweeFileNamePicker fnpRenewee_;
		private readonly RadioButton rbtnNewCertReq_;
		private readonly RadioButton rbtnRenewCertReq_;


		public ReneweeSelectionWP(string descriptionText)
		{
            // Starts true so that the first page switch always loads or resets the renewee data.
            ReneweeChanged = true;

			Title = "Тип запроса на сертификат";
			Description = descriptionText;

			SuspendLayout();

			var tlp = new StretchedTableLayoutPanel(1, 3)
			{
				Parent = PageBodyPanel,
				Padding = new Padding(10),
			};

			rbtnNewCertReq_ = new RadioButton
			{
				Parent = tlp,
				AutoSize = true,
				Text = "Запрос на новый сертификат",
				Tag = false, // does not require enabling renewee selection
				Checked = true,
			};
			// The handler is attached after Checked = true has been set in the initializer, so
			// that initial check does not fire it. The constructor calls it explicitly at the end
			// instead.
			rbtnNewCertReq_.CheckedChanged += OnRenewalSelectionRadioButtonCheckedChanged;

			rbtnRenewCertReq_ = new RadioButton
			{
				Parent = tlp,
				AutoSize = true,
				Text = "Запрос на обновление существующего сертификата",
				Tag = true, // requires enabling renewee selection

			};
			rbtnRenewCertReq_.CheckedChanged += OnRenewalSelectionRadioButtonCheckedChanged;

			fnpRenewee_ = new ReneweeFileNamePicker
			{
				Parent = tlp,
			};
			// Editing the file name marks the data as changed and re-evaluates Next. For example,
			// an emptied name while renewal is selected disables Next.
			fnpRenewee_.FileNameChanged += (sender, args) => SyncNavigationButtonsState();

			ResumeLayout(false);

			// Gives the properties blank values before any file is read. The call that follows
			// disables the picker and sets Next for the default "new certificate" choice.
			ResetReneweeData();
			OnRenewalSelectionRadioButtonCheckedChanged(rbtnNewCertReq_, null);
		}


		private void ResetReneweeData()
		{
			ReneweeDn = DistinguishedName.Blank;
			ReneweeAltNames = new Dictionary<Oid, string>();
			ReneweeCertUsage = CertificateUsage.Empty;
		}


		private void SyncNavigationButtonsState()
		{
            // Every selection change marks the data as stale, so the next page switch parses the
            // file again.
            ReneweeChanged = true;

			// Owner is null until the page is placed in a wizard; until then only the flag is
			// updated.
			if (Owner != null) {
				Owner.NextEnabled = rbtnNewCertReq_.Checked
					|| (rbtnRenewCertReq_.Checked && !String.IsNullOrEmpty(fnpRenewee_.FileName));
			}
		}


		private void OnRenewalSelectionRadioButtonCheckedChanged(object sender, EventArgs args)
		{
			// Tag was set to a bool in the constructor: false for the new-request button and true
			// for the renewal button.
			fnpRenewee_.Enabled = (bool)((RadioButton)sender).Tag;
			SyncNavigationButtonsState();
		}


		public bool ReneweeChanged { get; set; }


		public DistinguishedName ReneweeDn { get; private set; }


		public Dictionary<EvmeDex.Oid, string> ReneweeAltNames { get; private set; }


        public CertificateUsage ReneweeCertUsage { get; private set; }


        public SubjectSignatureQualification ReneweeSubjectSignatureQualification { get; private set; }


		/// <summary>
		/// If nothing has changed, the data loaded earlier is kept. A new-request choice clears it.
		/// A renewal choice opens the file and fills the properties from a certificate or a
		/// certificate request.
		/// </summary>
		public override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
		{
            if (!ReneweeChanged)
            {
                return;
            }

			if (rbtnNewCertReq_.Checked) {
				ResetReneweeData();
				return;
			}

			var fileName = fnpRenewee_.FileName;

			try {
				using (FileStream stream = File.OpenRead(fileName)) {

					// The file type is decided by PkiFileParser from the file name. The opened
					// stream is then parsed as that type.
					switch (PkiFileParser.DetermineFileType(fileName)) {
						case PkiFileTypeTag.Certificate:
							Certificate cert = PkiFactory.CreateCertificate(stream);
							ReneweeDn = cert.Subject.Dn;
                            InitReneweeAltNames(AlternativeNamesExtractor.ExtractAlternativeNames(cert));
							ReneweeCertUsage = CertificateUsageExtractor.ExtractCertificateUsage(cert);
                            ReneweeSubjectSignatureQualification = SubjectSignatureQualificationExtractor.ExtractSubjectSignatureQualification(cert);
							break;

						case PkiFileTypeTag.CertificateRequest:
							CertificateRequest request = PkiFactory.CreateCertificateRequest(stream);
							ReneweeDn = request.Subject.Dn;
                            InitReneweeAltNames(AlternativeNamesExtractor.ExtractAlternativeNames(request));
							ReneweeCertUsage = CertificateUsageExtractor.ExtractCertificateUsage(request);
                            ReneweeSubjectSignatureQualification = SubjectSignatureQualificationExtractor.ExtractSubjectSignatureQualification(request);
							break;

						default:
							// Any other file type is rejected. The exception is caught below, so
							// it ends as a warning, not a crash.
							throw new ArgumentException(String.Format("Файл {0} должен содержать сертификат или запрос на сертификат.", fileName));
					}
				}
			}
			catch (Exception ex) {
				ShowWarning(String.Format("Не удалось загрузить информацию из файла {0} для создания запроса на обновление. {1}", fileName, ex.Message));
				e.Cancel = true;
			}
		}


        private void InitReneweeAltNames(AlternativeNames altNames)
        {
            // Clears and refills the same dictionary instance, so a reference obtained earlier
            // sees the new contents. Dictionary.Add throws on a duplicate key, and the catch in
            // OnBeforeSwitchPages handles that throw.
            ReneweeAltNames.Clear();
            foreach (var an in AlternativeNamesExtensions.GetStringAltNames(altNames))
            {
                ReneweeAltNames.Add(an.First, an.Second);
            }
        }


        private class ReneweeFileNamePicker : FileNamePicker
        {
            /// <summary>
            /// The default extension is "cer". The filter offers .cer and .p10 files together, plus
            /// all files.
            /// </summary>
            public ReneweeFileNamePicker()
                : base("cer", "Файлы сертификатов и запросов|*.cer;*.p10|Все файлы|*.*", "Выберите сертификат или запрос на сертификат для обновления")
            {
            }
        }
	}
}
