/*
 * Wizard page that lists the active certificate request forms for a key medium and lets the user
 * create and post requests, save a request form, install issued certificates and archive rejected
 * forms. Every server or crypto step goes through InitiateAction, which allows one operation at a
 * time, runs it on a thread-pool thread and reports status messages and the final outcome to
 * OnActionProgressChanged. On success that callback rebuilds the list with UpdateUi. On failure it
 * shows an error form, and in both cases it re-enables the page. Each row gets an action panel
 * chosen from its form state, whose button raises ActionInitiated, wired to the matching async
 * method. A cache of posted requests keeps the key container and request data needed later to
 * install a certificate or save a request form.
 */
using log4net;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Client;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.PInvoke.CryptoApi;
using EvmeDex.Ui.Wizardry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;

namespace EvmeDex.Ui.Enroll.V3
{
    internal class EnrollmentWP
        : StandardWizardPage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EnrollmentWP));

        /// <summary>
        /// Per-operation data passed to the worker and back to the completion callback as the
        /// operation's AsyncState: the error caption plus whichever controller and secret phrase
        /// that action needs.
        /// </summary>
        private struct CallerContext
        {
            public readonly string ErrorFormCaption;
            public string SecretPhrase;
            public RequestFormController RequestFormController;
            public ProlongationRequestController ProlongationRequestController;

            public CallerContext(string errorFormCaption)
            {
                ErrorFormCaption = errorFormCaption;
                SecretPhrase = string.Empty;
                RequestFormController = null;
                ProlongationRequestController = null;
            }
        }

        /// <summary>
        /// Intermediate result of an operation; a non-null CaRequest makes the progress callback
        /// open a viewer for that request.
        /// </summary>
        private struct Progress
        {
            public readonly string Message;
            public readonly ImmutableCaRequest CaRequest;

            public Progress(string message, ImmutableCaRequest caRequest)
            {
                Message = message;
                CaRequest = caRequest;
            }
        }

        /// <summary>
        /// Busy flag: 0 when idle, 1 while an operation runs; InitiateAction sets it and the
        /// worker's finally block resets it.
        /// </summary>
        private int gatewayIsInUse_;
        private EnrollmentController enrollmentController_;
        private string secretPhrase_ = string.Empty;
        /// <summary>
        /// Created once and kept across InitState calls, so key containers and requests posted
        /// earlier can still be found by form id.
        /// </summary>
        private PostedCaRequestsCache postedCaRequests_;
        private readonly Button btnRefresh_;
        private readonly Label lblStatus_;
        private readonly StretchedTableLayoutPanel pnlDynamic_;

        public EnrollmentWP()
            : base(StandardWizardPage.BodyContentStyle.Filled)
        {
            Title = "Запрос на получение сертификата";
            // Two rows: the refresh button and status label on top, the dynamic content below,
            // which UpdateUi replaces after each successful operation.
            var mainLayoutPanel = new StretchedTableLayoutPanel(1, 2) { Parent = PageBodyPanel, Padding = new Padding(10) };
            var topBar = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty, Padding = Padding.Empty, FlowDirection = FlowDirection.LeftToRight };
            mainLayoutPanel.Controls.Add(topBar, 0, 0);
            btnRefresh_ = new Button { Parent = topBar, AutoSize = true, Margin = Padding.Empty, Anchor = AnchorStyles.Left, Text = "Обновить" };
            btnRefresh_.Click += (sender, e) => GetActiveRequestFormsAsync();
            lblStatus_ = new Label { Parent = topBar, AutoSize = true, Anchor = AnchorStyles.Left, Text = string.Empty };
            pnlDynamic_ = new StretchedTableLayoutPanel(1, 2);
            mainLayoutPanel.Controls.Add(pnlDynamic_, 0, 1);
        }

        /// <summary>
        /// Next stays disabled while this page is active; only moving back re-enables it.
        /// </summary>
        private void InitStateInternal(EnrollmentController enrollmentController)
        {
            enrollmentController_ = enrollmentController;
            if (postedCaRequests_ == null)
                postedCaRequests_ = new PostedCaRequestsCache();
            Owner.NextEnabled = false;
        }

        public void InitState(EnrollmentController enrollmentController)
        {
            if (enrollmentController == null) throw new ArgumentNullException("enrollmentController");
            InitStateInternal(enrollmentController);
            // The page loads the form list immediately, so the caller gets a populated page
            // without pressing Refresh.
            GetActiveRequestFormsAsync();
        }

        public void InitState(EnrollmentController ec, ProlongationRequestController prc, string secretPhrase)
        {
            if (ec == null) throw new ArgumentNullException("ec");
            if (prc == null) throw new ArgumentNullException("prc");
            InitStateInternal(ec);
            // Unlike the other overload, this starts by generating and posting a renewal request,
            // and that action reloads the form list at its end.
            PostProlongationRequestAsync(prc, secretPhrase);
        }

        public override void OnBeforeSwitchPages(Wizard.BeforeSwitchPagesEventArgs e)
        {
            // Only backward navigation clears the list and re-enables Next, so returning to the
            // page starts from an empty list until InitState runs again.
            if (e.NewIndex < e.OldIndex)
            {
                pnlDynamic_.Controls.Clear();
                Owner.NextEnabled = true;
            }
        }

        /// <summary>
        /// The new content is fully built before the old one is cleared, so the swap happens in one
        /// layout pass.
        /// </summary>
        private void UpdateUi()
        {
            var topPanel = BuildHeaderPanel();
            var formsPanel = new Panel { AutoScroll = true, Dock = DockStyle.Fill, Margin = Padding.Empty, Padding = Padding.Empty };
            formsPanel.SuspendLayout();
            foreach (var requestForm in enrollmentController_.ActiveForms)
                formsPanel.Controls.Add(BuildRequestFormPanel(requestForm));
            formsPanel.ResumeLayout(false);
            pnlDynamic_.SuspendLayout();
            pnlDynamic_.Controls.Clear();
            pnlDynamic_.Controls.Add(topPanel, 0, 0);
            pnlDynamic_.Controls.Add(formsPanel, 0, 1);
            pnlDynamic_.ResumeLayout(true);
        }

        private StretchedTableLayoutPanel BuildHeaderPanel()
        {
            var panel = new StretchedTableLayoutPanel(1, 0);
            string message;
            // Zero forms shows a heading followed by two possible reasons; one or more forms shows
            // a single line.
            switch (enrollmentController_.ActiveForms.Count)
            {
                case 0: message = "Для данного ключевого носителя нет активных запросов на сертификаты.\r\nВозможные причины:"; break;
                case 1: message = "Получены данные для одного сертификата ЭЦП."; break;
                default: message = "Получены данные для нескольких сертификатов ЭЦП."; break;
            }
            new PaddedLabel(panel, message, new Padding(0, 5, 0, 5));
            if (enrollmentController_.ActiveForms.Count == 0)
            {
                new PaddedLabel(panel, "Сертификаты, предназначавшиеся для данного ключевого носителя, уже\r\nбыли получены. Если вам нужны дополнительные сертификаты, обратитесь\r\nв сервисный центр.", new Padding(0, 5, 0, 5));
                new PaddedLabel(panel, "Запросы на сертификаты не были созданы. Обратитесь в сервисный центр.", new Padding(0, 5, 0, 5));
            }
            return panel;
        }

        private class RequestFormCaptionLabel
            : LinkLabel
        {
            public RequestFormCaptionLabel(string caption)
            {
                // Long captions get one line break at the last space at or before index 50; for
                // example, a 60-character name with a space at index 45 breaks after that space.
                // With no such space, or only a space at index 0, the text stays on one line.
                var formattedCaption = caption;
                if (formattedCaption.Length > 50)
                {
                    var splitIndex = formattedCaption.LastIndexOf(' ', 50);
                    if (splitIndex > 0)
                        formattedCaption = formattedCaption.Insert(splitIndex + 1, Environment.NewLine);
                }
                Margin = Padding.Empty;
                Padding = new Padding(0, 2, 0, 2);
                AutoSize = true;
                Dock = DockStyle.Left;
                Text = formattedCaption;
                LinkBehavior = LinkBehavior.AlwaysUnderline;
                // The whole caption is one link; clicking it opens the request details dialog set
                // up in BuildRequestFormPanel.
                Links.Add(0, Text.Length);
            }
        }

        /// <summary>
        /// Base for the per-state action panels; every ActionButton inside it raises
        /// ActionInitiated with the panel's controller, whatever the button's text.
        /// </summary>
        private class RequestFormActionPanel
            : FlowLayoutPanel
        {
            public delegate void ActionInitiatedEventHandler(object sender, RequestFormController fc);
            private readonly RequestFormController fc_;

            public event ActionInitiatedEventHandler ActionInitiated;

            protected RequestFormActionPanel(RequestFormController fc)
            {
                fc_ = fc;
                AutoSize = true;
                AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                Dock = DockStyle.Right;
                Margin = Padding.Empty;
                Padding = Padding.Empty;
                WrapContents = false;
                FlowDirection = FlowDirection.TopDown;
            }

            private void OnActionButtonClick(object sender, EventArgs args)
            {
                // With no handler attached the click does nothing; BuildRequestFormPanel leaves
                // the installed-certificate panel without one.
                if (ActionInitiated != null)
                    ActionInitiated(sender, fc_);
            }

            protected class ActionLabel
                : Label
            {
                public ActionLabel(Control parent, string text)
                {
                    Parent = parent;
                    AutoSize = true;
                    Dock = DockStyle.Right;
                    TextAlign = ContentAlignment.TopRight;
                    Text = text;
                }
            }

            protected class ActionLinkLabel
                : LinkLabel
            {
                public ActionLinkLabel(Control parent, string text)
                {
                    Parent = parent;
                    AutoSize = true;
                    Dock = DockStyle.Right;
                    TextAlign = ContentAlignment.TopRight;
                    Text = text;
                    LinkBehavior = LinkBehavior.AlwaysUnderline;
                }
            }

            protected class ActionButton
                : Button
            {
                public ActionButton(RequestFormActionPanel parent, string text)
                {
                    Parent = parent;
                    AutoSize = true;
                    Dock = DockStyle.Right;
                    BackColor = SystemColors.Control;
                    Text = text;
                    // The constructor wires the button to its parent's click handler, so adding a
                    // button to a panel is enough to make it raise ActionInitiated.
                    Click += parent.OnActionButtonClick;
                }
            }
        }

        private class GenerateRequestRFAP
            : RequestFormActionPanel
        {
            public GenerateRequestRFAP(RequestFormController fc)
                : base(fc)
            {
                new ActionButton(this, "Создать запрос...");
            }
        }

        private class WaitResponseRFAP
            : RequestFormActionPanel
        {
            public WaitResponseRFAP(RequestFormController fc, bool canSaveCertificateRequestForm)
                : base(fc)
            {
                new ActionLabel(this, "Запрос отправлен,\r\nожидается выдача сертификата.\r\nЧерез 15-20 минут нажмите на кнопку «Обновить».");
                // The save button is offered only when the cache holds the request for this form,
                // because saving needs the request data and secret phrase.
                if (canSaveCertificateRequestForm) new ActionButton(this, "Сохранить бланк запроса...");
            }
        }

        private class InstallCertificateRFAP
            : RequestFormActionPanel
        {
            public InstallCertificateRFAP(RequestFormController fc)
                : base(fc)
            {
                // The link covers the first 10 characters, i.e. the word "Сертификат", and opens
                // the issued certificate in the standard certificate dialog.
                var lbl1 = new ActionLinkLabel(this, "Сертификат готов") { Links = { { 0, 10 } } };
                lbl1.LinkClicked += (sender, e) =>
                    {
                        var issuedCert = new X509Certificate2(fc.CaResponse.Certificate.DerEncoding);
                        X509Certificate2UI.DisplayCertificate(issuedCert, Handle);
                    };
                new ActionButton(this, "Установить");
            }
        }

        private class CertificateIsInstalledRFAP
            : RequestFormActionPanel
        {
            public CertificateIsInstalledRFAP(RequestFormController fc)
                : base(fc)
            {
                var lbl1 = new ActionLinkLabel(this, "Сертификат установлен") { Links = { { 0, 10 } } };
                lbl1.LinkClicked += (sender, e) =>
                    {
                        var issuedCert = new X509Certificate2(fc.CaResponse.Certificate.DerEncoding);
                        X509Certificate2UI.DisplayCertificate(issuedCert, Handle);
                    };
            }
        }

        private class ViewRejectionReasonRFAP
            : RequestFormActionPanel
        {
            public ViewRejectionReasonRFAP(RequestFormController fc)
                : base(fc)
            {
                var lbl1 = new ActionLinkLabel(this, "Отказано в выдаче (причина)");
                // Only the word in parentheses is a link, found by its position in the text and 7
                // characters long.
                lbl1.Links.Add(lbl1.Text.IndexOf("причина"), 7);
                lbl1.LinkClicked += (sender, args) => new RejectionReasonForm(false) { RejectionReason = fc.CaResponse.RejectionReason }.ShowDialog(this);
                new ActionButton(this, "Удалить из списка");
            }
        }

        private void GetActiveRequestFormsAsync()
        {
            InitiateAction(GetActiveRequestForms, new CallerContext("При получении данных с сервера произошла ошибка:"));
        }

        private void PostProlongationRequestAsync(ProlongationRequestController prc, string secretPhrase)
        {
            var ctx = new CallerContext("При формировании запроса на обновление произошла ошибка:") { ProlongationRequestController = prc, SecretPhrase = secretPhrase };
            InitiateAction(PostProlongationRequest, ctx);
        }

        private void GenerateAndPostCaRequestAsync(object sender, RequestFormController fc)
        {
            // The secret phrase is the one last confirmed in a request details dialog, captured
            // when the button is clicked.
            var ctx = new CallerContext("При формировании запроса на сертификат произошла ошибка:") { RequestFormController = fc, SecretPhrase = secretPhrase_ };
            InitiateAction(GenerateAndPostCaRequest, ctx);
        }

        private void InstallCertificateAsync(object sender, RequestFormController fc)
        {
            var ctx = new CallerContext("При установке сертификата произошла ошибка:") { RequestFormController = fc };
            InitiateAction(InstallCertificate, ctx);
        }

        private void ArchiveRequestFormAsync(object sender, RequestFormController fc)
        {
            var ctx = new CallerContext("При архивировании формы запроса произошла ошибка:") { RequestFormController = fc };
            InitiateAction(ArchiveRequestForm, ctx);
        }

        /// <summary>
        /// Reloads the active forms, then fetches the CA response for every Examined form. This
        /// guarantees that BuildRequestFormPanel can read CaResponse for those forms; a missing
        /// response fails the whole operation.
        /// </summary>
        private void GetActiveRequestForms(AsyncOperation<VoidResult, Progress> op)
        {
            op.SetIntermediateResult(new Progress("Получение данных с сервера...", null));
            enrollmentController_.GetActiveRequestForms();
            foreach (var fc in enrollmentController_.ActiveForms)
            {
                if (fc.RequestForm.FormState == RequestFormState.Examined)
                {
                    fc.GetCaResponse();
                    if (fc.CaResponse == null)
                        throw new InvalidOperationException("Форма запроса находится в состоянии Examined, но ответ УЦ недоступен.");
                }
            }
        }

        private void PostProlongationRequest(AsyncOperation<VoidResult, Progress> op)
        {
            // The renewal subject's DN gives the container name hint; the rest follows
            // GenerateAndPostCaRequest.
            var prc = ((CallerContext)op.AsyncState).ProlongationRequestController;

            op.SetIntermediateResult(new Progress("Выбор имени ключевого контейнера...", null));
            var containerNameHint = KeyContainerHelper.SuggestContainerNameHint(prc.CertificateToRenew.Subject.Dn);
            var containerDescriptor = KeyContainerHelper.PrepareKeyContainerDescriptor(Config.DefaultCertificateEnrollment, Config.DefaultCsp, containerNameHint, false);

            op.SetIntermediateResult(new Progress("Формирование ключевой пары и запроса на сертификат...", null));
            prc.GenerateCaRequest(Config.DefaultCertificateEnrollment, containerDescriptor, ((CallerContext)op.AsyncState).SecretPhrase);

            // Passing the request here opens the request viewer while the request is being sent.
            op.SetIntermediateResult(new Progress("Отправка запроса на сервер...", prc.CaRequest));
            prc.PostProlongationRequest();
            // The container is cached under the form id so that InstallCertificate can later pair
            // the issued certificate with this key.
            postedCaRequests_.Add(prc.FormId, prc.CaRequest, containerDescriptor);

            // Reloading runs inside the same operation, so the list shows the new form state when
            // the operation completes.
            GetActiveRequestForms(op);
        }

        /// <summary>
        /// Steps run in a fixed order: choose a container name, generate the key pair and request,
        /// post it, cache it, then reload. The cache entry is added only after the post succeeds.
        /// </summary>
        private void GenerateAndPostCaRequest(AsyncOperation<VoidResult, Progress> op)
        {
            var fc = ((CallerContext)op.AsyncState).RequestFormController;

            op.SetIntermediateResult(new Progress("Выбор имени ключевого контейнера...", null));
            var containerNameHint = KeyContainerHelper.SuggestContainerNameHint(fc.RequestForm.SubjectName);
            var containerDescriptor = KeyContainerHelper.PrepareKeyContainerDescriptor(Config.DefaultCertificateEnrollment, Config.DefaultCsp, containerNameHint, false);

            op.SetIntermediateResult(new Progress("Формирование ключевой пары и запроса на сертификат...", null));
            fc.GenerateCaRequest(Config.DefaultCertificateEnrollment, containerDescriptor, ((CallerContext)op.AsyncState).SecretPhrase);

            op.SetIntermediateResult(new Progress("Отправка запроса на сервер...", fc.CaRequest));
            fc.PostCaRequest();
            postedCaRequests_.Add(fc.RequestForm.FormId, fc.CaRequest, containerDescriptor);

            GetActiveRequestForms(op);
        }

        private void InstallCertificate(AsyncOperation<VoidResult, Progress> op)
        {
            var fc = ((CallerContext)op.AsyncState).RequestFormController;

            op.SetIntermediateResult(new Progress("Установка сертификата...", null));
            // If the key container was cached when the request was posted in this session, the
            // certificate is installed into it; otherwise the overload without a container is
            // used.
            var keyContainer = postedCaRequests_.FindKeyContainer(fc.RequestForm.FormId);
            if (keyContainer != null)
            {
                Config.DefaultCertificateEnrollment.InstallCertificate(fc.CaResponse.Certificate, keyContainer);
            }
            else
            {
                Config.DefaultCertificateEnrollment.InstallCertificate(fc.CaResponse.Certificate, false);
            }
            // The last element of the trust chain is passed on its own and all preceding elements
            // as the rest of the chain; an empty chain makes Last throw and fails the operation.
            Config.DefaultCertificateEnrollment.InstallCaCertificates(fc.CaResponse.TrustChain.Last(), fc.CaResponse.TrustChain.Take(fc.CaResponse.TrustChain.Count - 1), false);

            op.SetIntermediateResult(new Progress("Форма запроса переводится в архивное состояние...", null));
            // No reload follows, so UpdateUi rebuilds rows from the current in-memory list after
            // the archive.
            fc.ArchiveRequestForm();
        }

        private void ArchiveRequestForm(AsyncOperation<VoidResult, Progress> op)
        {
            var fc = ((CallerContext)op.AsyncState).RequestFormController;

            op.SetIntermediateResult(new Progress("Форма запроса переводится в архивное состояние...", null));
            fc.ArchiveRequestForm();

            // After a rejected form is archived the list is reloaded from the server.
            GetActiveRequestForms(op);
        }

        private void InitiateAction(Action<AsyncOperation<VoidResult, Progress>> action, CallerContext callerContext)
        {
            // Starting a second operation while one runs throws on the calling thread, before any
            // UI is disabled.
            if (Interlocked.CompareExchange(ref gatewayIsInUse_, 1, gatewayIsInUse_) != 0)
                throw new InvalidOperationException("Обмен данными с сервером уже выполняется.");
            // The callback receives both progress reports and completion; the caller context
            // travels as AsyncState.
            var op = new AsyncOperation<VoidResult, Progress>(OnActionProgressChanged, callerContext);
            new Action<AsyncOperation<VoidResult, Progress>>(operation =>
                {
                    Exception ex = null;
                    try
                    {
                        // Any exception is caught and handed to completion, so failures reach the
                        // callback as the result's error instead of being thrown on the worker
                        // thread.
                        action(operation);
                    }
                    catch (Exception x)
                    {
                        ex = x;
                    }
                    finally
                    {
                        // The busy flag is cleared before completion is signalled, so the callback
                        // can already start another operation.
                        Interlocked.Exchange(ref gatewayIsInUse_, 0);
                        operation.SetAsCompleted(VoidResult.Value, ex, false);
                    }
                }).BeginInvoke(op, null, null);
            // The page is disabled after the worker starts; EnableUi in the completion callback
            // restores it.
            DisableUi();
        }

        [SynchronizedCallback]
        private void OnActionProgressChanged(IAsyncOperation<VoidResult, Progress> operation)
        {
            // The status label shows the current step message and is cleared on completion.
            lblStatus_.Text = (operation.IsCompleted ? string.Empty : operation.IntermediateResult.Message);
            if (!operation.IsCompleted)
            {
                var caRequest = operation.IntermediateResult.CaRequest;
                if (caRequest != null)
                    FormViewerForm.Show(caRequest.CertificateRequest, caRequest.SecretPhrase, this);
            }
            else
            {
                try
                {
                    Exception ex;
                    operation.GetResult(out ex);
                    if (ex == null)
                    {
                        UpdateUi();
                    }
                    else
                    {
                        Log.Error("Асинхронная операция завершилась ошибкой.", ex);
                        var cryptoApiException = ex as CryptoApiException;
                        // A CryptoApiException with this exact error code is only logged: no error
                        // form is shown and the current list stays. Any other error clears the
                        // list before showing the error form.
                        if (cryptoApiException == null || cryptoApiException.ErrorCode != unchecked((int)0x8010006E))
                        {
                            pnlDynamic_.Controls.Clear();
                            ErrorInfoForm.ShowException(((CallerContext)operation.AsyncState).ErrorFormCaption, ex, this);
                        }
                    }
                }
                finally
                {
                    // The page is re-enabled whether the result was success, a shown error or a
                    // logged one.
                    EnableUi();
                }
            }
        }

        private Panel BuildRequestFormPanel(RequestFormController fc)
        {
            var lbl = new RequestFormCaptionLabel(fc.RequestForm.SubjectName.CommonName);
            // The phrase from the details dialog is kept only when the dialog ends with OK; it is
            // used by later request generation.
            lbl.LinkClicked += (sender, e) =>
                {
                    var frm = new RequestDetailsForm(fc.RequestForm) { SecretPhrase = secretPhrase_ };
                    if (frm.ShowDialog(this) == DialogResult.OK)
                        secretPhrase_ = frm.SecretPhrase;
                };
            RequestFormActionPanel rfap;
            // The row's action panel follows the form state: New creates and posts a request,
            // Pending waits or saves the form, Examined installs, shows or archives, and any other
            // state throws.
            switch (fc.RequestForm.FormState)
            {
                case RequestFormState.New:
                    rfap = new GenerateRequestRFAP(fc);
                    rfap.ActionInitiated += GenerateAndPostCaRequestAsync;
                    break;
                case RequestFormState.Pending:
                    rfap = new WaitResponseRFAP(fc, postedCaRequests_.FindCaRequest(fc.RequestForm.FormId) != null);
                    rfap.ActionInitiated += SaveCertificateRequestForm;
                    break;
                case RequestFormState.Examined:
                    // A certificate in the CA response means the request was granted; without one
                    // the form was rejected and can only be archived.
                    if (fc.CaResponse.Certificate != null)
                    {
                        // A form marked JustArchived gets the installed-certificate panel, which
                        // has no action button.
                        if (fc.JustArchived)
                        {
                            rfap = new CertificateIsInstalledRFAP(fc);
                        }
                        else
                        {
                            rfap = new InstallCertificateRFAP(fc);
                            rfap.ActionInitiated += InstallCertificateAsync;
                        }
                    }
                    else
                    {
                        rfap = new ViewRejectionReasonRFAP(fc);
                        rfap.ActionInitiated += ArchiveRequestFormAsync;
                    }
                    break;
                default:
                    throw new InvalidOperationException("Форма запроса находится в недопустимом состоянии.");
            }
            var fcp = new Panel { Dock = DockStyle.Top, Margin = Padding.Empty, Padding = new Padding(0, 0, 0, 2) };
            // The row is as tall as its taller part plus the 2-pixel bottom padding; for example,
            // label 19 and action panel 45 give 47.
            fcp.Height = Math.Max(lbl.PreferredSize.Height, rfap.PreferredSize.Height) + fcp.Padding.Vertical;
            // The padding of the outer panel shows through below this grey panel, separating rows.
            var tlp = new Panel { Parent = fcp, Dock = DockStyle.Fill, Margin = Padding.Empty, Padding = Padding.Empty, BackColor = Color.FromArgb(211, 211, 211) };
            tlp.Controls.AddRange(new Control[] { lbl, rfap });
            return fcp;
        }

        private void DisableUi()
        {
            Owner.BackEnabled = false;
            btnRefresh_.Enabled = false;
            pnlDynamic_.Enabled = false;
        }

        private void EnableUi()
        {
            Owner.BackEnabled = true;
            btnRefresh_.Enabled = true;
            pnlDynamic_.Enabled = true;
        }

        private void SaveCertificateRequestForm(object sender, RequestFormController fc)
        {
            // The default file name comes from the subject's common name, passed through
            // FileNameHelper, with a double extension that the dialog keeps intact.
            var saveFileDialog = new SaveFileDialog
                {
                    SupportMultiDottedExtensions = true,
                    DefaultExt = "p10.html",
                    Filter = "Бланки запросов на сертификаты|*.p10.html|Все файлы|*.*",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    FileName = FileNameHelper.FormatSafeFileName("{0}.p10.html", fc.RequestForm.SubjectName.CommonName)
                };
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The cache entry is the one whose presence made the save button appear for this
                // form when the row was built.
                var caRequest = postedCaRequests_.FindCaRequest(fc.RequestForm.FormId);
                var html = PkiFormGenerator.CreateForm(caRequest.CertificateRequest, caRequest.SecretPhrase);
                File.WriteAllText(saveFileDialog.FileName, html);
            }
        }
    }
}
