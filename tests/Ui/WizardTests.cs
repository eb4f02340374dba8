/*
 * Drives the request wizards that save a request to a file, page by page, as a user would. It then
 * checks the saved request and the data the pages show. Helpers find controls by caption or grid
 * position, type text through the controls' key filters, and close modal dialogs with a timer
 * while a wizard step runs. ClosingDialogs returns the dialog titles so a test can assert how many
 * appeared. Requests are saved in the desktop folder that the constructor places under the
 * temporary root. The settings editor reads and writes the user configuration through
 * EvmeDexConfigManager.Instance.
 */
namespace EvmeDex.Tests.Ui
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using EvmeDex.Asn1;
    using EvmeDex.Configuration;
    using EvmeDex.Enroll;
    using EvmeDex.Enroll.Client;
    using EvmeDex.Enroll.Interfaces;
    using EvmeDex.Enroll.Server;
    using EvmeDex.Helpers;
    using EvmeDex.Ui.Enroll;
    using EvmeDex.Ui.Enroll.V3;
    using Xunit;
    using HelpProvider = EvmeDex.Ui.HelpProvider;

    /// <summary>Мастера запросов, которые сохраняют запрос в файл (007): их страницы и запрос, сформированный так, как его формируют мастера.</summary>
    public class WizardTests
    {
        /// <summary>
        /// One help provider is shared by all wizards built here.
        /// </summary>
        static readonly HelpProvider Help = new HelpProvider("EvmeDex.chm");

        /// <summary>Папка "Запрос на сертификат" на рабочем столе, куда мастера сохраняют запросы.</summary>
        static readonly string RequestFolder = Path.Combine(StubEnvironment.Root, "Desktop", "Запрос на сертификат");

        /// <summary>Редактор настроек, как его создает программа: настройки в конфигурации пользователя, режим по умолчанию <paramref name="defaultMode"/>.</summary>
        internal static SettingsEditor Editor(CertReqMode defaultMode)
        {
            // The same configuration manager is passed as both the proxy settings provider and the
            // mode settings provider.
            return new SettingsEditor(Help, EvmeDexConfigManager.Instance, EvmeDexConfigManager.Instance, defaultMode);
        }

        public WizardTests()
        {
            // Runs the static setup first, so HOME and the stub folders point at the temporary
            // root before XDG_DESKTOP_DIR is set beneath it.
            StubEnvironment.Init();
            // Мастера сохраняют файлы в папку "Запрос на сертификат" на рабочем столе; Mono берет его из XDG_DESKTOP_DIR.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(StubEnvironment.Root, "Desktop"));
        }

        /// <summary>Имя владельца; адрес электронной почты обязателен для всех областей применения страниц сбора данных.</summary>
        static DistinguishedName Dn(bool withEmail)
        {
            // AppendOrReplace sets each attribute once. The email is left out when withEmail is
            // false, which is the case the data page must refuse.
            var dn = new DistinguishedNameBuilder();
            dn.AppendOrReplace(KnownDnAttributes.Surname, "Иванов Иван Иванович");
            dn.AppendOrReplace(KnownDnAttributes.CommonName, "Иванов Иван Иванович");
            dn.AppendOrReplace(KnownDnAttributes.Title, "Директор");
            if (withEmail)
                dn.AppendOrReplace(KnownDnAttributes.EmailAddress, "ivanov@example.ru");
            dn.AppendOrReplace(KnownDnAttributes.Organization, "ООО Ромашка");
            dn.AppendOrReplace(KnownDnAttributes.OrganizationalUnit, "Бухгалтерия");
            dn.AppendOrReplace(KnownDnAttributes.State, "66 Свердловская область");
            dn.AppendOrReplace(KnownDnAttributes.Locality, "Екатеринбург");
            return dn.ToDistinguishedName();
        }

        /// <summary>
        /// Alternative names keyed by their OIDs, passed together with the subject to FillData on
        /// every data page.
        /// </summary>
        static readonly Dictionary<EvmeDex.Oid, string> AltNames = new Dictionary<EvmeDex.Oid, string>
        {
            { KonturExternClientIdOGN.OID, "7707083893-773601001-500100732259" },
            { PrincipalNameOGN.OID, "ivanov@kontur.services.example" },
            { KonturExternIfnsIdOGN.OID, "6658" },
        };

        /// <summary>Выполняет действие, закрывая открывающиеся модальные окна; возвращает их заголовки.</summary>
        internal static List<string> ClosingDialogs(Action action)
        {
            var shown = new List<string>();
            // A Windows Forms timer ticks on the UI thread, so its handler still runs while action
            // is blocked inside a modal dialog's message loop.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, args) =>
                {
                    // The modal forms are copied to a list first, because closing them changes
                    // Application.OpenForms during the loop. The accept button is clicked when
                    // there is one, so the dialog ends as if confirmed and a settings dialog
                    // saves. Dialogs without an accept button are simply closed.
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        shown.Add(dialog.Text);
                        if (dialog.AcceptButton != null)
                            dialog.AcceptButton.PerformClick();
                        else
                            dialog.Close();
                    }
                };
                timer.Start();
                action();
            }
            // Titles are returned in the order they were seen. An empty list means no modal dialog
            // opened while action ran.
            return shown;
        }

        /// <summary>Поле ввода страницы, стоящее в строке с подписью <paramref name="caption"/>.</summary>
        static Control Input(Control page, string caption)
        {
            // Matches the caption as a prefix, so captions can be given without their trailing
            // colon, and the first matching label wins. The input is the control in column 1 of
            // that label's row in its table.
            var label = Descendants(page).OfType<Label>().First(l => l.Text.StartsWith(caption));
            var table = (TableLayoutPanel) label.Parent;
            return table.Controls.Cast<Control>().First(c => table.GetRow(c) == table.GetRow(label) && table.GetColumn(c) == 1);
        }

        internal static IEnumerable<Control> Descendants(Control control)
        {
            // Walks the control tree depth-first, listing each control before its own children.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        /// <summary>Пары "подпись — значение" таблицы из двух столбцов.</summary>
        static Dictionary<string, string> Rows(TableLayoutPanel table)
        {
            // Groups controls by table row. The key is the text of the row's column-0 control and
            // the value is the text of its column-1 control. Two rows with the same caption would
            // make ToDictionary throw.
            return table.Controls.Cast<Control>().ToLookup(table.GetRow).ToDictionary(
                row => row.First(c => table.GetColumn(c) == 0).Text, row => row.First(c => table.GetColumn(c) == 1).Text);
        }

        /// <summary>Страница сбора данных не пускает дальше без обязательного поля и пускает с полными данными.</summary>
        [Fact]
        public void DataPageRefusesAnEmptyRequiredFieldAndAcceptsGoodData()
        {
            var page = new TrustPortalClientDCWP();
            var wizard = new EvmeDex.Ui.Enroll.ClassicWizardry.Wizard();
            wizard.Pages.AddRange(new EvmeDex.Ui.Wizardry.WizardPage[] { page, new DataConfirmationWP() });
            wizard.SelectedPage = page;

            page.FillData(Dn(false), AltNames);
            // Without an email, the data page refuses Next with exactly one message dialog and
            // stays selected.
            Assert.Single(ClosingDialogs(wizard.Next));
            Assert.Same(page, wizard.SelectedPage);

            page.FillData(Dn(true), AltNames);
            // With the email filled in, no dialog opens and the wizard moves on to the
            // confirmation page.
            Assert.Empty(ClosingDialogs(wizard.Next));
            Assert.NotSame(page, wizard.SelectedPage);
            Assert.Equal("pdu-client", page.EnrollmentData.CertificateUsageTemplateId);
            Assert.Equal("Иванов Иван Иванович", page.EnrollmentData.SubjectName.Fio);
            // The confirmation content is a list of caption and value pairs, with each caption
            // ending in a colon.
            Assert.Contains(new KeyValuePair<string, string>("Адрес электронной почты:", "ivanov@example.ru"), page.DataConfirmationPageContent);
        }

        /// <summary>Мастер KeClient проходит до конца: квалификация подписи попадает в сводку и в запрос, запрос сохранен с бланком и закрытыми данными.</summary>
        [Fact]
        public void KeClientWizardSavesTheRequestWithItsFormAndPrivateData()
        {
            var wizard = new ClientCRW(Help, Editor(CertReqMode.KeClient));
            wizard.SelectedPage = wizard.Pages[0];
            // Two Next moves lead from the first page to the KeClient data page.
            wizard.Next();
            wizard.Next();
            var page = (KeClientDCWP) wizard.SelectedPage;
            page.FillData(Dn(true), AltNames);
            // The secret phrase goes into the field next to its caption.
            Input(page, "Кодовая фраза").Text = "кодовое слово";
            // The next page is the qualification page, where Executive is chosen.
            wizard.Next();
            ((SubjectSignatureQualificationWP) wizard.SelectedPage).GuessSignatureQualificationChoice(SubjectSignatureQualification.Executive);
            wizard.Next();

            // The summary table is the one that holds the common-name caption. Its rows become
            // caption and value pairs.
            var confirmation = Rows(Descendants(wizard.SelectedPage).OfType<TableLayoutPanel>().First(t => t.Controls.OfType<Label>().Any(l => l.Text == "Общее имя:")));
            // The client alternative name appears in the summary under its own caption.
            Assert.Equal("7707083893-773601001-500100732259", confirmation["ИНН - КПП - ИНН ФЛ:"]);
            Assert.Equal("Иванов Иван Иванович", confirmation["Общее имя:"]);
            Assert.Equal("Руководитель", confirmation["Квалификация подписи:"]);

            // The last Next saves the request without opening any dialog.
            Assert.Empty(ClosingDialogs(wizard.Next));
            // The saved file name contains the organization name. Single fails if the folder holds
            // no such request or more than one.
            var requestFile = Directory.GetFiles(RequestFolder, "*Ромашка*.p10").Single();
            var request = PkiFactory.CreateCertificateRequest(File.ReadAllText(requestFile));
            // The client alternative name is also copied into the request subject as its
            // unstructured name.
            Assert.Equal("7707083893-773601001-500100732259", request.Subject.Dn[KnownDnAttributes.UnstructuredName]);
            // Choosing Executive alone puts both the Executive and ResponsibleExecutor flags into
            // the request.
            Assert.Equal(SubjectSignatureQualification.Executive | SubjectSignatureQualification.ResponsibleExecutor, request.ExtractSubjectSignatureQualification());
            // The secret phrase is written into the printable form saved beside the request, and
            // inside a secret element in the private data file.
            Assert.Contains("кодовое слово", File.ReadAllText(requestFile + ".html"));
            Assert.Contains("<secret>кодовое слово</secret>", File.ReadAllText(requestFile + ".private.xml"));
        }

        /// <summary>Набирает текст в поле так, как клавиатура: знак, который поле отклоняет при нажатии, в текст не попадает.</summary>
        static void Type(Control box, string text)
        {
            // OnKeyPress is protected, so it is called through reflection. It raises KeyPress,
            // which lets the box's own handlers set Handled to reject a character.
            var onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var c in text)
            {
                var e = new KeyPressEventArgs(c);
                onKeyPress.Invoke(box, new object[] { e });
                // Accepted characters are appended one at a time, so the text passes the same
                // per-key checks that typing would apply.
                if (!e.Handled)
                    box.Text += c;
            }
        }

        /// <summary>Мастер KeGovAgency: код контролирующего органа в форме XXX-XXX и длинное название организации на кириллице; ключевой контейнер носит это название.</summary>
        [Fact]
        public void KeGovAgencyWizardMakesAMonitoringRequestForALongOrganizationName()
        {
            // The organization name is long and contains spaces and a full stop. Both the request
            // file and the key container are named after it.
            const string organization = "ИФНС России по Ленинскому району г. Екатеринбурга";
            var wizard = new GoverningAgencyCRW(Help, Editor(CertReqMode.KeGovAgency));
            wizard.SelectedPage = wizard.Pages[0];
            // Moves to the usage page, where the monitoring usage is chosen.
            wizard.Next();
            ((CertUsageSelectionWP) wizard.SelectedPage).GuessSelectedCertUsage(Config.PredefinedCertUsages["ke-monitoring"]);
            wizard.Next();
            var page = (KeMonitoringDCWP) wizard.SelectedPage;
            page.FillData(Dn(true), AltNames);
            Input(page, "Организация").Text = organization;
            // The agency code goes through Type so that the field's key filter sees every
            // character, including the hyphen.
            Type(Input(page, "Код контролирующего органа"), "540-123");
            // Two Next moves finish the wizard without any dialog.
            Assert.Empty(ClosingDialogs(wizard.Next));
            Assert.Empty(ClosingDialogs(wizard.Next));

            var request = PkiFactory.CreateCertificateRequest(File.ReadAllText(Directory.GetFiles(RequestFolder, "*" + organization + ".p10").Single()));
            // The common name is MONITORING_ followed by the code as typed, so 540-123 gives
            // MONITORING_540-123.
            Assert.Equal("MONITORING_540-123", request.Subject.Dn[KnownDnAttributes.CommonName]);
            // A key container whose short name ends in the organization name must now exist in the
            // default provider.
            Assert.Contains(Config.DefaultCertificateEnrollment.GetKeyContainersList(Config.DefaultCsp, false), c => c.ShortName.EndsWith(organization));
        }

        /// <summary>Универсальный мастер (режим Universal) делает запрос для области применения pdu-client.</summary>
        [Fact]
        public void UniversalWizardMakesAPduClientRequest()
        {
            // The form is built without being shown. Its controls are private fields, read by name
            // through reflection.
            var form = new CreateRequestWizardForm(Help, Editor(CertReqMode.Universal), false);
            Func<string, object> field = name => typeof(CreateRequestWizardForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            var wizard = (EvmeDex.Ui.Wizardry.Wizard) field("wizRequestGenerator");
            // The request is saved to the file named in the form's text box, here inside the
            // temporary root.
            var requestFile = Path.Combine(StubEnvironment.Root, "pdu-client.p10");
            ((TextBox) field("tbxRequestFileName")).Text = requestFile;

            wizard.SelectedPage = wizard.Pages[0];
            // After the first page, the usage combo box is set to the pdu-client usage.
            wizard.Next();
            ((ComboBox) field("cmbxCertUsages")).SelectedValue = Config.PredefinedCertUsages["pdu-client"];
            wizard.Next();
            var dn = Dn(true);
            // Only grid rows whose OID appears in the subject name get a value. Rows for other
            // attributes keep whatever they had.
            foreach (DataGridViewRow row in ((DataGridView) field("dgDn")).Rows)
                if (dn.HasAttribute((EvmeDex.Oid) row.Cells["gcDnAttrOid"].Value))
                    row.Cells["gcDnAttrValue"].Value = dn[(EvmeDex.Oid) row.Cells["gcDnAttrOid"].Value];
            // The remaining six pages pass without any dialog, and the last Next saves the file.
            for (var i = 0; i < 6; i++)
                Assert.Empty(ClosingDialogs(wizard.Next));

            var request = PkiFactory.CreateCertificateRequest(File.ReadAllText(requestFile));
            Assert.Equal("Иванов Иван Иванович", request.Subject.Dn[KnownDnAttributes.CommonName]);
            // The pdu-client usage puts the TrustPortalClient extended key usage into the request.
            Assert.Contains(KnownEkus.TrustPortalClient, request.ExtractCertificateUsage().Ekus);
        }

        static ImmutableRequestForm NewRequestForm()
        {
            // Builds a form in state New with the ke-client usage, one alternative name and a
            // combined signature qualification. InjectRawCertificateRequestData is applied to it
            // before it is wrapped as immutable.
            return new ImmutableRequestForm(new RequestForm
            {
                FormId = Guid.NewGuid(),
                FormState = RequestFormState.New,
                RequestData = new CertificateRequestData
                {
                    SubjectName = new SubjectName
                    {
                        CommonName = "Иванов Иван Иванович",
                        Fio = "Иванов Иван Иванович",
                        Inn = "7707083893",
                        Organization = "ООО Ромашка",
                        Email = "ivanov@example.ru",
                        Locality = "Екатеринбург",
                        State = "66 Свердловская область",
                        Country = "RU",
                    },
                    AlternativeNames = new[] { new EvmeDex.Enroll.Interfaces.Tuple<System.Security.Cryptography.Oid, string>(new System.Security.Cryptography.Oid(KonturExternClientIdOGN.OID.Value), "7707083893-773601001-500100732259") },
                    CertificateUsageTemplateId = "ke-client",
                    SubjectSignatureQualification = SubjectSignatureQualification.Executive | SubjectSignatureQualification.ResponsibleExecutor,
                },
            }.InjectRawCertificateRequestData());
        }

        /// <summary>Реквизиты формы запроса (OfflineV3, V3): имя владельца, квалификация подписи, область применения.</summary>
        [Fact]
        public void RequestFormDetailsShowTheSubjectNameQualificationAndUsage()
        {
            // The details panel is a two-column table, read into caption and value pairs.
            var details = Rows(new RequestFormDetailsPanel(NewRequestForm()));
            Assert.Equal("Иванов Иван Иванович", details["Фамилия, имя, отчество:"]);
            Assert.Equal("7707083893", details["ИНН:"]);
            Assert.Equal("Екатеринбург", details["Город:"]);
            // The address is not set in the form, and its row still appears with an empty value.
            Assert.Equal(string.Empty, details["Адрес организации:"]);
            // Some captions contain a line break, which must be part of the key. The combined
            // Executive and ResponsibleExecutor flags are shown as a single value.
            Assert.Equal("Руководитель", details["Квалификация подписи\r\nвладельца сертификата:"]);
            // The usage row shows the name of the predefined ke-client usage.
            Assert.Equal(Config.PredefinedCertUsages["ke-client"].Name, details["Область применения\r\nсертификата:"]);
        }

        /// <summary>Редактор настроек сохраняет то, что показывают его панели; режим без сохраненного значения показывается и сохраняется режимом по умолчанию.</summary>
        [Fact]
        public void SettingsEditorSavesWhatItsPanelsShow()
        {
            // Both settings interfaces come from the same configuration manager that Editor uses.
            ISettingsProvider<WebProxySettings> proxySettings = EvmeDexConfigManager.Instance;
            ISettingsProvider<CertReqModeSettings> modeSettings = EvmeDexConfigManager.Instance;
            var proxy = new WebProxySettings { Mode = WebProxyMode.UserDefined, Host = "proxy.example", Port = 3128, UserName = "ivanov", Password = "пароль" };
            // The stored values are set first so that the editor's panels start from them.
            proxySettings.UpdateSettings(proxy);
            modeSettings.UpdateSettings(new CertReqModeSettings { CertReqMode = CertReqMode.KeGovAgency });
            try
            {
                var editor = new SettingsEditor(Help, proxySettings, modeSettings, CertReqMode.V3);
                // EditSettings opens exactly one dialog, which ClosingDialogs confirms through its
                // accept button. The stored settings must then equal what the panels showed.
                Assert.Equal(new[] { "Настройки" }, ClosingDialogs(() => editor.EditSettings(false)));
                Assert.Equal(proxy, proxySettings.GetSettings());
                Assert.Equal(CertReqMode.KeGovAgency, modeSettings.GetSettings().CertReqMode);

                // After a new, empty CertReqModeSettings is stored, editing saves the editor's
                // default mode, V3.
                modeSettings.UpdateSettings(new CertReqModeSettings());
                ClosingDialogs(() => editor.EditSettings(true));
                Assert.Equal(CertReqMode.V3, modeSettings.GetSettings().CertReqMode);
            }
            finally
            {
                // Both settings are reset to new objects even when an assertion fails, so later
                // tests that read the shared configuration start from defaults.
                proxySettings.UpdateSettings(new WebProxySettings());
                modeSettings.UpdateSettings(new CertReqModeSettings());
            }
        }
    }
}
