/*
 * Runs offline certificate enrollment as three pages: pick and load a request form, review it and
 * enter a secret phrase, then see the output files. Moving forward onto the details page rebuilds
 * it from the form that the intro page loaded. Moving forward off the details page calls
 * GenerateRequest, which creates a key container and a request, and SaveRequestToDisk then writes
 * an XML file and an HTML file into the final page's output folder. The final page shows success
 * or the error, and on Finish it may print the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;

using log4net;

using EvmeDex.Asn1;
using EvmeDex.Enroll.Client;
using EvmeDex.Ui.Wizardry;
using EvmeDex.PInvoke.CryptoApi;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Interfaces;


namespace EvmeDex.Ui.Enroll.V3
{
	internal class CertificateEnrollmentOfflineWizard : CertificateEnrollmentWizardBase
	{
		public CertificateEnrollmentOfflineWizard([NotNull] HelpProvider helpProvider, [NotNull] ISettingsEditor settingsEditor)
			: base(helpProvider, "EvmeDexOffline.html", settingsEditor)
		{
			Pages.AddRange(new WizardPage[] { wpIntro_, wpRequestDetails_, wpFinal_ });
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Sets Next from whether a form file is already chosen, instead of waiting for the
			// picker's FileNameChanged.
			wpIntro_.SyncNavigationButtonsState();
		}

		protected override void OnAfterSwitchPages(AfterSwitchPagesEventArgs e)
		{
			WizardPage newPage = Pages[e.NewIndex];
			WizardPage oldPage = Pages[e.OldIndex];

			// Only forward moves act here. Going back to the details page keeps the phrase already
			// entered, while each new forward pass off that page generates a fresh request and new
			// files.
			if (newPage == wpRequestDetails_ && e.NewIndex > e.OldIndex)
			{
				wpRequestDetails_.InitState(wpIntro_.RequestForm);
			}

			if (oldPage == wpRequestDetails_ && e.NewIndex > e.OldIndex)
			{
				GenerateRequest();
			}

			base.OnAfterSwitchPages(e);
		}

		protected override void OnFinish(EventArgs e)
		{
			wpFinal_.PrintFormIfNecessary();

			base.OnFinish(e);
		}
		
		private void GenerateRequest()
		{
			Application.UseWaitCursor = true;
			try
			{
				// Clears any result from an earlier pass before the new attempt.
				wpFinal_.Reset();

				string keyContainerNameHint = KeyContainerHelper.SuggestContainerNameHint(wpIntro_.RequestForm.SubjectName);
				KeyContainerDescriptor kcd = KeyContainerHelper.PrepareKeyContainerDescriptor(Config.DefaultCertificateEnrollment, Config.DefaultCsp, keyContainerNameHint, false);

				CertificateRequest request = Config.DefaultCertificateEnrollment.GenerateRequest(wpIntro_.RequestForm.RawCertificateRequestData, kcd);

				string requestFileBaseName = SaveRequestToDisk(kcd.ShortName, request);

				wpFinal_.DisplaySuccess(requestFileBaseName + ".CaRequest.xml", requestFileBaseName + ".html", null, true);
			}
			catch (Exception exc)
			{
				// Errors are logged and shown on the final page rather than thrown, so the wizard
				// still lands on that page.
				Application.UseWaitCursor = false;
				Log.Error("В процессе формирования запроса произошла ошибка:", exc);

				wpFinal_.DisplayFailure(exc);
			}
			finally
			{
				Application.UseWaitCursor = false;
			}
		}

		private string SaveRequestToDisk(string keyContainerName, CertificateRequest certRequest)
		{
			ImmutableRequestForm reqForm = wpIntro_.RequestForm;
			string secretPhrase = wpRequestDetails_.SecretPhrase;

			Asn1.Certificate certToRenew = reqForm.CertificateToRenew;
			// Holds the DER-encoded request, the DER encoding of the certificate being renewed or
			// null, the form's id and reason, and the secret phrase.
			CaRequest caRequest = new CaRequest
			{
				CertificateRequest = certRequest.DerEncoding,
				CertificateToRenew = certToRenew != null ? certToRenew.DerEncoding : null,
				FormId = reqForm.FormId,
				RequestReason = reqForm.RequestReason,
				SecretPhrase = secretPhrase
			};

			string outputFolderName = wpFinal_.OutputFolderName;
			var dirInfo = new DirectoryInfo(outputFolderName);
			if (!dirInfo.Exists)
			{
				dirInfo.Create();
			}

			// Both files share this unique base name, which is returned without the folder; for a
			// name N the files are N.CaRequest.xml and N.html.
			string requestFileName = FileNameHelper.GetUniqueFilename(keyContainerName, dirInfo);
			string requestFilePath = Path.Combine(outputFolderName, requestFileName);

			// Save xml presentation of the request (with additional properties)
			var formatter = new XmlSerializer(typeof(CaRequest));
			using (var writer = new StreamWriter(requestFilePath + ".CaRequest.xml"))
			{
				formatter.Serialize(writer, caRequest);
			}

			//  Save html presentation of the request form				
			File.WriteAllText(requestFilePath + ".html", PkiFormGenerator.CreateForm(certRequest, secretPhrase));

			return requestFileName;
		}
		
		private static readonly ILog Log = LogManager.GetLogger(typeof(CertificateEnrollmentOfflineWizard));

		private readonly IntroOfflineWP wpIntro_ = new IntroOfflineWP();
		private readonly RequestDetailsWP wpRequestDetails_ = new RequestDetailsWP();

		private readonly FinalWP wpFinal_ = new FinalWP
		(
			false,
			new[] {
				"Файл {0} отправьте\r\nпо электронной почте в адрес вашего сервисного центра.", 
				string.Empty, 
				"Файл {0}\r\nраспечатайте, подпишите и передайте в ваш сервисный центр."
			}
		);

	}
}
