using System;

namespace EvmeDex.Enroll.Interfaces {
  /// <summary>
  /// Форма запроса на сертификат.
  /// </summary>
  public class RequestForm {
    /// <summary>
    /// Возвращает или задает уникальный идентификатор формы запроса.
    /// </summary>
    public Guid FormId { get; set; }

    /// <summary>
    /// Возвращает или задает идентификатор токена.
    /// </summary>
    public string TokenId { get; set; }

    /// <summary>
    /// Возвращает или задает состояние формы запроса.
    /// </summary>
    public RequestFormState FormState { get; set; }

    /// <summary>
    /// Возвращает или задает причину запроса сертификата.
    /// </summary>
    public CertificateRequestReason RequestReason { get; set; }

    /// <summary>
    /// Возвращает или задает структуру, содержащую поля запроса.
    /// </summary>
    public CertificateRequestData RequestData { get; set; }

    /// <summary>
    /// Возвращает или задает необработанные данные, на основе которых можно создать запрос на сертификат.
    /// </summary>
    public byte[] RawRequestData { get; set; }

    /// <summary>
    /// Возвращает или задает тело сертификата, который будет продлеваться.
    /// </summary>
    public byte[] CertificateToRenew { get; set; }

    /// <summary>
    /// Отображает информацию об объекте в удобочитаемом виде.
    /// </summary>
    /// <returns>Строка, описывающая объект.</returns>
    public override string ToString() {
      // The token id is cut to its first 16 characters followed by "...". A null or empty id is
      // shown as "<empty>". RequestData is shown only as null or not null.
      return string.Format("{{FormId = '{0}', TokenId = '{1}', FormState = '{2}', RequestReason = '{3}', " +
        "RequestData = {4}, RawRequestData = {5}, CertificateToRenew = {6}}}",
        FormId,
        string.IsNullOrEmpty(TokenId) ? "<empty>" : string.Format("{0}...", TokenId.Substring(0, Math.Min(16, TokenId.Length))),
        FormState,
        RequestReason,
        RequestData == null ? "null" : "CertificateRequestData {...}",
        RawRequestData == null ? "null" : string.Format("byte[{0}]", RawRequestData.Length),
        CertificateToRenew == null ? "null" : string.Format("byte[{0}]", CertificateToRenew.Length));
    }
  }

}
