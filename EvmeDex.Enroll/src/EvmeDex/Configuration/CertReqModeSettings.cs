using System;
using System.Configuration;
using JetBrains.Annotations;

namespace EvmeDex.Configuration
{
  /// <summary>
  ///   Описывает режим формирования запроса на сертификат.
  /// </summary>
  [PublicAPI]
  public struct CertReqModeSettings : IEquatable<CertReqModeSettings>
  {
    /// <summary>
    ///   Получает или задает режим формирования запроса на сертификат.
    /// </summary>
    [CanBeNull]
    public CertReqMode? CertReqMode { get; set; }

    /// <summary>
    ///   Выполняет преобразование значения текущего объекта в его эквивалентное текстовое представление.
    /// </summary>
    /// <returns>
    ///   Строка, содержащая значение текущего объекта в текстовой форме.
    /// </returns>
    public override string ToString()
    {
      // Nullable ToString yields an empty string when no mode is set, so an unset value prints as
      // "{CertReqMode = }".
      return string.Format("{{CertReqMode = {0}}}", CertReqMode.ToString());
    }

    /// <summary>
    ///   Определяет, равен ли текущий объект другому объекту того же типа.
    /// </summary>
    /// <returns>
    ///   true, если текущий объект равен параметру <paramref name="other" />; в противном случае — false.
    /// </returns>
    /// <param name="other">Объект, который требуется сравнить с текущим объектом.</param>
    public bool Equals(CertReqModeSettings other)
    {
      // Two unset modes compare equal, and an unset mode never equals any set mode.
      return other.CertReqMode.Equals(CertReqMode);
    }

    #region Overrides of ValueType

    /// <summary>
    ///   Возвращает value, указывающее, равен ли этот экземпляр заданному объекту.
    /// </summary>
    /// <returns>
    ///   Значение true, если <paramref name="obj" /> иметь такое же значение как тип <see cref="T:System.ValueType" />
    ///   экземпляра; в противном случае значение false.
    /// </returns>
    /// <param name="obj">Объект для сравнения с текущим значением. </param><filterpriority>2</filterpriority>
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      // An exact type check is used because a boxed struct of another type must never compare
      // equal.
      if (obj.GetType() != typeof (CertReqModeSettings)) return false;
      return Equals((CertReqModeSettings) obj);
    }

    /// <summary>
    ///   Служит хэш-функцией для конкретного типа.
    /// </summary>
    /// <returns>
    ///   Хэш-код для текущего <see cref="T:System.ValueType" />.
    /// </returns>
    /// <filterpriority>2</filterpriority>
    public override int GetHashCode()
    {
      // An unset mode hashes to 0, which keeps the hash consistent with Equals for two unset
      // values.
      return CertReqMode != null
        ? CertReqMode.Value.GetHashCode()
        : 0;
    }

    #endregion
  }

  /// <summary>
  ///   Представляет XML-элемент конфигурации, описывающий режим формирования запроса на сертификат.
  /// </summary>
  [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
  public class CertReqModeSettingsConfigElement : ConfigurationElement, ISettingsProvider<CertReqModeSettings>
  {
    /// <summary>
    ///   Режим формирования запроса на сертификат.
    /// </summary>
    [ConfigurationProperty("certReqMode", DefaultValue = null, IsRequired = true, IsKey = false)]
    public CertReqMode? CertReqMode
    {
      // The cast accepts both null and a stored enum value, because the property default is null.
      get { return (CertReqMode?) this["certReqMode"]; }
      set { this["certReqMode"] = value; }
    }

    #region ISettingsProvider members

    /// <summary>
    /// Returns a detached copy, so later changes to the returned struct do not reach the
    /// configuration element.
    /// </summary>
    [PublicAPI]
    public CertReqModeSettings GetSettings()
    {
      return new CertReqModeSettings
      {
        CertReqMode = CertReqMode
      };
    }

    /// <summary>
    /// Only the element in memory changes here; persisting it is left to whoever saved the
    /// configuration.
    /// </summary>
    public void UpdateSettings(CertReqModeSettings settings)
    {
      CertReqMode = settings.CertReqMode;
    }

    #endregion
  }
}
