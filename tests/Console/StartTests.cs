/*
 * Tests how CertEnroll.exe starts: matching of command-line switches, the choice of request mode,
 * and the gateway proxy settings. Private static methods of CertEnrollApp are reached by
 * reflection through CallApp. Before any such call, CertEnrollApp must have run once in this
 * domain, launched with an unknown switch. The Lazy makes that run happen once for all tests, and
 * CallApp checks that it produced exactly one closed dialog with the usage title. xUnit builds a
 * new instance for each test, so the constructor resets the environment before every test.
 */
namespace EvmeDex.Tests.Console
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using EvmeDex.Configuration;
    using EvmeDex.Enroll.Client;
    using EvmeDex.Ui.Enroll.Console;
    using Xunit;

    /// <summary>Правила запуска CertEnroll.exe: ключи командной строки, режим мастера, настройки шлюза.</summary>
    public class StartTests
    {
        public StartTests()
        {
            StubEnvironment.Init();
        }

        /// <summary>
        /// CertEnroll.exe, запущенный в этом домене так, как его запускает mono (он становится входной сборкой, которую
        /// называет его защита от второго запуска), с неизвестным ключом: он показывает окно справки об использовании.
        /// </summary>
        static readonly Lazy<List<string>> Usage = new Lazy<List<string>>(() => Ui.WizardTests.ClosingDialogs(
            () => AppDomain.CurrentDomain.ExecuteAssembly(typeof(GatewayProxySettingsProvider).Assembly.Location, new[] { "-unknown" })));

        /// <summary>Закрытые статические методы CertEnrollApp вызываются через отражение.</summary>
        static object CallApp(string method, params object[] args)
        {
            // Lazy<T> with its default mode caches an exception thrown by the factory. If the
            // single run fails, every test that uses CallApp fails here with the same error.
            Assert.Equal(new[] { "Получение сертификатов ЭЦП" }, Usage.Value);
            // The class is looked up by its full name in the assembly that holds
            // GatewayProxySettingsProvider. A wrong name gives null, and the next line then
            // throws.
            var app = typeof(GatewayProxySettingsProvider).Assembly.GetType("EvmeDex.Ui.Enroll.Console.CertEnrollApp");
            // NonPublic | Static finds only non-public static methods, and the null target fits a
            // static call.
            return app.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void SwitchesMatchExactlyAndCaseSensitively()
        {
            // Both a '-' prefix and a '/' prefix are accepted when the rest equals the switch name
            // exactly.
            Assert.True((bool) CallApp("IsSwitchEnabled", "-ix", "ix"));
            Assert.True((bool) CallApp("IsSwitchEnabled", "/config", "config"));
            // Each of these fails on one rule. "-I" against "i" fails because case counts. "-ix"
            // against "i" fails because a prefix match is not enough. "--d" fails because only one
            // leading prefix character is stripped.
            Assert.False((bool) CallApp("IsSwitchEnabled", "-I", "i"));
            Assert.False((bool) CallApp("IsSwitchEnabled", "-ix", "i"));
            Assert.False((bool) CallApp("IsSwitchEnabled", "--d", "d"));
        }

        [Fact]
        public void TheSavedUserModeWinsOverTheDefaultFromAppSettings()
        {
            // With no mode saved, the mode from app settings is KeClient, and GetCertReqMode
            // passes it through unchanged.
            var defaultMode = (CertReqMode) CallApp("GetDefaultCertReqMode");
            Assert.Equal(CertReqMode.KeClient, defaultMode);
            Assert.Equal(CertReqMode.KeClient, CallApp("GetCertReqMode", defaultMode));

            // The config manager is held through the interface, so UpdateSettings and GetSettings
            // work on CertReqModeSettings.
            ISettingsProvider<CertReqModeSettings> settings = EvmeDexConfigManager.Instance;
            settings.UpdateSettings(new CertReqModeSettings { CertReqMode = CertReqMode.OfflineV3 });
            try
            {
                Assert.Equal(CertReqMode.OfflineV3, CallApp("GetCertReqMode", defaultMode));
            }
            finally
            {
                // Writing back an empty CertReqModeSettings keeps the OfflineV3 choice from
                // leaking into later tests, even when the assertion fails.
                settings.UpdateSettings(new CertReqModeSettings());
            }
        }

        [Fact]
        public void AMissingGatewayUrlIsRejectedAndTheTimeoutDefaultsTo180Seconds()
        {
            // The second argument to WebProxyManager is passed as null.
            var provider = new GatewayProxySettingsProvider(new WebProxyManager(EvmeDexConfigManager.Instance, null));
            // The environment has no gateway URL, and the provider must refuse with
            // ArgumentException rather than return an empty value.
            Assert.Throws<ArgumentException>(() => provider.GetGatewayUrl());
            // The timeout is in milliseconds: 180000 ms is 180 seconds.
            Assert.Equal(180000, provider.GetGatewayCallsTimeout());
        }
    }
}
