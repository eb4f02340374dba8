namespace EvmeDex.Asn1 {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.Cms;

  public class SignedData {
    /// <summary>
    /// Возвращает lowlevel-объект подписанных данных библиотек BouncyCastle.
    /// </summary>
    /// <value>
    /// Lowlevel-объект подписанных данных библиотек BouncyCastle.
    /// </value>
    internal Org.BouncyCastle.Asn1.Cms.SignedData Raw { get; private set; }

    internal SignedData(Org.BouncyCastle.Asn1.Cms.SignedData signedData) {
      Raw = signedData;
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса SignedData.
    /// </summary>
    /// <param name="derEncodedSignedData">
    /// Представление КЭП в последовательности байт, закодированной по стандарту DER.
    /// </param>
    public SignedData(byte[] derEncodedSignedData) {
      // Throws if the bytes are not a SignedData SEQUENCE. A ContentInfo wrapper is not unwrapped
      // here.
      Raw = Org.BouncyCastle.Asn1.Cms.SignedData.GetInstance(Asn1Object.FromByteArray(derEncodedSignedData));
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса SignedData.
    /// </summary>
    /// <param name="content">
    /// Данные, которые подписываются электронной подписью.
    /// </param>
    /// <param name="signerCertificate">
    /// Сертификат СУБЪЕКТА(владельца КК).
    /// </param>
    /// <param name="signerInfo">
    /// Данные подписанта.
    /// </param>
    public SignedData(
      byte[] content, 
      Certificate signerCertificate, 
      SignerInfo signerInfo
    )
      : this(content, KnownCmsContentTypes.Data, signerCertificate, signerInfo) {
    }

    /// <summary>
    /// Инициализирует новый экземпляр класса SignedData.
    /// </summary>
    /// <param name="content">
    /// Данные, которые подписываются электронной подписью.
    /// </param>
    /// <param name="contentType">
    /// Тип хранимого содержимого.
    /// </param>
    /// <param name="signerCertificate">
    /// Сертификат СУБЪЕКТА(владельца КК).
    /// </param>
    /// <param name="signerInfo">
    /// Данные подписанта.
    /// </param>
    public SignedData(
      byte[] content,
      Oid contentType,
      Certificate signerCertificate,
      SignerInfo signerInfo
    ) {
      // The content is embedded (attached) as an OCTET STRING of the given type.
      var encapContent = new ContentInfo(contentType.Raw, new DerOctetString(content));
      // One signer is assumed: the digest set holds only this signer's algorithm and the
      // certificate set only the signer's certificate. There are no CRLs.
      Raw = new Org.BouncyCastle.Asn1.Cms.SignedData(
        new DerSet(signerInfo.Raw.DigestAlgorithm),
        encapContent,
        new DerSet(signerCertificate.Raw),
        null,
        new DerSet(signerInfo.Raw));
    }

    /// <summary>
    /// Возвращает последовательность байт подписанных данных, закодированных по стандарту DER.
    /// </summary>
    /// <returns>
    /// Подписанные данные, закодированные по стандарту DER.
    /// </returns>
    public byte[] DerEncoding {
      // GetEncoded uses the encoding of the parts as built, so it may not be strict DER.
      get { return Raw.GetEncoded(); }
    }

    public CmsMessage EncapsulatedContentInfo {
      get {
        return new CmsMessage(Raw.EncapContentInfo);
      }
    }

    public Oid EncapsulatedContentType {
      get {
        return EncapsulatedContentInfo.ContentType;
      }
    }

    public byte[] EncapsulatedContentData {
      get {
        var content = Raw.EncapContentInfo.Content;
        // Detached messages have no content, and callers get null instead of an empty array.
        if (content == null)
          return null;

        return Asn1OctetString.GetInstance(content).GetOctets();
      }
    }

    /// <summary>
    /// The sequence is lazy, so each enumeration creates new wrappers.
    /// </summary>
    public IEnumerable<SignerInfo> SignerInfos {
      get {
        return Raw.SignerInfos.Cast<Object>()
          .Select((o) => new SignerInfo(Org.BouncyCastle.Asn1.Cms.SignerInfo.GetInstance(o)));
      }
    }
  }
}
