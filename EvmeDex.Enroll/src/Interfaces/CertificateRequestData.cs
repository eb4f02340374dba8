using System.Security.Cryptography;

namespace EvmeDex.Enroll.Interfaces {
  /// <summary>
  /// Набор данных, необходимый для формирования запроса на сертификат.
  /// </summary>
  public class CertificateRequestData {
    /// <summary>
    /// Возвращает или задает имя субъекта.
    /// </summary>
    public SubjectName SubjectName { get; set; }

    /// <summary>
    /// Возвращает или задает альтернативное имя субъекта.
    /// </summary>
    public Tuple<System.Security.Cryptography.Oid, string>[] AlternativeNames { get; set; }

    /// <summary>
    /// Возвращает или задает код шаблона сертификата.
    /// </summary>
    public string CertificateUsageTemplateId { get; set; }

    /// <summary>
    /// Возвращает или задает тип сертификата — квалифицированный или неквалифицированный.
    /// </summary>
    public SubjectSignatureQualification SubjectSignatureQualification { get; set; }
  }

}
