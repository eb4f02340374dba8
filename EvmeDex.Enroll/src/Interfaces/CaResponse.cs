using System;

namespace EvmeDex.Enroll.Interfaces {
  /// <summary>
  /// Содержит ответ сервера на запрос на сертификат.
  /// </summary>
  public class CaResponse {
    /// <summary>
    /// Возвращает или задает уникальный идентификатор формы запроса.
    /// </summary>
    public Guid FormId { get; set; }

    /// <summary>
    /// Возвращает или задает тело сертификата.
    /// </summary>
    public byte[] Certificate { get; set; }

    /// <summary>
    /// Возвращает или задает цепочку доверия.
    /// </summary>
    public byte[][] TrustChain { get; set; }

    /// <summary>
    /// Возвращает или задает причину отказа.
    /// </summary>
    public string RejectionReason { get; set; }

    /// <summary>
    /// Отображает информацию об объекте в удобочитаемом виде.
    /// </summary>
    /// <returns>Строка, описывающая объект.</returns>
    public override string ToString() {
      // The certificate appears as its length, and the chain as its number of elements, for
      // example "byte[][3]".
      return string.Format("{{FormId = '{0}', Certificate = {1}, TrustChain = {2}, RejectionReason = '{3}'}}", 
        FormId,
        Certificate == null ? "null" : string.Format("byte[{0}]", Certificate.Length),
        TrustChain == null ? "null" : string.Format("byte[][{0}]", TrustChain.Length),
        RejectionReason);
    }

  }

}
