/*
 * A configuration section with two child elements, webProxySettings and certReqModeSettings, which
 * are read through the base indexer by their attribute names.
 */
using System.Configuration;

namespace EvmeDex.Configuration
{
    [UsedImplicitly]
    public class EvmeDexConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("webProxySettings")]
        public WebProxySettingsConfigElement WebProxySettings
        {
            // The indexer key must match the ConfigurationProperty name exactly, or the element is
            // not found.
            get { return (WebProxySettingsConfigElement)this["webProxySettings"]; }
        }

        [ConfigurationProperty("certReqModeSettings")]
        public CertReqModeSettingsConfigElement CertReqModeSettings
        {
            get { return (CertReqModeSettingsConfigElement)this["certReqModeSettings"]; }
        }
    }
}
