using System.Configuration;

using EvmeDex.Configuration;
using EvmeDex.PInvoke.CryptoApi;

namespace EvmeDex.Configuration {
  /// <summary>
  /// Читает и записывает параметры прокси через конфигурационный файл.
  /// </summary>
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class WebProxySettingsConfigElement : ConfigurationElement, ISettingsProvider<WebProxySettings> {
    /// <summary>
    /// Режим работы сервиса прокси.
    /// </summary>
    [ConfigurationProperty("mode", DefaultValue = "Automatic", IsRequired = true, IsKey = false)]
    public WebProxyMode Mode {
      // The configuration system converts the stored "mode" text to the enum. If the attribute is
      // absent, "Automatic" is used.
      get { return (WebProxyMode)this["mode"]; }
      set { this["mode"] = value; }
    }

    /// <summary>
    /// Хост прокси-сервера.
    /// </summary>
    [ConfigurationProperty("host", DefaultValue = "", IsRequired = true, IsKey = false)]
    public string Host {
      get { return (string)this["host"]; }
      set { this["host"] = value; }
    }

    /// <summary>
    /// Порт прокси-сервера.
    /// </summary>
    [ConfigurationProperty("port", DefaultValue = 0, IsRequired = false, IsKey = false)]
    public int Port {
      // 0 is the default when "port" is absent, and WebProxyFactory passes it on unchanged.
      get { return (int)this["port"]; }
      set { this["port"] = value; }
    }

    /// <summary>
    /// Логин пользователя.
    /// </summary>
    [ConfigurationProperty("userName", DefaultValue = "", IsRequired = true, IsKey = false)]
    public string UserName {
      get { return (string)this["userName"]; }
      set { this["userName"] = value; }
    }

    /// <summary>
    /// Пароль пользователя.
    /// </summary>
    [ConfigurationProperty("password", DefaultValue = "", IsRequired = true, IsKey = false)]
    public string Password {
      // This holds the protected form of the password, not the plain text. GetSettings and
      // UpdateSettings do the conversion.
      get { return (string)this["password"]; }
      set { this["password"] = value; }
    }

    #region ISettingsProvider<WebProxySettings> Members

    /// <summary>
    /// Возвращает текущее значение параметров прокси.
    /// </summary>
    /// <returns>Параметры прокси.</returns>
    public WebProxySettings GetSettings() {
      var settings = new WebProxySettings();
      settings.Mode = Mode;
      // Null host and user name become empty strings, so callers can test with IsNullOrEmpty
      // without checking for null.
      settings.Host = Host ?? string.Empty;
      settings.Port = Port;
      settings.UserName = UserName ?? string.Empty;
      // An empty stored password stays empty instead of being passed to UnprotectString.
      settings.Password = string.IsNullOrEmpty(Password) ? string.Empty : DataProtectionFacilities.UnprotectString(Password);
      return settings;
    }

    /// <summary>
    /// Обновляет параметры прокси на основе переданного объекта.
    /// </summary>
    /// <param name="settings">Новые значения параметров прокси.</param>
    public void UpdateSettings(WebProxySettings settings) {
      Mode = settings.Mode;
      Host = settings.Host ?? string.Empty;
      Port = settings.Port;
      UserName = settings.UserName ?? string.Empty;
      string password = settings.Password;
      // The password is stored protected. An empty password is written as an empty string so that
      // GetSettings reads it back unchanged.
      Password = string.IsNullOrEmpty(password) ? string.Empty : DataProtectionFacilities.ProtectString(password);
    }

    #endregion
  }
}
