using System;

namespace EvmeDex.Enroll.Interfaces {
  /// <summary>
  /// Содержит параметры запроса на сертификат.
  /// </summary>
  public class CaRequest {
    /// <summary>
    /// Возвращает или задает уникальный идентификатор формы запроса.
    /// </summary>
    public Guid FormId { get; set; }

    /// <summary>
    /// Возвращает или задает тип формы запроса на сертификат.
    /// </summary>
    public CertificateRequestReason RequestReason { get; set; }

    /// <summary>
    /// Возвращает или задает тело запроса на сертификат.
    /// </summary>
    public byte[] CertificateRequest { get; set; }

    /// <summary>
    /// Возвращает или задает тело пролонгируемого сертификата.
    /// </summary>
    public byte[] CertificateToRenew { get; set; }

    /// <summary>
    /// Возвращает или задает секретный пароль.
    /// </summary>
    public string SecretPhrase { get; set; }

    /// <summary>
    /// Отображает информацию об объекте в удобочитаемом виде.
    /// </summary>
    /// <returns>Строка, описывающая объект.</returns>
    public override string ToString() {
      // Byte arrays are shown only by their length, for example "byte[512]", so the request body
      // is not written into logs. SecretPhrase is masked.
      return string.Format("{{FormId = '{0}', RequestReason = '{1}', CertificateRequest = {2}, CertificateToRenew = {3}, SecretPhrase = '{4}'}}",
        FormId, RequestReason, CertificateRequest == null ? "null" : string.Format("byte[{0}]", CertificateRequest.Length),
        CertificateToRenew == null ? "null" : string.Format("byte[{0}]", CertificateToRenew.Length),
        SecretPhrase == null ? "null" : "***");
    }

  }

}
