namespace EvmeDex.Asn1 {
  using System;
  using System.IO;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.X509;

  /// <summary>
  /// Представляет расширение "Альтернативные имена субъекта"[SubjectAltName].
  /// </summary>
  /// <remarks>
  /// 2.5.29.17
  /// </remarks>
  public class SubjectAlternativeNamesCE : CertificateExtension {
    public static readonly Oid OID = new Oid("2.5.29.17");

    private GeneralNames names_;

    internal SubjectAlternativeNamesCE(X509Extension bcExtension) : base(OID, bcExtension) {
      try {
        var asn1Parser = new Asn1InputStream(new MemoryStream(bcExtension.Value.GetOctets()));
        // The BouncyCastle GeneralNames is parsed first and then wrapped in this toolkit's
        // GeneralNames type.
        this.names_ = new GeneralNames(Org.BouncyCastle.Asn1.X509.GeneralNames.GetInstance(asn1Parser.ReadObject()));
      } catch (Exception ex) {
        throw new Exception("Возникла ошибка при разборе расширения SubjectAlternativeNames.", ex);
      }
    }
      
    /// <summary>
    /// A non-critical extension is built from the raw names and parsed back, so the stored value
    /// always matches the encoded one.
    /// </summary>
    internal SubjectAlternativeNamesCE(GeneralNames generalNames) : this(new X509Extension(false, new DerOctetString(generalNames.ToRawGeneralNames()))) {
    }

    /// <summary>
    /// Возвращает значение расширения.
    /// </summary>
    /// <value>
    /// Объект GeneralNames, представляющий значение расширения.
    /// </value>
    public GeneralNames GeneralNames {
      get { return names_; }
    }

    /// <summary>
    /// Возвращает текстовое представление расширения.
    /// </summary>
    /// <returns>Текстовое представление расширения.</returns>
    public override string ToString() {
      return names_.ToString();
    }
  }
}
