/*
 * Asks the update gateway over HTTP for an XML description of the newest program release and turns
 * it into a ProgramVersionInfo. GetLatestVersionInfo first derives the document address from the
 * configured gateway URL. It then sends the request through the proxy that the proxy manager
 * returns for that address, and reads the version and download URL from the root element's
 * attributes.
 */
namespace EvmeDex.Enroll.Client
{
	using System;
	using System.IO;
	using System.Net;
	using System.Xml;

	using log4net;
	using EvmeDex.Extensions;

	public class ProgramUpdatesChecker
		: IProgramUpdatesChecker
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ProgramUpdatesChecker));

		private readonly string gatewayUrl_;
		private readonly IWebProxyManager webProxyManager_;

		public ProgramUpdatesChecker(string gatewayUrl, [NotNull] IWebProxyManager webProxyManager)
		{
			if (webProxyManager == null)
			{
				throw new ArgumentNullException("webProxyManager");
			}

			gatewayUrl_ = gatewayUrl;
			webProxyManager_ = webProxyManager;
		}

		public ProgramVersionInfo GetLatestVersionInfo()
		{
			var latestVersionUri = GetLatestVersionUri();

			Log.InfoFormat("Идет запрос информации об обновлениях программы по адресу {0}.", latestVersionUri);
			Log.InfoFormat("Настройки прокси: {0}.", webProxyManager_.GetProxySettings());

			var webRequest = WebRequest.Create(latestVersionUri);
			webRequest.Proxy = webProxyManager_.GetProxy(latestVersionUri);

			using (var response = webRequest.GetResponse())
			{
				using (var responseStream = response.GetResponseStream())
				{
					var doc = new XmlDocument();
					// With no resolver, the parser does not fetch external DTDs or entities that
					// the downloaded document refers to.
					doc.XmlResolver = null;
					doc.Load(responseStream);

					var root = doc.DocumentElement;

					// A missing or malformed version attribute makes the Version constructor
					// throw; the using blocks still dispose the stream and the response.
					var latestVersion = new Version(root.GetAttribute("version"));
					var downloadUrl = root.GetAttribute("downloadUrl");

					var versionInfo = new ProgramVersionInfo(latestVersion, downloadUrl);
					Log.InfoFormat("Получена информация о последней версии программы: {0}.", versionInfo);

					return versionInfo;
				}
			}
		}

		private Uri GetLatestVersionUri()
		{
			var gatewayUri = new Uri(gatewayUrl_);

			var path = gatewayUri.AppendRelativeUri("LatestVersion.xml").AbsolutePath;

			// Only scheme, host, port and path are carried over, so any query string, fragment or
			// user info in the gateway URL is dropped.
			var uriBuilder = new UriBuilder(gatewayUri.Scheme, gatewayUri.Host, gatewayUri.Port, path);

			return uriBuilder.Uri;
		}
	}
}
