/*
 * Builds the proxy for outgoing web requests from proxy settings that are read again on every
 * call. Disabled mode gives null. User-defined mode with a host gives a WebProxy with explicit or
 * default credentials. Every other case gives the system default proxy with the process's default
 * credentials. The requested address never affects the result.
 */
using System;
using System.Net;

using EvmeDex.Configuration;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll.Client {
  /// <summary>
  /// Фабрика, производящая объекты прокси по URL.
  /// </summary>
  public class WebProxyFactory : IWebProxyFactory {
    /// <summary>
    /// Queried on each GetProxy call, so later changes to the settings take effect without creating
    /// a new factory.
    /// </summary>
    [NotNull]
    private readonly ISettingsProvider<WebProxySettings> settingsProvider_;
    
    /// <summary>
    /// Инициализирует экземпляр фабрики прокси.
    /// </summary>
    /// <param name="settingsProvider">Провайдер настроек прокси.</param>
    /// <exception cref="ArgumentNullException">Параметр <paramref name="settingsProvider"/> равен <c>null</c>.</exception>
    public WebProxyFactory([NotNull] ISettingsProvider<WebProxySettings> settingsProvider) {
      if (settingsProvider == null) 
        throw new ArgumentNullException("settingsProvider");
      settingsProvider_ = settingsProvider;
    }

    #region IWebProxyFactory Members

    /// <summary>
    /// Возвращает прокси-объект.
    /// </summary>
    /// <param name="url">Запрашиваемый URL.</param>
    /// <returns> Прокси-объект.</returns>
    public IWebProxy GetProxy([NotNull] string url) {
      // The Uri constructor rejects a null or malformed string before any settings are read.
      return GetProxy(new Uri(url));
    }

    /// <summary>
    /// Возвращает прокси-объект.
    /// </summary>
    /// <param name="uri">Запрашиваемый URI.</param>
    /// <returns> Прокси-объект.</returns>
    public IWebProxy GetProxy(Uri uri) {
      WebProxySettings settings = settingsProvider_.GetSettings();
      switch (settings.Mode) {
        case WebProxyMode.Disabled: return null;
        case WebProxyMode.UserDefined:
          // A user-defined mode with no host cannot build a WebProxy, so it falls back to the
          // system proxy instead of failing.
          if (string.IsNullOrEmpty(settings.Host))
            return GetDefaultProxy();
          return GetUserDefinedProxy(settings);
        // Covers every other mode value, including Automatic.
        default: return GetDefaultProxy();
      }
    }

    #endregion

    /// <summary>
    /// Returns the shared WebRequest.DefaultWebProxy instance and sets its Credentials, so the
    /// change is seen by all code that uses that instance.
    /// </summary>
    private static IWebProxy GetDefaultProxy() {
      IWebProxy result = WebRequest.DefaultWebProxy;
      result.Credentials = CredentialCache.DefaultCredentials;
      return result;
    }

    /// <summary>
    /// With no user name, the process's default credentials are used. Otherwise a NetworkCredential
    /// is built from the parsed user and domain and the stored password.
    /// </summary>
    private static IWebProxy GetUserDefinedProxy(WebProxySettings webProxySettings) {
      ICredentials credentials = CredentialCache.DefaultCredentials;
      if (!string.IsNullOrEmpty(webProxySettings.UserName)) {
        Interfaces.Tuple<string, string> userNameParts = ParseUserName(webProxySettings.UserName);
        credentials = new NetworkCredential(userNameParts.First, webProxySettings.Password, userNameParts.Second);
      }
      var webProxy = new WebProxy(webProxySettings.Host, webProxySettings.Port) {
        Credentials = credentials
      };
      return webProxy;
    }

    /// <summary>
    /// Splits a login into user and domain. "CORP\ivanov" gives ("ivanov", "CORP"), and
    /// "ivanov@corp" gives ("ivanov", "corp"). A name with no separator, or with more than one of
    /// the same separator, such as "a\b\c", is returned whole with an empty domain.
    /// </summary>
    private static Interfaces.Tuple<string, string> ParseUserName(string userName) {
      string domain = string.Empty;
      string[] userNameParts = userName.Split('\\');
      if (userNameParts.Length == 2) {
        domain = userNameParts[0];
        userName = userNameParts[1];
      } else {
        userNameParts = userName.Split('@');
        if (userNameParts.Length == 2) {
          domain = userNameParts[1];
          userName = userNameParts[0];
        }
      }
      return new Interfaces.Tuple<string, string>(userName, domain);
    }
  }
}
