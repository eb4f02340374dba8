/*
 * Entry point of the certificate enrollment utility. Main logs startup, installs exception
 * handlers, and works out the wizard mode: a default comes from app settings or Config, and a
 * stored user setting can override it. MainImpl then picks one action from the single command-line
 * switch, or shows usage text. Every network-using form gets its own gateway factory, whose proxy
 * manager asks the user for new proxy settings when a connection fails.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net;
using EvmeDex.Asn1;
using EvmeDex.Configuration;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Client;
using EvmeDex.Helpers;
using EvmeDex.Ui;
using EvmeDex.Ui.Enroll.V3;

[assembly: log4net.Config.XmlConfigurator(ConfigFile = "EvmeDex.log4net", Watch = true)]

namespace EvmeDex.Ui.Enroll.Console
{
    /// <summary>
    ///     Класс с точкой входа в приложение.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable")]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Точкой входа в приложение может быть только метод Main")]
    internal class CertEnrollApp
    {
        /// <summary>
        /// Kept in a static field so the reference stays reachable for the whole run. It is
        /// initialized along with Log, no later than Main's first log call.
        /// </summary>
        static readonly Mutex Guard = SingleInstanceApplicationGuard.LaunchGuard();
        static readonly ILog Log = LogManager.GetLogger(typeof(CertEnrollApp));

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Закрытием окна управляет среда выполнения")]
        [STAThread]
        static void Main(string[] args)
        {
            Log.InfoFormat("Приложение запущено.{0}{1}", Environment.NewLine, PkiEnvironment.GetEnvironmentInfo());


            // The same handler serves both AppDomain-level exceptions and WinForms UI-thread
            // exceptions.
            var eh = new UnhandledExceptionHandler(Log, false);
            AppDomain.CurrentDomain.UnhandledException += eh.OnAppDomainException;
            // An unhandled exception on the UI thread is reported and then ends the message loop,
            // so the application does not keep running in an unknown state.
            Application.ThreadException += (sender, eventArgs) =>
                                            {
                                                eh.LogAndShowExceptionDetails(eventArgs.Exception);
                                                Application.Exit();
                                            };

            // Catches synchronous failures during setup and in MainImpl, including exceptions
            // thrown out of Application.Run.
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                var helpProvider =
                    new HelpProvider(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "EvmeDex.chm"));

                // The default mode is computed separately and also handed to SettingsEditor, so
                // the editor knows which mode applies when no user choice is stored.
                var defaultCertReqMode = GetDefaultCertReqMode();
                var certReqMode = GetCertReqMode(defaultCertReqMode);
                var settingsEditor = new SettingsEditor(
                    helpProvider,
                    EvmeDexConfigManager.Instance,
                    EvmeDexConfigManager.Instance,
                    defaultCertReqMode);
                MainImpl(certReqMode, helpProvider, settingsEditor, args);
            }
            catch (Exception ex)
            {
                eh.LogAndShowExceptionDetails(ex);
            }
            Log.Info("Приложение завершено.");
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope",
            Justification = "Закрытием окна управляет среда выполнения")]
        static void MainImpl(CertReqMode mode,
                             HelpProvider helpProvider,
                             ISettingsEditor settingsEditor,
                             string[] args)
        {
            // The wizard runs with no arguments or with the single switch d. For example, args
            // {"/d"} passes this test and then sets DisableNamePoliciesCheck before the form is
            // built.
            if (args.Length == 0 || (args.Length == 1 && IsSwitchEnabled(args[0], "d")))
            {
                if (args.Length > 0)
                {
                    Config.DisableNamePoliciesCheck = true;
                    Log.Info("Проверки политик имен отключены.");
                }
                Log.InfoFormat("Мастер запросов запущен в режиме {0}.", mode);

                Form form;
                // Only the V3 wizard receives the prolongation flag. The default branch is the
                // only one built without a gateway proxy factory.
                switch (mode)
                {
                    case CertReqMode.V3:
                        form = new CertificateEnrollmentWizardForm(
                            helpProvider, 
                            settingsEditor, 
                            GetGatewayProxyFactory(), 
                            GetHideVersionNumberFlag(),
                            GetDisableProlongationModeFlag());
                        break;
                    case CertReqMode.OfflineV3:
                        form = new CertificateEnrollmentOfflineWizardForm(
                            helpProvider, 
                            settingsEditor, 
                            GetGatewayProxyFactory(), 
                            GetHideVersionNumberFlag());
                        break;
                    case CertReqMode.KeClient:
                        form = new ClientCRWF(helpProvider, settingsEditor, GetGatewayProxyFactory(), GetHideVersionNumberFlag());
                        break;
                    case CertReqMode.KeGovAgency:
                        form = new GovAgencyCRWF(helpProvider, settingsEditor, GetGatewayProxyFactory(), GetHideVersionNumberFlag());
                        break;
                    default:
                        form = new CreateRequestWizardForm(helpProvider, settingsEditor, GetHideVersionNumberFlag());
                        break;
                }

                // Blocks until the wizard's window closes. The return keeps the usage message from
                // showing afterwards.
                Application.Run(form);
                return;
            }

            if (args.Length == 1 && IsSwitchEnabled(args[0], "i"))
            {
                Log.Info("Запущен мастер установки сертификатов.");
                Application.Run(new CertificateInstallerForm());
                return;
            }

            if (args.Length == 1 && IsSwitchEnabled(args[0], "ix"))
            {
                Log.Info("Запущен мастер установки сертификатов из ключевых контейнеров.");
                Application.Run(new CertificateInstallerExForm(helpProvider, GetGatewayProxyFactory(), GetHideVersionNumberFlag()));
                return;
            }

            if (args.Length == 1 && IsSwitchEnabled(args[0], "config"))
            {
                Log.Info("Запущен редактор настроек программы.");
                settingsEditor.EditSettings(false);
                return;
            }

            if (args.Length == 1 && IsSwitchEnabled(args[0], "registerOids"))
            {
                Log.Info("Запущена регистрация областей применения сертификатов.");
                OidRegistrar.RegisterOids();
                return;
            }

            if (args.Length == 1 && IsSwitchEnabled(args[0], "unregisterOids"))
            {
                Log.Info("Запущена дерегистрация областей применения сертификатов.");
                OidRegistrar.UnregisterOids();
                return;
            }

            if (args.Length == 1 && IsSwitchEnabled(args[0], "installCaCertificates"))
            {
                Log.Info("Запущена установка сертификатов УЦ.");
                // Both predicates are used to pick CA certificates by the year they became valid
                // and to leave out those whose common name contains "Test".
                Func<Certificate, int, bool> certIsIssuedInYear = (c, year) => c.NotBefore.Year.Equals(year);
                Func<Certificate, bool> certIsForTesting = c => c.Subject.Dn[KnownDnAttributes.CommonName].Contains("Test");

                // First throws InvalidOperationException if no root certificate has a NotBefore
                // year of 2008. The outer catch in Main then reports it, and the 2010 installation
                // is never attempted.
                Config.DefaultCertificateEnrollment
                    .InstallCaCertificates(
                        TrustedCaCertificates.Root.First(c => certIsIssuedInYear(c, 2008)),
                        TrustedCaCertificates.Intermediate.Where(c => certIsIssuedInYear(c, 2008) && !certIsForTesting(c)),
                        true);

                Config.DefaultCertificateEnrollment
                    .InstallCaCertificates(
                        TrustedCaCertificates.Root.First(c => certIsIssuedInYear(c, 2010)),
                        TrustedCaCertificates.Intermediate.Where(c => certIsIssuedInYear(c, 2010) && !certIsForTesting(c)),
                        true);
                return;
            }

            // Reached for any unrecognized switch or any other argument count. For example, "-i
            // -config" has two arguments, matches no branch, and only shows this help.
            var msg = new StringBuilder();
            msg.AppendLine("Использование утилиты CertEnroll:");
            msg.AppendLine("    CertEnroll [-i|ix] [-config] [-d] [-registerOids|unregisterOids] [-installCaCertificates]");
            msg.AppendLine();
            msg.AppendLine("Ключ -i запускает программу в режиме установки сертификата.");
            msg.AppendLine("Ключ -ix запускает мастер установки сертификатов из ключевых контейнеров.");
            msg.AppendLine("Ключ -config позволяет отредактировать настройки программы.");
            msg.AppendLine("Ключ -d отключает все проверки политик имен (не рекомендуется).");
            msg.AppendLine("Ключ -registerOids позволяет зарегистрировать в системе идентификаторы областей применения сертификатов.");
            msg.AppendLine("Ключ -unregisterOids удаляет из системы регистрацию идентификаторов областей применения сертификатов.");
            msg.AppendLine("Ключ -installCaCertificates позволяет установить доверие к сертификатам УЦ Северный Узел (будет использован контекст машины).");
            MessageBox.Show(null, msg.ToString(), "Получение сертификатов ЭЦП", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Matching is exact and case-sensitive after a "-" or "/" prefix. So "-i" and "/i" match
        /// the switch i, while "-I" and "-ix" do not.
        /// </summary>
        static bool IsSwitchEnabled(IEquatable<string> arg, string @switch)
        {
            return arg.Equals(string.Format("-{0}", @switch)) || arg.Equals(string.Format("/{0}", @switch));
        }

        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly",
            MessageId = "url", Justification = "Это слово взято из спецификации HTTP.")]
        static IGatewayProxyFactory GetGatewayProxyFactory()
        {
            // Each call builds a new WebProxyManager, so every form gets its own proxy manager.
            var webProxyManager = new WebProxyManager(EvmeDexConfigManager.Instance,
                (currentSettings, error) =>
                {
                    var form = new HandleProxyRelatedErrorForm(currentSettings, error,
                        "При соединении с сервером произошла ошибка. Возможно, изменение настроек" +
                        "\r\nпрокси-сервера поможет устранить проблему.");
                    // If the user cancels the dialog, the unchanged settings are returned. Only OK
                    // applies the settings edited in the form.
                    return form.ShowDialog() != DialogResult.OK ? currentSettings : form.WebProxySettings;
                });

            var settingsProvider = new GatewayProxySettingsProvider(webProxyManager);
            return new GatewayProxyFactory(settingsProvider);
        }

        /// <summary>
        /// Precedence is V3 first, then the DefaultCertReqMode app setting, then a non-null
        /// Config.DefaultCertReqMode, which overrides both.
        /// </summary>
        static CertReqMode GetDefaultCertReqMode()
        {
            var result = CertReqMode.V3;
            try
            {
                // If the key is missing, Enum.Parse receives null and throws
                // ArgumentNullException, and an unknown name throws ArgumentException. Both are
                // logged as warnings and leave V3 in place.
                result = (CertReqMode) Enum.Parse(
                    typeof(CertReqMode), ConfigurationManager.AppSettings.Get("DefaultCertReqMode"));
            }
            catch (Exception ex)
            {
                Log.Warn("Не удалось прочитать из настроек параметр, определяющий режим работы мастера запросов по умолчанию.", ex);
            }
            if (Config.DefaultCertReqMode != null)
            {
                result = (CertReqMode) Config.DefaultCertReqMode;
            }

            return result;
        }

        static CertReqMode GetCertReqMode(CertReqMode defaultCertReqMode)
        {
            ISettingsProvider<CertReqModeSettings> settingsManager = EvmeDexConfigManager.Instance;
            // A mode stored in the user's settings wins. A null value means none is stored, so the
            // computed default applies.
            var certReqMode = settingsManager.GetSettings().CertReqMode;
            if (certReqMode == null)
            {
                return defaultCertReqMode;
            }
            return (CertReqMode) certReqMode;
        }

        static bool GetDisableProlongationModeFlag()
        {
            // Prolongation mode is disabled unless the setting parses as false.
            return ReadBoolFlag("DisableProlongationCertificateEnrollmentMode", true);
        }

        static bool GetHideVersionNumberFlag()
        {
            return ReadBoolFlag("HideVersionNumber", false);
        }

        static bool ReadBoolFlag(string settingName, bool defaultValue)
        {
            bool flag;
            string s = ConfigurationManager.AppSettings.Get(settingName);
            // A missing key gives null, and TryParse fails on it, as it does on any text other
            // than true or false (case-insensitive). Either way the default is returned.
            if (!Boolean.TryParse(s, out flag))
            {
                return defaultValue;
            }
            return flag;
        }
    }
}
