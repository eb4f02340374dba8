/*
 * Builds gateway clients from the settings provider. It reads the gateway address, timeout and
 * proxy manager on each call rather than caching them, so each new client reflects the provider's
 * current values. It also turns a resource identifier into an HTTP link through the gateway's "go"
 * path.
 */
namespace EvmeDex.Enroll.Client
{
    using System;

    using EvmeDex.Enroll.Interfaces;
    using EvmeDex.Extensions;

    /// <summary>
    /// Позволяет изолировать неизменяемые настройки прокси для шлюза.
    /// </summary>
    public class GatewayProxyFactory : IGatewayProxyFactory
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GatewayProxyFactory));

        private readonly IGatewayProxySettingsProvider gatewayProxySettingsProvider_;

        public GatewayProxyFactory([NotNull] IGatewayProxySettingsProvider gatewayProxySettingsProvider)
        {
            if (gatewayProxySettingsProvider == null)
            {
                throw new ArgumentNullException("gatewayProxySettingsProvider");
            }

            gatewayProxySettingsProvider_ = gatewayProxySettingsProvider;
        }

        /// <summary>
        /// Keeps the gateway host but always builds an http link. For an https gateway the port
        /// becomes 80; otherwise the gateway's own port is kept. The path is the gateway URI with
        /// "go" appended, and the identifier goes as given into the url query parameter. Example:
        /// an http gateway on port 8080 and identifier 42 give an http link on port 8080 with query
        /// ?url=42, while the same gateway over https gives port 80.
        /// </summary>
        public string GetResourceHttpUrl(string resourceId)
        {
            var gatewayUrl = gatewayProxySettingsProvider_.GetGatewayUrl();
            var gatewayUri = new Uri(gatewayUrl);
            var gatewayPort = gatewayUri.Scheme.Equals(Uri.UriSchemeHttps) ? 80 : gatewayUri.Port;
            var gatewayGoUri = gatewayUri.AppendRelativeUri("go");
            var gatewayGoQuery = String.Format("?url={0}", resourceId);

            var transcriptionUri = new UriBuilder(Uri.UriSchemeHttp, gatewayUri.Host, gatewayPort, gatewayGoUri.AbsolutePath, gatewayGoQuery);
            var transcriptionUrl = transcriptionUri.ToString();

            Log.DebugFormat("Выполнена трансляция идентификатора ресурса '{0}' в url '{1}'.", resourceId, transcriptionUrl);

            return transcriptionUrl;
        }

        /// <summary>
        /// A new gateway client is built on each call, so a Proxy reset made by one client's retry
        /// path applies only to that client instance.
        /// </summary>
        public ICertificateEnrollmentGateway GetGatewayProxy()
        {
            var gatewayUrl = gatewayProxySettingsProvider_.GetGatewayUrl();
            var webCallTimeout = gatewayProxySettingsProvider_.GetGatewayCallsTimeout();
            var webProxySetup = gatewayProxySettingsProvider_.GetWebProxyManager();

            return new CertificateEnrollmentGatewayProxy(gatewayUrl, webCallTimeout, webProxySetup);
        }

        /// <summary>
        /// Uses the gateway URL and proxy manager but no call timeout.
        /// </summary>
        public IProgramUpdatesChecker GetProgramUpdatesChecker()
        {
            var gatewayUrl = gatewayProxySettingsProvider_.GetGatewayUrl();
            var webProxySetup = gatewayProxySettingsProvider_.GetWebProxyManager();

            return new ProgramUpdatesChecker(gatewayUrl, webProxySetup);
        }
    }
}
