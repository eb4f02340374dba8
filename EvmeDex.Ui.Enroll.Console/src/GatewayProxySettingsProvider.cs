/*
 * Supplies the enrollment gateway's address, call timeout and proxy manager from app settings and
 * Config. Each value is read again on every call.
 */
using System;
using System.Configuration;
using EvmeDex.Enroll;
using EvmeDex.Enroll.Client;

namespace EvmeDex.Ui.Enroll.Console
{
    internal class GatewayProxySettingsProvider : IGatewayProxySettingsProvider
    {
        [NotNull]
        readonly IWebProxyManager webProxyManager_;
        
        public GatewayProxySettingsProvider([NotNull] IWebProxyManager webProxyManager)
        {
            if (webProxyManager == null)
            {
                throw new ArgumentNullException("webProxyManager");
            }

            webProxyManager_ = webProxyManager;
        }

        public string GetGatewayUrl()
        {
            var url = ConfigurationManager.AppSettings.Get("CertificateEnrollmentGatewayUrl");
            // A non-empty custom gateway URL in Config overrides the app setting.
            if (!String.IsNullOrEmpty(Config.CustomCaCertificateEnrollmentGatewayUrl))
            {
                url = Config.CustomCaCertificateEnrollmentGatewayUrl;
            }

            // A missing or relative URL fails here, before any call is made to the gateway.
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                throw new ArgumentException("Адрес шлюза обработки запросов на сертификаты не задан, или задан некорректно.");
            }
            return url;
        }

        public int GetGatewayCallsTimeout()
        {
            int result;
            string s = ConfigurationManager.AppSettings.Get("CertificateEnrollmentGatewayTimeout");
            // The configured number is multiplied by 1000. A missing or non-numeric value falls
            // back to 180, which yields 180000.
            return (Int32.TryParse(s, out result) ? result : 180)*1000;
        }

        public IWebProxyManager GetWebProxyManager()
        {
            return webProxyManager_;
        }
    }
}
