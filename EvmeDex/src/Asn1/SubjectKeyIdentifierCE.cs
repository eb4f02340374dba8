/*
 * Exposes the key identifier bytes of a subject key identifier extension, decoded by BouncyCastle,
 * and prints them as hex via Hex.Encode.
 */
namespace EvmeDex.Asn1 {
  using System;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.X509;

  /// <summary>
  /// Represents the Subject Key Identifier extension[id-ce-subjectKeyIdentifier].
  /// See RFC 3280.
  /// </summary>
  /// <remarks>
  /// 2.5.29.14
  /// </remarks>
  public class SubjectKeyIdentifierCE : CertificateExtension {
    public static readonly Oid OID = new Oid("2.5.29.14");

    private readonly SubjectKeyIdentifier id_;

    /// <summary>
    /// Decode failures are rethrown as a general Exception wrapping the original.
    /// </summary>
    internal SubjectKeyIdentifierCE(X509Extension bcExtension) : base(OID, bcExtension) {
      try {
        id_ = SubjectKeyIdentifier.GetInstance(bcExtension);
      } catch (Exception ex) {
        throw new Exception("Возникла ошибка при разборе расширения SubjectKeyIdentifier.", ex);
      }
    }

    public byte[] KeyId {
      get { return id_.GetKeyIdentifier(); }
    }

    public string ToHexString(byte blockSize) {
      return EvmeDex.Helpers.Hex.Encode(KeyId, blockSize);
    }

    /// <summary>
    /// Uses block size 4 for the default text form.
    /// </summary>
    public override string ToString() {
      return ToHexString(4);
    }
  }
}
