namespace EvmeDex.Asn1 {
  using System;
  using System.Linq;
  using System.Text;
  using Org.BouncyCastle.Asn1.Pkcs;

  /// <summary>
  /// Представляет PKCS#10 Запрос на сертификат.
  /// </summary>
  public class CertificateRequest {
    private RequestAttributes attributes_;

    /// <summary>
    /// Возвращает lowlevel-объект запроса на сертификат библиотек BouncyCastle.
    /// </summary>
    /// <value>
    /// Lowlevel-объект запроса на сертификат библиотек BouncyCastle.
    /// </value>
    internal CertificationRequest Raw { get; private set; }

    /// <summary>
    /// Инициализирует новый экземпляр класса CertificateRequest.
    /// </summary>
    /// <param name="bcRequest">
    /// Lowlevel-объект запроса на сертификат библиотеки BouncyCastle.
    /// </param>
    internal CertificateRequest(CertificationRequest bcRequest) {
      Raw = bcRequest;
    }

    /// <summary>
    /// Возвращает версию(числовое значение) запроса.
    /// </summary>
    /// <value>
    /// Версия запроса.
    /// </value>
    public int VersionValue {
      // The PKCS#10 version is 0-based, and Version below adds 1 for display.
      get { return Raw.GetCertificationRequestInfo().Version.Value.IntValue; }
    }

    /// <summary>
    /// Возвращает версию запроса.
    /// </summary>
    /// <value>
    /// Версия запроса.
    /// </value>
    public string Version {
      get { return (VersionValue + 1).ToString(); }
    }

    /// <summary>
    /// Возвращает субъект запроса.
    /// </summary>
    /// <value>
    /// Субъект запроса.
    /// </value>
    public Identity Subject {
      get { return new Identity(Raw.GetCertificationRequestInfo().Subject); }
    }

    /// <summary>
    /// Возвращает открытый ключ запроса.
    /// </summary>
    /// <value>
    /// Ротерытый ключ запроса.
    /// </value>
    public PublicKey PublicKey {
      get { return new PublicKey(Raw.GetCertificationRequestInfo().SubjectPublicKeyInfo); }
    }

    /// <summary>
    ///  Возвращает атрибуты запроса.
    /// </summary>
    /// <value>
    /// Атрибуты запроса.
    /// </value>
    public RequestAttributes Attributes {
      // Attributes are parsed once and cached. CertificateExtensions are taken from them, so they
      // come from the extensionRequest attribute.
      get { return attributes_ ?? (attributes_ = new RequestAttributes(Raw.GetCertificationRequestInfo().Attributes)); }
    }

    /// <summary>
    /// Возвращает расширения сертификата.
    /// </summary>
    /// <returns>Расширения сертификата.</returns>
    public CertificateExtensions CertificateExtensions {
      get { return Attributes.CertificateExtensions; }
    }

    /// <summary>
    /// Возвращает цифровую подпись запроса.
    /// </summary>
    /// <value>
    /// Цифровая подпись запроса.
    /// </value>
    public Signature Signature {
      get { return new Signature(new Algorithm(Raw.SignatureAlgorithm), new BitString(Raw.Signature)); }
    }

    /// <summary>
    /// Возвращает информацию запроса на сертификат, закодированную по стандарту DER.
    /// </summary>
    /// <value>
    /// Информация запроса на сертификат, закодированная по стандарту DER.
    /// </value>
    public byte[] RequestInfoDerEncoding {
      get { return Raw.GetCertificationRequestInfo().GetDerEncoded(); }
    }

    /// <summary>
    /// Возвращает запрос на сертификат, закодированный по стандарту DER.
    /// Последовательноять байт может использоватся для последующего создания/импорта запроса.
    /// </summary>
    /// <value>
    /// Запрос на сертификат, закодированный по стандарту DER.
    /// </value>
    public byte[] DerEncoding {
      get { return Raw.GetDerEncoded(); }
    }

    /// <summary>
    /// Возвращает запрос на сертификат, закодированный по стандарту Base64.
    /// Эту строку можно отправит по почте, вставит в тело сообщения, сохранит в текстовый файл.
    /// </summary>
    /// <value>
    /// Запрос на сертификат, закодированный по стандарту Base64.
    /// </value>
    public string Base64Encoding {
      get { return GetBase64Encoding(true); }
    }

    private string GetBase64Encoding(bool includeHeader) {
      var data = EvmeDex.Helpers.Base64.Encode(Raw);
      if (includeHeader) {
        // The "NEW CERTIFICATE REQUEST" header is used in place of the "CERTIFICATE REQUEST" one.
        data = string.Format("-----BEGIN NEW CERTIFICATE REQUEST-----\r\n{0}\r\n-----END NEW CERTIFICATE REQUEST-----", data);
      }
      return data;
    }

    public override string ToString() {
      var sb = new StringBuilder();
      sb.AppendLine("----------- CERTIFICATE REQUEST DUMP -----------");
      sb.AppendLine("Версия: " + this.Version);
      sb.AppendLine();
      sb.AppendLine("Субъект:\r\n" + Subject);
      sb.AppendLine();
      sb.AppendLine("Открытый ключ:");
      sb.AppendLine("  Алгоритм:");
      sb.AppendLine("    Название: " + PublicKey.Algorithm);
      sb.AppendLine("    Параметры: " + PublicKey.Algorithm.Params);
      sb.AppendLine("  Значение: " + PublicKey.Value);
      sb.AppendLine();
      // Empty sections are skipped. Extensions print twice, once under attributes and again in
      // their own section.
      if (Attributes.Count > 0) {
        sb.AppendLine();
        sb.AppendLine(string.Format("Атрибуты[{0}]:", Attributes.Count));
        foreach (var attr in Attributes) {
          sb.Append(" ->");
          sb.AppendLine(" " + attr.Value.Oid.ToString(true));
          // Attribute text is written without the four-space indent used for extensions.
          sb.AppendLine(attr.Value.ToString());
          sb.AppendLine();
        }
      }
      if (CertificateExtensions.Count > 0) {
        sb.AppendLine();
        sb.AppendLine(string.Format("Расширения сертификата[{0}]:", CertificateExtensions.Count));
        foreach (CertificateExtension ext in CertificateExtensions) {
          sb.Append(" ->");
          if (ext.Critical) {
            sb.Append(" [CRITICAL]");
          }
          sb.AppendLine(" " + ext.Oid.ToString(true));
          sb.AppendLine("    " + ext);
          sb.AppendLine();
        }
      }
      sb.AppendLine();
      // Signature text is appended as it is, the same as in the certificate dump.
      sb.Append(Signature.ToString());
      sb.AppendLine("------------------------------------------------");
      return sb.ToString();
    }
  }
}
