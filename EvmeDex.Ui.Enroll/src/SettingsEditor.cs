/*
 * Opens a modal settings form preloaded from two providers, one for web proxy settings and one for
 * certificate-request mode. Both values are written back only when the form closes with OK. The
 * help provider and both settings providers are injected and null-checked in the constructor. The
 * default request mode is passed through unchanged to each form this editor opens.
 */
using System;
using EvmeDex.Configuration;
using System.Windows.Forms;

namespace EvmeDex.Ui.Enroll
{
    public interface ISettingsEditor
    {
        void EditSettings(bool hideWebProxySettings);
    }

    public class SettingsEditor : ISettingsEditor
    {
        private readonly HelpProvider helpProvider_;
        private readonly ISettingsProvider<WebProxySettings> webProxySettingsProvider_;
        private readonly ISettingsProvider<CertReqModeSettings> certReqModeSettingsProvider_;

        private readonly CertReqMode defaultCertReqMode_;

        public SettingsEditor([NotNull] HelpProvider helpProvider,
                              [NotNull] ISettingsProvider<WebProxySettings> webProxySettingsProvider,
                              [NotNull] ISettingsProvider<CertReqModeSettings> certReqModeSettingsProvider,
                              CertReqMode defaultCertReqMode)
        {
            if (helpProvider == null)
                throw new ArgumentNullException("helpProvider");
            if (webProxySettingsProvider == null)
                throw new ArgumentNullException("webProxySettingsProvider");
            if (certReqModeSettingsProvider == null)
                throw new ArgumentNullException("certReqModeSettingsProvider");

            helpProvider_ = helpProvider;
            webProxySettingsProvider_ = webProxySettingsProvider;
            certReqModeSettingsProvider_ = certReqModeSettingsProvider;

            defaultCertReqMode_ = defaultCertReqMode;
        }

        public void EditSettings(bool hideWebProxySettings)
        {
            // Both values are read from the providers on every call, so each form starts from
            // whatever the providers return at that moment.
            var webProxySettings = webProxySettingsProvider_.GetSettings();
            var certReqModeSettings = certReqModeSettingsProvider_.GetSettings();

            var settingsEditor = new EditSettingsForm(helpProvider_, webProxySettings, certReqModeSettings,
                                                         defaultCertReqMode_, hideWebProxySettings);
            // Any result other than OK discards the edits. On OK the proxy settings are saved
            // first, even when hideWebProxySettings hid them. If that update throws, the
            // request-mode update does not run.
            if (settingsEditor.ShowDialog() == DialogResult.OK)
            {
                webProxySettingsProvider_.UpdateSettings(settingsEditor.WebProxySettings);
                certReqModeSettingsProvider_.UpdateSettings(settingsEditor.CertReqModeSettings);
            }
        }
    }
}
