/*
 * Reads and writes a private-key reference stored as a DER SEQUENCE of a crypto-provider OID and
 * an octet-string key id. ValidataPrivateKeyId does the encoding in both directions, and the
 * extension class parses its value into one and prints both fields.
 */
namespace EvmeDex.Asn1 {
  using System;
  using System.IO;
  using System.Linq;
  using System.Text;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.X509;

  public class ValidataPrivateKeyId {
    private static readonly Oid CryptoProCPID = new Oid("1.3.6.1.4.1.10244.5.1");

    private Oid cryptoProviderId_;
    private string keyId_;

    /// <summary>
    /// Public construction always uses the CryptoProCPID constant as the provider.
    /// </summary>
    public ValidataPrivateKeyId(string keyId) {
      cryptoProviderId_ = CryptoProCPID;
      keyId_ = keyId;
    }

    internal ValidataPrivateKeyId(Asn1OctetString encoded) {
      var asn1Parser = new Asn1InputStream(new MemoryStream(encoded.GetOctets()));
      var seq = Asn1Sequence.GetInstance(asn1Parser.ReadObject());
      cryptoProviderId_ = Oid.GetInstance(seq[0]);
      var keyIdRaw = Asn1OctetString.GetInstance(seq[1]).GetOctets();
      var sb = new StringBuilder();
      // Each byte becomes one char with the same code, so bytes 0x41 0x42 give "AB".
      for (int i = 0; i < keyIdRaw.Length; i++) {
        sb.Append((char)keyIdRaw[i]);
      }
      keyId_ = sb.ToString();
    }

    public Oid CryptoProviderId {
      get { return cryptoProviderId_; }
    }

    public string PrivateKeyId {
      get { return keyId_; }
    }

    public string Base64Encoding {
      get {
        // Only the first 16 characters are encoded, each narrowed to one byte, so a 20-character
        // id contributes 16 bytes.
        var orgRaw = keyId_.ToCharArray(0, Math.Min(16, keyId_.Length));
        var oktetData = new byte[orgRaw.Length];
        for (int i = 0; i < orgRaw.Length; i++) {
          oktetData[i] = (byte)orgRaw[i];
        }
        return EvmeDex.Helpers.Base64.Encode(new DerSequence(
          cryptoProviderId_.Raw,
          new DerOctetString(oktetData)));
      }
    }
  }

  public class ValidataSubjectPrivateKeyIdentifierCE : CertificateExtension {
    public static readonly Oid OID = new Oid("1.3.6.1.4.1.10244.4.3");

    private ValidataPrivateKeyId id_;

    internal ValidataSubjectPrivateKeyIdentifierCE(X509Extension bcExtension) : base(OID, bcExtension) {
      try {
        // A malformed sequence surfaces as a general Exception wrapping the parse error.
        id_ = new ValidataPrivateKeyId(bcExtension.Value);
      } catch (Exception ex) {
        throw new Exception("Возникла ошибка при разборе расширения ValidataSubjectPrivateKeyIdentifier.", ex);
      }
    }

    public override string ToString() {
      var sb = new StringBuilder();
      sb.Append("Идентификатор Криптопровайдера = ");
      sb.Append(id_.CryptoProviderId.ToString(true));
      sb.Append("; ");
      sb.Append("Идентификатор Ключа = ");
      sb.Append(id_.PrivateKeyId);
      sb.Append("; ");
      // Drops the final "; " so the text ends with the key id.
      return sb.ToString(0, sb.Length - 2);
    }
  }
}
