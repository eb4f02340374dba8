namespace EvmeDex.Asn1 {
  using System;
  using System.Linq;
  using System.Text;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.X509;
  using EvmeDex.Helpers;

  /// <summary>
  /// Представляет Сертификат x509.
  /// </summary>
  public class Certificate {
    private CertificateExtensions extensions_;

    /// <summary>
    /// Возвращает lowlevel-объект сертификата библиотек BouncyCastle.
    /// </summary>
    /// <value>
    /// Lowlevel-объект сертификата библиотек BouncyCastle.
    /// </value>
    internal X509CertificateStructure Raw { get; private set; }

    /// <summary>
    /// Инициализирует новый экземпляр класса Certificate.
    /// </summary>
    /// <param name="bcCert">
    /// Lowlevel-объект сертификата библиотеки BouncyCastle.
    /// </param>
    internal Certificate(X509CertificateStructure bcCert) {
      Raw = bcCert;
    }

    /// <summary>
    /// Returns the version of the certificate.
    /// </summary>
    /// <returns>string - The version of the certificate.</returns>
    public string Version {
      get { return Raw.Version.ToString(); }
    }

    public int VersionValue {
      // The ASN.1 version field counts from 0, so v3 is stored as 2. This assumes Raw.Version is
      // the 1-based number.
      get { return Raw.Version - 1; }
    }

    /// <summary>
    /// Возвращает серийный номер сертификата.
    /// </summary>
    /// <returns>Седерйний номер сертификата.</returns>
    public string SerialNumber {
      get {
        // PositiveValue keeps a leading-zero DER serial from showing as negative. Example: bytes
        // 00 FF give "FF".
        return Raw.SerialNumber.PositiveValue.ToString(16).ToUpper();
      }
    }

    /// <summary>
    /// Возвращает подпись сертификата.
    /// </summary>
    /// <returns>Подпись сертификата.</returns>
    public Algorithm SignatureAlgorithm {
      get {
        return new Algorithm(Raw.TbsCertificate.Signature);
      }
    }

    /// <summary>
    /// Возвращает идентификацию издателя сертификата.
    /// </summary>
    /// <returns>Идентификация издателя сертификата.</returns>
    public Identity Issuer {
      get {
        return new Identity(Raw.Issuer);
      }
    }

    /// <summary>
    /// Возвращает время начала действия сертификата.
    /// </summary>
    /// <returns>Временная метка, указывающая на начало срока действия сертификата.</returns>
    public DateTime NotBefore {
      get {
        return Raw.StartDate.ToDateTime(); 
      }
    }

    /// <summary>
    /// Возвращает время окончания действия сертификата.
    /// </summary>
    /// <returns>Временная метка, указывающая на конецц срока действия сертификата.</returns>
    public DateTime NotAfter {
      get {
        return Raw.EndDate.ToDateTime();
      }
    }

    /// <summary>
    /// Возвращает информацию, определяющую владельца сертификата.
    /// </summary>
    /// <returns>Информация, определяющая владельца сертификата.</returns>
    public Identity Subject {
      get {
        return new Identity(Raw.Subject);
      }
    }

    /// <summary>
    /// Возвращает открытый ключ сертификата.
    /// </summary>
    /// <returns>PublicKey - The public key.</returns>
    public PublicKey PublicKey {
      get {
        return new PublicKey(Raw.TbsCertificate.SubjectPublicKeyInfo);
      }
    }

    /// <summary>
    /// Возвращает расширения сертификата.
    /// </summary>
    /// <returns>Расширения сертификата.</returns>
    public CertificateExtensions Extensions {
      get {
        // Extensions are parsed once, on first access, and cached. This is not
        // thread-synchronised.
        return extensions_ ?? (extensions_ = new CertificateExtensions(Raw.TbsCertificate.Extensions));
      }
    }

    /// <summary>
    /// Возвращает цифровую подпись удостоверяющего центра, заверяющую/сертифицирующую информацию, содержащуюся в сертификате.
    /// </summary>
    /// <returns>Цифровая подпись удостоверяющего центра, заверяющую/сертифицирующая информация, содержащуюся в сертификате.</returns>
    public Signature Signature {
      get {
        // This is the outer signature algorithm. SignatureAlgorithm above reads the one inside
        // TBSCertificate.
        return new Signature(new Algorithm(Raw.SignatureAlgorithm), new BitString(Raw.Signature));
      }
    }

    /// <summary>
    /// Возвращает представление информации, содержащейся в сертификате в виде последовательности байт, закодированной по стандарту DER.
    /// </summary>
    /// <returns>
    /// Представление информации, содержащейся в сертификате в виде последовательности байт, закодированной по стандарту DER.
    /// </returns>
    public byte[] CertificateInfoDerEncoding {
      get { return Raw.TbsCertificate.GetDerEncoded(); }
    }

    /// <summary>
    /// Возвращает представление сертификата в виде последовательности байт, закодированной по стандарту DER.
    /// </summary>
    /// <returns>Последовательность байт, закодированная по стандарту DER.</returns>
    public byte[] DerEncoding {
      get { return Raw.GetDerEncoded(); }
    }

    /// <summary>
    /// Возвращает представление сертификата в формате Base64, закодированной по стандарту Base64.
    /// </summary>
    /// <returns>Представление сертификата в формате Base64.</returns>
    public string Base64Encoding {
      get { return GetBase64Encoding(true); }
    }

    public string Sha1Thumbprint {
      get {
        // The thumbprint is the SHA-1 of the full DER certificate, including the signature.
        return Hex.Encode(Hasher.ComputeHash(DerEncoding, KnownCryptoAlgorithms.Sha1Hash));
      }
    }

    private string GetBase64Encoding(bool includeHeader) {
      var data = Base64.Encode(Raw);
      if (includeHeader) {
        // PEM armour uses CRLF line breaks, whatever the platform's newline.
        data = string.Format("-----BEGIN CERTIFICATE-----\r\n{0}\r\n-----END CERTIFICATE-----", data);
      }
      return data;
    }

    /// <summary>
    /// Возвращает строковое представление сертификата.
    /// </summary>
    /// <returns>Строковое представление сертификата.</returns>
    public override string ToString() {
      var sb = new StringBuilder();
      sb.AppendLine("----------- CERTIFICATE DUMP -----------");
      sb.AppendLine("Версия: " + this.Version);
      sb.AppendLine();
      sb.AppendLine("Серийный номер: " + this.SerialNumber);
      sb.AppendLine();
      sb.AppendLine("Издатель:\r\n" + Issuer);
      sb.AppendLine();
      sb.AppendLine("Действителен с: " + NotBefore);
      sb.AppendLine();
      sb.AppendLine("Действителен по: " + NotAfter);
      sb.AppendLine();
      sb.AppendLine("Субъект:\r\n" + Subject);
      sb.AppendLine();
      sb.AppendLine("Открытый ключ:");
      sb.AppendLine("  Алгоритм:");
      sb.AppendLine("    Название: " + PublicKey.Algorithm);
      sb.AppendLine("    Параметры: " + PublicKey.Algorithm.Params);
      sb.AppendLine("  Значение: " + PublicKey.Value);
      sb.AppendLine();
      sb.AppendLine("Алгоритм подписи:");
      sb.AppendLine("  Название: " + this.SignatureAlgorithm);
      sb.AppendLine("  Параметры: " + SignatureAlgorithm.Params);
      // The extensions section is left out entirely when there are none.
      if (Extensions.Count > 0) {
        sb.AppendLine();
        sb.AppendLine(string.Format("Расширения[{0}]:", Extensions.Count));
        foreach (CertificateExtension ext in Extensions) {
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
      // Append, not AppendLine, is used here because the signature text is expected to supply its
      // own line ending before the closing rule.
      sb.Append(Signature.ToString());
      sb.AppendLine("----------------------------------------");
      return sb.ToString();
    }
  }
}
