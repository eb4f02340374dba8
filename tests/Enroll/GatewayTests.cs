/*
 * Runs enrollment scenarios end to end against a separate gateway process that is started once for
 * this test class. GatewayStub launches that process under mono, with its data folder in the
 * shared test root, and waits for its first output line. It also supplies the gateway URL, the
 * call timeout and the disabled-proxy settings that GatewayProxyFactory reads. Tests act as the
 * client through the factory's proxy, the controllers and the wizard pages. They act as the
 * gateway operator through Run, with the add-form, issue and reject commands. Each test uses fresh
 * token ids and key containers, so forms and keys left by other tests never match its queries.
 */
namespace EvmeDex.Tests.Enroll
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Windows.Forms;
    using EvmeDex.Asn1;
    using EvmeDex.Configuration;
    using EvmeDex.Enroll;
    using EvmeDex.Enroll.Client;
    using EvmeDex.Enroll.Interfaces;
    using EvmeDex.PInvoke.CryptoApi;
    using EvmeDex.Ui.Enroll;
    using EvmeDex.Ui.Enroll.V3;
    using Xunit;

    /// <summary>The gateway stand-in (stubs/gateway) serving on a free loopback port, with its data under StubEnvironment.</summary>
    public sealed class GatewayStub : IDisposable, IGatewayProxySettingsProvider, ISettingsProvider<WebProxySettings>
    {
        /// <summary>
        /// Path of the stub's executable, read from the test assembly's metadata attribute with key
        /// GatewayStub. Single throws at type initialization unless there is exactly one such
        /// attribute.
        /// </summary>
        static readonly string Exe = typeof(GatewayStub).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "GatewayStub").Value;
        /// <summary>
        /// Touching StubEnvironment first runs its static setup. The stub keeps its data in the
        /// gateway subfolder of that shared root, which Start passes to every process through
        /// GATEWAY_DATA_DIR.
        /// </summary>
        readonly string dataDir_ = Path.Combine(StubEnvironment.Init(), "gateway");
        readonly int port_;
        readonly Process serve_;

        public GatewayStub()
        {
            // Binding to port 0 lets the system pick a free loopback port. The listener is stopped
            // at once so the stub process can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port_ = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The first line the serve process writes is taken as the sign that it is listening.
            // The handler sets the event on every line, and sets after the first change nothing.
            var listening = new ManualResetEvent(false);
            serve_ = Start("serve", port_.ToString());
            serve_.OutputDataReceived += (sender, e) => listening.Set();
            serve_.BeginOutputReadLine();
            // Waits up to 60 seconds. A serve process that prints nothing makes the fixture fail,
            // and with it every test of the class.
            Assert.True(listening.WaitOne(60000), "The gateway stand-in did not start.");
        }

        /// <summary>Runs an operator command of the stand-in (add-form, issue, reject) and returns its output.</summary>
        public string Run(params string[] args)
        {
            // Each command is a separate short-lived process that shares the data folder with the
            // running serve process.
            using (var process = Start(args))
            {
                // Output is read to the end before waiting for exit, so a command whose output
                // fills the pipe cannot block. A nonzero exit code fails the calling test, and the
                // trimmed output is what AddForm parses as a form id.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output.Trim();
            }
        }

        Process Start(params string[] args)
        {
            // Runs the executable under mono with each argument wrapped in double quotes. This
            // keeps arguments that contain spaces, such as subject names and rejection reasons, as
            // single arguments.
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { Exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                // Redirecting output and setting environment variables both require
                // UseShellExecute to be false.
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["GATEWAY_DATA_DIR"] = dataDir_;
            return Process.Start(info);
        }

        public void Dispose()
        {
            // Only the long-running serve process needs killing, because Run waits for each
            // command to exit.
            serve_.Kill();
            serve_.WaitForExit();
        }

        /// <summary>
        /// These members are what GatewayProxyFactory reads: the stub's loopback URL, a 60-second
        /// call timeout, and a Disabled proxy mode so that calls go straight to the port.
        /// </summary>
        public string GetGatewayUrl() { return "http://127.0.0.1:" + port_ + "/"; }

        public int GetGatewayCallsTimeout() { return 60000; }

        public IWebProxyManager GetWebProxyManager() { return new WebProxyManager(this, null); }

        public WebProxySettings GetSettings() { return new WebProxySettings { Mode = WebProxyMode.Disabled }; }

        /// <summary>
        /// Updates are ignored, so GetSettings keeps reporting Disabled.
        /// </summary>
        public void UpdateSettings(WebProxySettings settings) { }
    }

    /// <summary>
    /// IClassFixture gives every test of this class the same GatewayStub. It is created before the
    /// first test and disposed after the last, so the gateway's data carries over between tests.
    /// </summary>
    public class GatewayTests : IClassFixture<GatewayStub>
    {
        readonly GatewayStub gateway_;
        readonly GatewayProxyFactory factory_;

        public GatewayTests(GatewayStub gateway)
        {
            gateway_ = gateway;
            factory_ = new GatewayProxyFactory(gateway);
        }

        static string NewToken()
        {
            // Produces 32 upper-case hex digits, new on each call, so one test's forms never
            // appear under another test's token.
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        static KeyContainerDescriptor NewContainer()
        {
            // Gives a fresh container name in the default provider on each call, so installed keys
            // and certificates of different tests do not collide.
            return new KeyContainerDescriptor(Config.DefaultCsp, "gw-" + Guid.NewGuid().ToString("N"), false);
        }

        /// <summary>A ke-monitoring form whose subject passes the usage's name policies.</summary>
        Guid AddForm(string tokenId, string commonName)
        {
            // The add-form command prints the new form's id, which is parsed here. Guid.Parse
            // throws if the output is anything else.
            return Guid.Parse(gateway_.Run("add-form", tokenId, "ke-monitoring",
                "CN=" + commonName + ",SURNAME=Иванов Иван Иванович,O=ООО Ромашка,L=Екатеринбург,ST=66 Свердловская область,C=RU,E=ivanov@example.ru"));
        }

        /// <summary>What EnrollmentWP does for a New form: post its request, and once issued install the certificate and its chain, then archive.</summary>
        RequestFormController Enroll(string tokenId, KeyContainerDescriptor container, int days, bool install = true)
        {
            // Single below fails if the token already has an active form, so the token must have
            // none open when Enroll is called.
            AddForm(tokenId, "MONITORING_1234");
            var enrollment = new EnrollmentController(factory_, tokenId);
            // Fills ActiveForms with the token's active forms as reported by the gateway.
            enrollment.GetActiveRequestForms();
            var form = enrollment.ActiveForms.Single();
            // Generates the key in the container and a request for the form using the secret
            // phrase, then posts the request. The gateway has no certificate to return until the
            // operator issues it.
            form.GenerateCaRequest(Config.DefaultCertificateEnrollment, container, "кодовое слово");
            form.PostCaRequest();

            // The day count goes to the stub's issue command. The renewal page test relies on it
            // to get certificates that are near and far from expiry.
            gateway_.Run("issue", form.RequestForm.FormId.ToString(), days.ToString());
            form.GetCaResponse();
            // With install false the certificate is not put into the container, which leaves a
            // certificate whose key is not here, as the renewal page test needs.
            if (install)
                Config.DefaultCertificateEnrollment.InstallCertificate(form.CaResponse.Certificate, container);
            // The last element of the trust chain is passed on its own and all earlier elements
            // are passed as a separate collection.
            Config.DefaultCertificateEnrollment.InstallCaCertificates(form.CaResponse.TrustChain.Last(), form.CaResponse.TrustChain.Take(form.CaResponse.TrustChain.Count - 1), false);
            // Archiving takes the form off the active list, so a later Enroll on the same token
            // again finds exactly one active form.
            form.ArchiveRequestForm();
            return form;
        }

        /// <summary>The V3 wizard (no switch): with two tokens plugged in, the token page waits until one is picked, then reads its id.</summary>
        [Fact]
        public void TokenPageOfTheV3WizardWaitsForOneOfTwoTokensToBePicked()
        {
            // Creates two reader folders with random suffixes, each holding a token subfolder. A
            // token subfolder marks a reader as having a connected token, as RutokenTests also
            // shows.
            var names = new[] { "A", "B" }.Select(n => "Rutoken lite " + n + NewToken().Substring(0, 6)).ToArray();
            foreach (var name in names)
                Directory.CreateDirectory(Path.Combine(StubEnvironment.Root, "rutoken", "readers", name, "token"));
            // The enumerator reports each folder name inside a longer reader name, so the reader
            // is matched with Contains.
            var picked = TokenReaderEnumerator.Enumerate(true).Single(r => r.Name.Contains(names[1]));
            // Initializing with the default PIN gives the token the id that the page must report
            // later.
            var tokenId = picked.InitializeToken(Config.DefaultRutokenUserPinCode);

            // The wizard is built in V3 mode on the shared gateway factory. Moving off the first
            // page brings up the token page.
            var wizard = new CertificateEnrollmentWizard(new EvmeDex.Ui.HelpProvider("EvmeDex.chm"), Ui.WizardTests.Editor(CertReqMode.V3), factory_, true);
            wizard.SelectedPage = wizard.Pages[0];
            wizard.Next();
            var page = (TokenSelectionWP) wizard.SelectedPage;
            var list = Ui.WizardTests.Descendants(page).OfType<TokenReaderListBox>().Single();
            // The check is for at least two readers, not exactly two, because readers made by
            // other tests stay in the shared stub folder.
            Assert.True(list.Items.Count >= 2);
            Assert.Null(list.SelectedTokenReader);
            Assert.False(wizard.NextEnabled);

            // Selects the list row whose key is the picked reader's name. Next is enabled only
            // after this selection.
            list.SelectedIndex = list.Items.Cast<KeyValuePair<string, TokenReader>>().ToList().FindIndex(i => i.Key == picked.Name);
            Assert.True(wizard.NextEnabled);
            // The move is stopped after the page has read the id, before the enrollment page asks the gateway.
            wizard.BeforeSwitchPages += (sender, e) => e.Cancel = true;
            wizard.Next();
            Assert.Equal(tokenId, page.SelectedTokenId);
        }

        [Fact]
        public void GetRequestFormsReturnsTheTokensFormsWithTheirData()
        {
            var token = NewToken();
            var formId = AddForm(token, "MONITORING_1234");
            // Adds a form under a different token, which the query for token must not return.
            AddForm(NewToken(), "MONITORING_1234");

            var proxy = factory_.GetGatewayProxy();
            // Querying Active returns this form even though its state is New, so Active covers New
            // forms.
            var form = new ImmutableRequestForm(proxy.GetRequestForms(token, RequestFormState.Active).Single());
            Assert.Equal(formId, form.FormId);
            Assert.Equal(RequestFormState.New, form.FormState);
            Assert.Equal("MONITORING_1234", form.SubjectName.CommonName);
            Assert.Equal("Иванов Иван Иванович", form.RawCertificateRequestData.SubjectName[KnownDnAttributes.Surname]);
            Assert.Equal("ke-monitoring", form.CertificateUsage.Id);
            // No form of this token has been archived yet.
            Assert.Empty(proxy.GetRequestForms(token, RequestFormState.Archived));
        }

        [Fact]
        public void RejectedFormCarriesItsReasonAndIsArchived()
        {
            var token = NewToken();
            var formId = AddForm(token, "MONITORING_1234");
            // The operator rejects the form with a reason instead of issuing it.
            gateway_.Run("reject", formId.ToString(), "Не представлены документы");

            var proxy = factory_.GetGatewayProxy();
            var response = new ImmutableCaResponse(proxy.GetCaResponse(token, formId));
            Assert.Equal("Не представлены документы", response.RejectionReason);
            Assert.Null(response.Certificate);
            // A rejected form can still be archived. After that, querying Any returns it with
            // state Archived.
            proxy.ArchiveRequestForm(token, formId);
            Assert.Equal(RequestFormState.Archived, proxy.GetRequestForms(token, RequestFormState.Any).Single().FormState);
        }

        [Fact]
        public void RequestFormControllerTakesANewFormToAnInstalledCertificate()
        {
            var token = NewToken();
            var container = NewContainer();
            // The memory appender is attached before Enroll so that every log event raised by the
            // gateway calls is captured.
            var log = new log4net.Appender.MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            var form = Enroll(token, container, 365);

            // The gateway calls are logged without the secret phrase.
            Assert.DoesNotContain(log.GetEvents(), e => e.RenderedMessage.Contains("кодовое слово"));
            // The certificate read back from the container must match the issued one byte for
            // byte.
            Assert.Equal(form.CaResponse.Certificate.DerEncoding, Config.DefaultCertificateEnrollment.ExtractCertificate(container).DerEncoding);
            Assert.True(CertificateChain.Build(form.CaResponse.Certificate, true).IsEndEntityCertificateValid);
            // A new controller on the same token sees no active forms, because Enroll archived the
            // only one.
            var enrollment = new EnrollmentController(factory_, token);
            enrollment.GetActiveRequestForms();
            Assert.Empty(enrollment.ActiveForms);
        }

        [Fact]
        public void ProlongationRequestControllerRenewsAnInstalledCertificate()
        {
            var token = NewToken();
            // A 10-day certificate, installed with its key, is the one to renew.
            var renewee = Enroll(token, NewContainer(), 10).CaResponse.Certificate;

            var renewal = new ProlongationRequestController(factory_, token, renewee);
            var container = NewContainer();
            // The renewal uses a second container and an empty secret phrase.
            renewal.GenerateCaRequest(Config.DefaultCertificateEnrollment, container, string.Empty);
            renewal.PostProlongationRequest();
            // Issued without a day count, so the lifetime is left to the stub.
            gateway_.Run("issue", renewal.FormId.ToString());
            renewal.GetCaResponse();
            Config.DefaultCertificateEnrollment.InstallCertificate(renewal.CaResponse.Certificate, container);
            renewal.ArchiveRequestForm();

            // Compare of the two subject names yields an empty result, meaning the renewed
            // certificate keeps the subject of the old one.
            Assert.True(DistinguishedName.Compare(renewee.Subject.Dn, renewal.CaResponse.Certificate.Subject.Dn).IsEmpty);
            Assert.Equal(renewal.CaResponse.Certificate.DerEncoding, Config.DefaultCertificateEnrollment.ExtractCertificate(container).DerEncoding);
        }

        /// <summary>The renewal page of the V3 wizard offers the certificates of My that expire within three weeks and whose key is here.</summary>
        [Fact]
        public void RenewalPageOffersOnlyCertificatesNearExpiryWithTheirKeyHere()
        {
            var token = NewToken();
            // All three certificates are issued for the same token. This works only because Enroll
            // archives each form before the next AddForm.
            var near = Enroll(token, NewContainer(), 10).CaResponse.Certificate.DerEncoding;
            var far = Enroll(token, NewContainer(), 365).CaResponse.Certificate.DerEncoding;
            // Issued for 10 days but not installed into its container. It is then added to My by
            // hand, so it is near expiry but has no key here.
            var keyless = Enroll(token, NewContainer(), 10, false).CaResponse.Certificate.DerEncoding;
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // Added from the DER bytes alone, with no private key attached.
            store.Add(new X509Certificate2(keyless));
            store.Close();

            var page = new EvmeDex.Ui.Enroll.V3.ReneweeSelectionWP();
            page.InitState(factory_, token);
            // The page's single list view holds one item per offered certificate, with the
            // certificate in Tag. Items are compared by raw DER bytes.
            var offered = Ui.WizardTests.Descendants(page).OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => ((X509Certificate2) i.Tag).RawData).ToList();
            Assert.Contains(near, offered);
            // 10 days falls inside the three-week window and 365 days falls outside it.
            Assert.DoesNotContain(far, offered);
            Assert.DoesNotContain(keyless, offered);
        }

        [Fact]
        public void PostCaRequestIsRefusedForAnotherTokenADifferentFormOrAFormNotNew()
        {
            var token = NewToken();
            var formId = AddForm(token, "MONITORING_1111");
            var otherFormId = AddForm(token, "MONITORING_2222");
            var proxy = factory_.GetGatewayProxy();
            var forms = proxy.GetRequestForms(token, RequestFormState.Active);
            // FormId is always formId, while the request body is built from the data of form id.
            // So request(otherFormId) sends one form's id together with the other form's subject
            // data.
            Func<Guid, CaRequest> request = id => new CaRequest
            {
                FormId = formId,
                RequestReason = CertificateRequestReason.NewCertificate,
                CertificateRequest = Config.DefaultCertificateEnrollment.GenerateRequest(
                    PkiFactory.CreateRawCertificateRequestData(forms.Single(f => f.FormId == id).RawRequestData), NewContainer()).DerEncoding,
            };

            // Posting under a fresh token is refused because the form belongs to a different key
            // carrier.
            Assert.Contains("другому ключевому носителю", Assert.ThrowsAny<Exception>(() => proxy.PostCaRequest(NewToken(), request(formId))).Message);
            // The same token with mismatched form data is refused with a mismatch message.
            Assert.Contains("не совпадают", Assert.ThrowsAny<Exception>(() => proxy.PostCaRequest(token, request(otherFormId))).Message);
            proxy.PostCaRequest(token, request(formId));
            // Once the first post has succeeded the form is no longer New, so posting it again is
            // refused with a message that names the New state.
            Assert.Contains("New", Assert.ThrowsAny<Exception>(() => proxy.PostCaRequest(token, request(formId))).Message);
        }
    }
}
