/*
 * Builds every owner-data input field with its caption, lays a chosen subset of them out in a
 * three-column table, prefills them from an existing subject name and alternative names, and
 * checks the assembled request against name policies when the user moves forward. Derived pages
 * place rows through FillTablePanelRow, supply the confirmation-page pairs and assign
 * enrollmentData_. They must assign enrollmentData_ before a forward switch reaches the base
 * OnBeforeSwitchPages, because that check reads it.
 */
namespace EvmeDex.Ui.Enroll
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using EvmeDex.Asn1;
    using EvmeDex.Enroll;
    using EvmeDex.Enroll.Interfaces;
    using EvmeDex.Ui.Resources;
    using EvmeDex.Ui.Wizardry;

    /// <summary>
    /// Страница сбора сведений о владельце сертификата. Содержит все поля ввода, из которых
    /// наследники выбирают нужные для своей области применения сертификата
    /// (<see cref="FillTablePanelRow{T}"/>) и по которым строят <see cref="EnrollmentData"/>.
    /// </summary>
    internal abstract class DataCollectionWP : StandardWizardPage
    {
        protected readonly string targetCertUsageId_;
        /// <summary>
        /// Stays null until a derived page assigns it. EnrollmentData and the forward policy check
        /// both read it.
        /// </summary>
        protected CertificateRequestData enrollmentData_;

        /// <summary>
        /// Every field is created on every page, but only those a derived page passes to
        /// FillTablePanelRow are shown.
        /// </summary>
        protected readonly AnnotatedInputControl<InputTextBox> icFio_;
        protected readonly AnnotatedInputControl<InputTextBox> icTitle_;
        protected readonly AnnotatedInputControl<InputTextBox> icEmail_;
        protected readonly AnnotatedInputControl<InputTextBox> icPersonalInn_;
        protected readonly AnnotatedInputControl<InputTextBox> icOrgName_;
        protected readonly AnnotatedInputControl<InputTextBox> icOrgInn_;
        protected readonly AnnotatedInputControl<InputTextBox> icOrgKpp_;
        protected readonly AnnotatedInputControl<InputTextBox> icFssInsurantRegNumber_;
        protected readonly AnnotatedInputControl<InputTextBox> icFssSubdivisionCode_;
        protected readonly AnnotatedInputControl<InputTextBox> icOrgUnit_;
        protected readonly AnnotatedInputControl<InputTextBox> icOrgAddress_;
        protected readonly AnnotatedInputControl<RegionComboBox> icState_;
        protected readonly AnnotatedInputControl<InputTextBox> icLocality_;
        protected readonly AnnotatedInputControl<InputTextBox> icCn_;
        protected readonly AnnotatedInputControl<InputTextBox> icSecretPhrase_;
        protected readonly AnnotatedInputControl<TrustPortalUserIdInputTextBox> icTrustPortalUserId_;

        /// <summary>
        /// Question-mark icons whose text appears only as a tooltip. A derived page places them in
        /// the third column.
        /// </summary>
        protected readonly Label hlFio_;
        protected readonly Label hlOrgKpp_;
        protected readonly Label hlSecretPhrase_;
        protected readonly Label hlTrustPortalUserId_;

        private readonly TableLayoutPanel tlp_;
        /// <summary>
        /// A single tooltip serves all hint labels. AutoPopDelay of 20000 ms keeps the long
        /// two-line hints visible for 20 seconds.
        /// </summary>
        private readonly ToolTip toolTip_ = new ToolTip { AutoPopDelay = 20000 };

        /// <param name="rowCount">Число строк с полями ввода, которые разместит наследник.</param>
        /// <param name="targetCertUsageId">Идентификатор области применения сертификата.</param>
        /// <param name="centerContentVertically">Центрировать ли поля по вертикали (для коротких
        /// списков полей); иначе поля занимают страницу сверху.</param>
        protected DataCollectionWP(int rowCount, string targetCertUsageId, bool centerContentVertically)
            : base(centerContentVertically ? BodyContentStyle.CenteredVertically : BodyContentStyle.Filled)
        {
            targetCertUsageId_ = targetCertUsageId;

            Title = "Сведения о владельце сертификата";
            Description = "Заполните сведения о владельце сертификата. Поля, отмеченные\r\nзвездочкой, обязательны для заполнения.";

            // The mandatory flag only adds the asterisk to the caption. No emptiness check is made
            // on this page.
            icFio_ = new AnnotatedInputControl<InputTextBox>(new InputTextBox(), "Фамилия, имя, отчество", true);
            icTitle_ = new AnnotatedInputControl<InputTextBox>(new InputTextBox(), "Должность", false);
            icEmail_ = new AnnotatedInputControl<InputTextBox>(new InputTextBox(), "Адрес электронной почты", true);
            // MaxLength is 12 and only digits, hyphen and control keys get through, so
            // "123456789012" fits and a thirteenth digit is refused.
            icPersonalInn_ = new AnnotatedInputControl<InputTextBox>(new FixedWidthNumericInputTextBox(12), "ИНН владельца сертификата", true);
            icOrgName_ = new AnnotatedInputControl<InputTextBox>(new InputTextBox(), "Организация", true);
            icOrgInn_ = new AnnotatedInputControl<InputTextBox>(new FixedWidthNumericInputTextBox(12), "ИНН организации", true);
            // The numeric widths are 9 for KPP, 10 for the FSS register number and 4 for the FSS
            // subdivision code.
            icOrgKpp_ = new AnnotatedInputControl<InputTextBox>(new FixedWidthNumericInputTextBox(9), "КПП организации", true);
            icFssInsurantRegNumber_ = new AnnotatedInputControl<InputTextBox>(new FixedWidthNumericInputTextBox(10), "Реестровый номер в ФСС РФ", false);
            icFssSubdivisionCode_ = new AnnotatedInputControl<InputTextBox>(new FixedWidthNumericInputTextBox(4), "Код подразделения ФСС РФ", false);
            icOrgUnit_ = new AnnotatedInputControl<InputTextBox>(new InputTextBox(), "Подразделение", false);
            icOrgAddress_ = new AnnotatedInputControl<InputTextBox>(new InputTextBox(), "Адрес организации", false);
            icState_ = new AnnotatedInputControl<RegionComboBox>(new RegionComboBox(), "Регион", true);
            icLocality_ = new AnnotatedInputControl<InputTextBox>(new InputTextBox(), "Город", true);
            icCn_ = new AnnotatedInputControl<InputTextBox>(new InputTextBox(), "Общее имя", true);
            icSecretPhrase_ = new AnnotatedInputControl<InputTextBox>(new InputTextBox(), "Кодовая фраза", false);
            // The caption contains a line break, so both the label and the Caption shown on the
            // confirmation page span two lines.
            icTrustPortalUserId_ = new AnnotatedInputControl<TrustPortalUserIdInputTextBox>(new TrustPortalUserIdInputTextBox(), "Идентификатор пользователя\r\nПортала доверенных услуг", true);

            hlFio_ = CreateHintLabel("Фамилия, имя и отчество владельца сертификата полностью,\r\nнапример: Иванов Иван Иванович.");
            hlOrgKpp_ = CreateHintLabel("Для индивидуального предпринимателя КПП составляется из первых четырех цифр\r\nкода налоговой инспекции, в которой он состоит на учете, и пяти нулей.");
            hlSecretPhrase_ = CreateHintLabel("Кодовую фразу указывать не обязательно, она может потребоваться вам\r\nдля отзыва сертификата.");
            // The hint reuses the error text of the format rule for the configured CA, so the hint
            // and the reported violation read the same.
            hlTrustPortalUserId_ = CreateHintLabel(new TrustPortalUserIdFormatNPR(Config.CaId).ErrorMessage);

            // Подписи по ширине самой длинной, поля ввода занимают остальное место, подсказки справа.
            tlp_ = new StretchedTableLayoutPanel(3, rowCount) { Parent = PageBodyPanel, Padding = new Padding(10) };
            // Column 0 fits the widest caption, column 1 takes all remaining width for inputs, and
            // column 2 fits the hint icons.
            tlp_.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlp_.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tlp_.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        }

        /// <summary>
        /// Данные запроса на сертификат, собранные со страницы при последнем уходе с нее.
        /// </summary>
        public CertificateRequestData EnrollmentData
        {
            // Holds whatever the derived page last assigned, or null if it has assigned nothing
            // yet.
            get { return enrollmentData_; }
        }

        public string SecretPhrase
        {
            get { return icSecretPhrase_.InputControl.Text; }
        }

        /// <summary>
        /// Является ли владелец сертификата индивидуальным предпринимателем.
        /// </summary>
        public virtual bool IsCertificateOwnerSoleProprietor
        {
            // Derived pages for sole proprietors override this.
            get { return false; }
        }

        /// <summary>
        /// Пары "подпись — значение" для страницы проверки данных, в порядке показа.
        /// </summary>
        public abstract IEnumerable<KeyValuePair<string, string>> DataConfirmationPageContent { get; }

        /// <summary>
        /// Размещает в строке <paramref name="row"/> подпись и элемент ввода, а справа от них
        /// подсказку, если она задана.
        /// </summary>
        protected void FillTablePanelRow<T>(int row, AnnotatedInputControl<T> ic, Control hint = null)
            where T : Control
        {
            // Caption goes in column 0, input in column 1 and the optional hint in column 2. Row
            // indices are meant to stay below the rowCount given to the constructor.
            tlp_.Controls.Add(ic.CaptionLabel, 0, row);
            tlp_.Controls.Add(ic.InputControl, 1, row);

            if (hint != null)
            {
                tlp_.Controls.Add(hint, 2, row);
            }
        }

        /// <summary>
        /// Заполняет поля по имени субъекта и альтернативным именам обновляемого сертификата
        /// (или запроса). Поля, для которых значений нет, очищаются; кодовая фраза не меняется.
        /// </summary>
        internal virtual void FillData(DistinguishedName dn, Dictionary<EvmeDex.Oid, string> altNames)
        {
            // The full name is read from the Surname attribute alone and written back into the
            // single full-name field.
            icFio_.InputControl.Text = dn[KnownDnAttributes.Surname];
            icTitle_.InputControl.Text = dn[KnownDnAttributes.Title];
            icEmail_.InputControl.Text = dn[KnownDnAttributes.EmailAddress];
            icOrgName_.InputControl.Text = dn[KnownDnAttributes.Organization];
            icOrgUnit_.InputControl.Text = dn[KnownDnAttributes.OrganizationalUnit];
            icOrgAddress_.InputControl.Text = dn[KnownDnAttributes.UnstructuredAddress];
            // The value is set through Text, so a region name that is not in the drop-down list
            // still appears.
            icState_.InputControl.Text = dn[KnownDnAttributes.State];
            icLocality_.InputControl.Text = dn[KnownDnAttributes.Locality];
            icCn_.InputControl.Text = dn[KnownDnAttributes.CommonName];
            icFssInsurantRegNumber_.InputControl.Text = dn[KnownDnAttributes.FssInsurantRegNumber];
            icFssSubdivisionCode_.InputControl.Text = dn[KnownDnAttributes.FssSubdivisionCode];

            // Идентификатор абонента Контур-Экстерн имеет вид "ИНН-КПП-ИНН ФЛ".
            string clientId;
            // For example, "7701234567-770101001-123456789012" fills the organization INN, KPP and
            // personal INN. A two-part value fills only the first two and clears the personal INN.
            // A missing alternative name gives an empty array, which clears all three, and parts
            // beyond the third are ignored.
            var clientIdParts = altNames.TryGetValue(KonturExternClientIdOGN.OID, out clientId) ? clientId.Split('-') : new string[0];
            icOrgInn_.InputControl.Text = clientIdParts.Length > 0 ? clientIdParts[0] : string.Empty;
            icOrgKpp_.InputControl.Text = clientIdParts.Length > 1 ? clientIdParts[1] : string.Empty;
            icPersonalInn_.InputControl.Text = clientIdParts.Length > 2 ? clientIdParts[2] : string.Empty;

            string userId;
            // The portal user identifier comes from the principal-name alternative name, or is
            // cleared when that name is absent.
            icTrustPortalUserId_.InputControl.Text = altNames.TryGetValue(PrincipalNameOGN.OID, out userId) ? userId : string.Empty;
        }

        /// <summary>
        /// Наследники строят <see cref="enrollmentData_"/> и затем вызывают этот метод: при переходе
        /// вперед имя субъекта и альтернативные имена проверяются на соответствие политикам имен
        /// области применения сертификата, и при нарушениях переход отменяется. Квалификация подписи
        /// выбирается позже, поэтому здесь она не проверяется.
        /// </summary>
        public override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
        {
            base.OnBeforeSwitchPages(e);

            // Moving back, or staying on the same index, skips validation, so the user can always
            // leave the page backwards with invalid data.
            if (e.NewIndex <= e.OldIndex)
            {
                return;
            }

            // This reads the request data the derived page built in its own override before
            // calling this method.
            var rawEnrollmentData = enrollmentData_.AssembleRawEnrollmentData();
            // The policy set is chosen by the certificate usage EKUs, and then the subject name
            // and alternative names are checked against it together.
            var result = GlobalNamePolicyResolver.Instance.Resolve(rawEnrollmentData.CertificateUsage.Ekus).Verify(rawEnrollmentData.Dn, rawEnrollmentData.AlternativeNames);

            if (!result.Succeeded)
            {
                // The warning shows the combined message of all violations, and cancelling keeps
                // the user on this page to correct them.
                ShowWarning(result.ErrorMessage);
                e.Cancel = true;
            }
        }

        private Label CreateHintLabel(string hint)
        {
            // A 16×16 image label with a 4-pixel left margin sits just right of its input field.
            var hl = new Label
            {
                Size = new Size(16, 16),
                Margin = new Padding(4, 0, 0, 0),
                Anchor = AnchorStyles.Left,
                Image = ImageResources.HintQuestionMark
            };

            toolTip_.SetToolTip(hl, hint);
            return hl;
        }
    }
}
