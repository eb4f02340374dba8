/*
 * The client certificate request wizard and the form that hosts it. The form sets its size,
 * parents a ClientCRW to itself and gives it the gateway proxy factory. ClientCRW lists every
 * possible page, and OnBeforeSwitchPages rewrites each step's target index. Only the
 * data-collection page matching the chosen usage's Id is visited, and a signature-qualification
 * page is visited only when FNS requirements apply. It stores the chosen pages in base-class
 * fields that OnAfterSwitchPages in CertReqWizard later reads to fill the summary and generate the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EvmeDex.Asn1;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Client;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.Ui.Wizardry;

namespace EvmeDex.Ui.Enroll
{
    public class ClientCRWF : CertReqWizardForm
    {
        public ClientCRWF([NotNull] HelpProvider helpProvider, [NotNull] ISettingsEditor settingsEditor, [NotNull] IGatewayProxyFactory gatewayProxyFactory, bool hideVersionNumber)
            : base(hideVersionNumber)
        {
            Size = new System.Drawing.Size(520, 550);
            var root = new ClientCRW(helpProvider, settingsEditor);
            root.Parent = this;
            root.GatewayProxyFactory = gatewayProxyFactory;
        }
    }

    internal class ClientCRW : CertReqWizard
    {
        /// <summary>
        /// The three data-collection pages, one for each usage. dataCollectionPages_ maps them by
        /// usage Id.
        /// </summary>
        private readonly KeTrustPortalClientDCWP wpdcKeTpClient_ = new KeTrustPortalClientDCWP();
        private readonly KeClientDCWP wpdcKeClient_ = new KeClientDCWP();
        private readonly TrustPortalClientDCWP wpdcTpClient_ = new TrustPortalClientDCWP();


        /// <summary>
        /// Qualification choices for an organisation's certificate owner. Each item holds a
        /// caption, an explanatory text and the SubjectSignatureQualification value that is stored
        /// when it is picked.
        /// </summary>
        private readonly SubjectSignatureQualificationWP wpssqJuridicalPerson_ =
            new SubjectSignatureQualificationWP(
                new SubjectSignatureQualificationWP.ChoiceItem[]
                {
                    new SubjectSignatureQualificationWP.ChoiceItem("Руководитель",
                        "Владелец сертификата является руководителем организации и не является главным\r\nбухгалтером.",
                        SubjectSignatureQualification.Executive),
                    new SubjectSignatureQualificationWP.ChoiceItem("Руководитель и главный бухгалтер",
                        "Владелец сертификата одновременно является руководителем и главным бухгалтером\r\nорганизации.",
                        SubjectSignatureQualification.ExecutiveAndChiefAccountant),
                    new SubjectSignatureQualificationWP.ChoiceItem("Главный бухгалтер",
                        "Владелец сертификата является главным бухгалтером организации.",
                        SubjectSignatureQualification.ChiefAccountant),
                    new SubjectSignatureQualificationWP.ChoiceItem("Другое должностное лицо",
                        "Владелец сертификата не является ни руководителем, ни главным бухгалтером.",
                        SubjectSignatureQualification.ResponsibleExecutor)
                });

        /// <summary>
        /// Qualification choices for a sole proprietor. "Employee" maps to ResponsibleExecutor, the
        /// same value as "other official" on the organisation page.
        /// </summary>
        private readonly SubjectSignatureQualificationWP wpssqSoleProprietor_ =
            new SubjectSignatureQualificationWP(
                new SubjectSignatureQualificationWP.ChoiceItem[]
                {
                    new SubjectSignatureQualificationWP.ChoiceItem("Индивидуальный предприниматель",
                        "Владелец сертификата является индивидуальным предпринимателем.",
                        SubjectSignatureQualification.SoleProprietor),
                    new SubjectSignatureQualificationWP.ChoiceItem("Наемный сотрудник",
                        "Владелец сертификата не является индивидуальным предпринимателем.",
                        SubjectSignatureQualification.ResponsibleExecutor)
                });

        public ClientCRW([NotNull] HelpProvider helpProvider, [NotNull] ISettingsEditor settingsEditor)
            : base(helpProvider, settingsEditor)
        {
            wpReneweeSelection_ = new ReneweeSelectionWP("Мастер поможет вам создать запрос на сертификат для работы\r\nв системе Декларант-Онлайн.");
            // These keys must equal the Id of the usage they fetch. OnBeforeSwitchPages looks the
            // data-collection page up by certUsage.Id in a dictionary that uses the same strings.
            var keClientUsage = Config.PredefinedCertUsages["ke-client"];
            var tpClientUsage = Config.PredefinedCertUsages["pdu-client"];
            var allClientUsage = Config.PredefinedCertUsages["ke-pdu-client"];

            // The order matters: the first button (ke-client) is checked by default, and it also
            // wins ties in GuessSelectedCertUsage.
            wpCertUsageSelection_ = new CertUsageSelectionWP(
                new[]
                {
                    new KeyValuePair<CertificateUsage, string>(keClientUsage, string.Format("{0} (рекомендуется)", keClientUsage.Name)),
                    new KeyValuePair<CertificateUsage, string>(allClientUsage, allClientUsage.Name),
                    new KeyValuePair<CertificateUsage, string>(tpClientUsage, tpClientUsage.Name)
                });

            wpFinal_ = new FinalWP(true,
                new string[] {
                    "Файлы {0} и\r\n{1} отправьте\r\nпо электронной почте в адрес вашего сервисного центра.\r\n\r\nВ письме обязательно укажите причину запроса на сертификат.",
                    string.Empty,
                    "Файл {0}\r\nраспечатайте, подпишите и передайте в ваш сервисный центр."
                });

            // All pages are added so that Pages.IndexOf can resolve any of them. Unused
            // data-collection and qualification pages are never reached, because
            // OnBeforeSwitchPages always redirects past them.
            Pages.AddRange(
                new WizardPage[]
                {
                    wpReneweeSelection_, wpCertUsageSelection_,
                    wpdcKeTpClient_, wpdcKeClient_, wpdcTpClient_,
                    wpssqJuridicalPerson_, wpssqSoleProprietor_,
                    wpDataConfirmation_, wpFinal_
                });

            dataCollectionPages_ = new Dictionary<string, DataCollectionWP>
            {
                {"ke-pdu-client", wpdcKeTpClient_},
                {"ke-client", wpdcKeClient_},
                {"pdu-client", wpdcTpClient_}
            };
        }

        /// <summary>
        /// Worked trace for an FNS usage whose owner is a sole proprietor. Next from usage
        /// selection goes to the mapped data-collection page, Next from there goes to
        /// wpssqSoleProprietor_, and Next from that goes to confirmation. Back from confirmation
        /// returns to wpssqSoleProprietor_, Back from there to the data-collection page, and Back
        /// from there to usage selection. Without FNS, the qualification pages are skipped in both
        /// directions.
        /// </summary>
        protected override void OnBeforeSwitchPages(BeforeSwitchPagesEventArgs e)
        {
            var oldPage = Pages[e.OldIndex];
            var certUsage = wpCertUsageSelection_.SelectedCertUsage;

            // неважно, идем мы вперед или назад, ловим момент смены типа запроса и проставляем страницы
            if (oldPage == wpCertUsageSelection_ && e.NewIndex > e.OldIndex
             || (oldPage is SubjectSignatureQualificationWP && e.NewIndex < e.OldIndex) 
             || (oldPage == wpDataConfirmation_ && !CertificateUsageTraits.FnsRequirementsSupportIsNeeded(certUsage) && e.NewIndex < e.OldIndex)
               )
            {
                // The out argument writes straight into selectedDataCollectionPage_. On a failed
                // lookup the field becomes null before the exception is thrown.
                if (!dataCollectionPages_.TryGetValue(certUsage.Id, out selectedDataCollectionPage_))
                    throw new ArgumentException(string.Format("Недопустимая область применения сертификата: {0}.", certUsage.Id));

                // The requested index is discarded. Whatever target the step had, it lands on the
                // single page chosen for the current usage.
                e.NewIndex = Pages.IndexOf(selectedDataCollectionPage_);
            }
            else
            {
                if (CertificateUsageTraits.FnsRequirementsSupportIsNeeded(certUsage)
                 && (oldPage is DataCollectionWP && e.NewIndex > e.OldIndex
                  || (oldPage == wpDataConfirmation_ && e.NewIndex < e.OldIndex))
                   )
                {
                    // The choice is recomputed on every entry. Changing the sole-proprietor data
                    // on the collection page then switches which qualification page follows.
                    selectedSignatureQualificationPage_ = selectedDataCollectionPage_.IsCertificateOwnerSoleProprietor
                        ? wpssqSoleProprietor_
                        : wpssqJuridicalPerson_;
                   
                    e.NewIndex = Pages.IndexOf(selectedSignatureQualificationPage_);
                }
                else if (oldPage is DataCollectionWP || oldPage is SubjectSignatureQualificationWP)
                    e.NewIndex = e.NewIndex > e.OldIndex
                        ? Pages.IndexOf(wpDataConfirmation_)
                        : Pages.IndexOf(wpCertUsageSelection_);
            }

            base.OnBeforeSwitchPages(e);
        }
    }
}
