/*
 * Combines a settings provider with a proxy factory. Proxy lookups go straight to the factory,
 * while UpdateProxySettings lets an optional callback derive new settings from the current ones
 * and a WebException. The new settings are written back only when they differ from the current
 * ones, and the boolean result reports whether anything changed.
 */
using System;
using System.Net;
using JetBrains.Annotations;
using EvmeDex.Configuration;

namespace EvmeDex.Enroll.Client
{
  public class WebProxyManager : IWebProxyManager
  {
    [NotNull] private readonly ISettingsProvider<WebProxySettings> settingsProvider_;

    [NotNull] private readonly IWebProxyFactory webProxyFactory_;

    [CanBeNull]
    private readonly Func<WebProxySettings, WebException, WebProxySettings> updateSettingsCallback_;

    /// <summary>
    /// The default factory is built over the same settings provider that UpdateProxySettings writes
    /// to.
    /// </summary>
    public WebProxyManager([NotNull] ISettingsProvider<WebProxySettings> settingsProvider,
      [CanBeNull] Func<WebProxySettings, WebException, WebProxySettings> updateSettingsCallback)
      : this(settingsProvider, new WebProxyFactory(settingsProvider), updateSettingsCallback)
    {
    }

    /// <summary>
    /// The callback may be null; UpdateProxySettings then always returns false.
    /// </summary>
    public WebProxyManager([NotNull] ISettingsProvider<WebProxySettings> settingsProvider,
      [NotNull] IWebProxyFactory webProxyFactory,
      [CanBeNull] Func<WebProxySettings, WebException, WebProxySettings> updateSettingsCallback)
    {
      if (settingsProvider == null)
        throw new ArgumentNullException("settingsProvider");
      if (webProxyFactory == null)
        throw new ArgumentNullException("webProxyFactory");
      settingsProvider_ = settingsProvider;
      webProxyFactory_ = webProxyFactory;
      updateSettingsCallback_ = updateSettingsCallback;
    }

    #region IWebProxyFactory Members

    public IWebProxy GetProxy(Uri uri)
    {
      return webProxyFactory_.GetProxy(uri);
    }

    public IWebProxy GetProxy(string url)
    {
      return webProxyFactory_.GetProxy(url);
    }

    #endregion

    #region IWebProxyManager Members

    public WebProxySettings GetProxySettings()
    {
      return settingsProvider_.GetSettings();
    }

    /// <summary>
    /// Returns false when there is no callback or when the callback hands back settings equal to
    /// the current ones. It returns true only after the new settings have been passed to
    /// UpdateSettings.
    /// </summary>
    public bool UpdateProxySettings(WebException error)
    {
      if (updateSettingsCallback_ == null)
        return false;
      WebProxySettings original = settingsProvider_.GetSettings();
      // Обратный вызов обновления настроек прокси-сервера не в пример
      // сервисам SOAP реентерабелен, а потому мы можем без подвоха
      // обратиться из него к свойствам самого обратного вызова.
      WebProxySettings updated = updateSettingsCallback_(original, error);
      if (updated.Equals(original))
        return false;
      settingsProvider_.UpdateSettings(updated);
      return true;
    }

    #endregion
  }
}
