/*
 * A lazily created singleton that manages the "EvmeDex" section of the per-user config file and
 * exposes web proxy and certificate request mode settings through explicit ISettingsProvider
 * implementations. Reads come from the matching sub-element of the section. Updates go through
 * UpdateConfigSubSection, which saves and reloads the file only when the new value differs from
 * the stored one.
 */
namespace EvmeDex.Configuration
{
    public class EvmeDexConfigManager : ConfigManager<EvmeDexConfigSection>, ISettingsProvider<WebProxySettings>, ISettingsProvider<CertReqModeSettings>
    {
        [NotNull]
        public static EvmeDexConfigManager Instance
        {
            get
            {
                // The instance is created on first access, and the base constructor loads the
                // configuration at that point.
                return Instance_ ?? (Instance_ = new EvmeDexConfigManager());
            }
        }

        private EvmeDexConfigManager() : base("EvmeDex") {}

        #region ISettingsProvider<WebProxySettings> members

        /// <summary>
        /// The implementation is explicit, so callers must go through an
        /// ISettingsProvider&lt;WebProxySettings&gt; reference to reach it.
        /// </summary>
        WebProxySettings ISettingsProvider<WebProxySettings>.GetSettings()
        {
            return GetConfigSection().WebProxySettings.GetSettings();
        }

        void ISettingsProvider<WebProxySettings>.UpdateSettings(WebProxySettings settings)
        {
            UpdateConfigSubSection(GetConfigSection().WebProxySettings, settings);
        }

        #endregion

        #region ISettingsProvider<CertReqModeSettings> members

        CertReqModeSettings ISettingsProvider<CertReqModeSettings>.GetSettings()
        {
            return GetConfigSection().CertReqModeSettings.GetSettings();
        }

        void ISettingsProvider<CertReqModeSettings>.UpdateSettings(CertReqModeSettings settings)
        {
            UpdateConfigSubSection(GetConfigSection().CertReqModeSettings, settings);
        }

        #endregion

        [CanBeNull] private static EvmeDexConfigManager Instance_;
    }
}
