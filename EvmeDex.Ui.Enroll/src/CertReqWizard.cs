using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using log4net;
using EvmeDex.Asn1;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.PInvoke;
using EvmeDex.Ui.Resources;
using EvmeDex.Ui.Wizardry;

namespace EvmeDex.Ui.Enroll
{
    // КРВ, в котором реализована общая для всех видов запросов на сертификат логика работы
    internal abstract class CertReqWizard : Wizard
    {
        protected ReneweeSelectionWP wpReneweeSelection_;
        protected CertUsageSelectionWP wpCertUsageSelection_;
        protected readonly DataConfirmationWP wpDataConfirmation_ = new DataConfirmationWP();
        protected FinalWP wpFinal_;
        protected Dictionary<string, DataCollectionWP> dataCollectionPages_;

        protected DataCollectionWP selectedDataCollectionPage_;

        protected SubjectSignatureQualificationWP selectedSignatureQualificationPage_;

        private static readonly ILog Log = LogManager.GetLogger(typeof(CertReqWizard));
        private readonly HelpProvider helpProvider_;
        private readonly ISettingsEditor settingsEditor_;

        protected CertReqWizard([NotNull] HelpProvider helpProvider, [NotNull] ISettingsEditor settingsEditor)
        {
            if (null == helpProvider)
                throw new ArgumentNullException("helpProvider");

            if (null == settingsEditor)
                throw new ArgumentNullException("settingsEditor");

            helpProvider_ = helpProvider;
            settingsEditor_ = settingsEditor;

            HelpVisible = true;
            SettingsVisible = true;
            
            HeaderImage = ImageResources.CertificateEnrollmentWizardHeaderImage;
        }

        protected override void OnHelp(EventArgs e)
        {
            helpProvider_.ShowHelp("EvmeDexOffline.html");
            base.OnHelp(e);
        }

        protected override void OnSettings(EventArgs e)
        {
            settingsEditor_.EditSettings(true);
            base.OnSettings(e);
        }

        /// <summary>
        /// Page hooks run after the switch. Each one fires only on a forward step, so going back
        /// keeps what the user has entered.
        /// </summary>
        protected override void OnAfterSwitchPages(Wizard.AfterSwitchPagesEventArgs e)
        {
            var oldPage = Pages[e.OldIndex];
            var newPage = Pages[e.NewIndex];

            // Совершен шаг вперед с первого экрана мастера и было зарегистрировано изменение получателя сертификата.
            if (oldPage == wpReneweeSelection_ && e.NewIndex > e.OldIndex && wpReneweeSelection_.ReneweeChanged)
            {
                wpCertUsageSelection_.GuessSelectedCertUsage(wpReneweeSelection_.ReneweeCertUsage);
                // All data pages and qualification pages are filled, not just the selected one,
                // because the usage chosen next decides which of them is shown.
                foreach (var page in Pages)
                {
                    var dcwp = page as DataCollectionWP;
                    if (dcwp != null)
                        dcwp.FillData(wpReneweeSelection_.ReneweeDn, wpReneweeSelection_.ReneweeAltNames);

                    var cswp = page as SubjectSignatureQualificationWP;
                    if (cswp != null)
                        cswp.GuessSignatureQualificationChoice(wpReneweeSelection_.ReneweeSubjectSignatureQualification);
                }
                wpReneweeSelection_.ReneweeChanged = false;
            }

            // совершают шаг вперед с экрана заполнения данных: персонализируем страницу выбора квалификации
            if (newPage is SubjectSignatureQualificationWP && e.NewIndex > e.OldIndex)
                ((SubjectSignatureQualificationWP) newPage).Personilize(selectedDataCollectionPage_.EnrollmentData);

            // Совершают шаг вперед  с любого шага, предшествующего экрану сводки.
            if (newPage == wpDataConfirmation_ && e.NewIndex > e.OldIndex)
            {
                var dataForConfirmation = new List<KeyValuePair<string, string>>(selectedDataCollectionPage_.DataConfirmationPageContent);
                // The qualification is copied into EnrollmentData only when FNS support is needed.
                // For other usages the confirmation list shows no qualification line.
                if (CertificateUsageTraits.FnsRequirementsSupportIsNeeded(wpCertUsageSelection_.SelectedCertUsage))
                {
                    var ssq = selectedSignatureQualificationPage_.SubjectSignatureQualification;
                    selectedDataCollectionPage_.EnrollmentData.SubjectSignatureQualification = ssq;
                    dataForConfirmation.Add(
                        new KeyValuePair<string, string>("Квалификация подписи:",
                            SubjectSignatureQualificationTranscripter.Transcript(ssq))
                        );
                }

                wpDataConfirmation_.FillData(dataForConfirmation);
            }

            // совершают шаг вперед с экрана сводки: генерируем запрос и показываем результат генерации
            if (oldPage == wpDataConfirmation_ && e.NewIndex > e.OldIndex)
                GenerateRequest();

            base.OnAfterSwitchPages(e);
        }

        private void GenerateRequest()
        {
            // The wait cursor is reset in finally on every path, so the extra reset in catch
            // changes nothing.
            Application.UseWaitCursor = true;
            try
            {
                // генерация запроса
                wpFinal_.Reset();

                // подготовка исходных данных для запроса
                var rawEnrollmentData = EnrollmentDataConversions.AssembleRawEnrollmentData(selectedDataCollectionPage_.EnrollmentData);

                // подготовка дескриптора КК
                var keyContainerNameHint = KeyContainerHelper.SuggestContainerNameHint(rawEnrollmentData.Dn);
                var kcd = KeyContainerHelper.PrepareKeyContainerDescriptor(Config.DefaultCertificateEnrollment, Config.DefaultCsp, keyContainerNameHint, false);

                // приготовление запроса
                var req = Config.DefaultCertificateEnrollment.GenerateRequest(rawEnrollmentData, kcd);

                // сохранение запроса в файле
                var fileName = Path.GetFileName(SaveRequestToDisk(kcd.ShortName, req, selectedDataCollectionPage_.SecretPhrase));
                // вывод сообщения о результате генерации запроса
                wpFinal_.DisplaySuccess(fileName, string.Format("{0}.html", fileName), string.Format("{0}.private.xml", fileName), false);
            }
            catch (Exception e)
            {
                Application.UseWaitCursor = false;
                Log.Error("В процессе формирования запроса произошла ошибка:", e);
                // вывод сообщения о состоявшейся ошибке
                wpFinal_.DisplayFailure(e);
            }
            finally
            {
                Application.UseWaitCursor = false;
            }
        }

        // Сохраняет запрос на сертификат в файл: имя файла запроса формируется из уникального имени, полученного
        // по идентификатору запроса, и расширения "p10". Так, запрос на сертификат, соответствующий
        // идентификатору "ke001234567", может быть сохранен в файле с именем "ke001234567.p10".
        // Файл сохраняется в папку, см. свойство OutputFolderName. Если ее нет, она создается.
        // Рядом с запросом сохраняются бланк запроса (".html") и секретная фраза (".private.xml").
        // Метод возвращает имя файла запроса
        private string SaveRequestToDisk(string reqId, CertificateRequest req, string secretPhrase)
        {
            // A missing output folder is created, along with any missing parent folders.
            var di = new DirectoryInfo(wpFinal_.OutputFolderName);

            if (!di.Exists)
                di.Create();

            // The base name is made unique in the folder before ".p10" is appended, so an earlier
            // request with the same id is not overwritten.
            var uniqueFilename = FileNameHelper.GetUniqueFilename(reqId, di);
            var requestFilename = Path.Combine(wpFinal_.OutputFolderName, uniqueFilename + ".p10");

            File.WriteAllText(requestFilename, req.Base64Encoding);
            // The companion files reuse the full request name, giving names such as "x.p10.html"
            // and "x.p10.private.xml".
            File.WriteAllText(requestFilename + ".html", PkiFormGenerator.CreateForm(req, secretPhrase));

            var secretPhraseFilename = requestFilename + ".private.xml";
            using (var writer = XmlWriter.Create(secretPhraseFilename, Config.XmlWriterSettings))
            {
                // XmlWriter.Create is not expected to return null. This check only turns that case
                // into a clear message.
                if (null == writer)
                    throw new InvalidOperationException(string.Format("Не удалось создать файл {0}.", secretPhraseFilename));

                writer.WriteStartElement("privaterequestattributes");
                // The passport element is always written empty; only the secret phrase carries
                // data.
                writer.WriteElementString("passport", string.Empty);
                writer.WriteElementString("secret", secretPhrase);
                writer.WriteEndElement();
            }

            return requestFilename;
        }
    }
}
