/*
 * Parses and prints an S/MIME capabilities certificate extension. Both constructors end in the
 * X509Extension one, which decodes the extension octets into a BouncyCastle SmimeCapabilities, so
 * the text output always comes from the parsed structure.
 */
namespace EvmeDex.Asn1 {
  using System;
  using System.IO;
  using System.Linq;
  using System.Text;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.Smime;
  using Org.BouncyCastle.Asn1.X509;

  /// <summary>
  /// Представляет расширение "S/MIME Возможности"[id-smimeCapabilities].
  /// </summary>
  /// <remarks>
  /// 1.2.840.113549.1.9.15
  /// </remarks>
  public class SmimeCapabilitiesCE : CertificateExtension {
    public static readonly Oid OID = new Oid("1.2.840.113549.1.9.15");

    private SmimeCapabilities cpbls_;

    internal SmimeCapabilitiesCE(X509Extension bcExtension) : base(OID, bcExtension) {
      // Any decode failure is rethrown as a general Exception with the original as its inner
      // exception.
      try {
        var asn1Parser = new Asn1InputStream(new MemoryStream(bcExtension.Value.GetOctets()));
        this.cpbls_ = SmimeCapabilities.GetInstance(asn1Parser.ReadObject());
      } catch (Exception ex) {
        throw new Exception("Возникла ошибка при разборе расширения SmimeCapabilities.", ex);
      }
    }

    /// <summary>
    /// Wraps the sequence in a non-critical extension and reparses it through the main constructor.
    /// </summary>
    internal SmimeCapabilitiesCE(DerSequence smimeCapabilities) : this(new X509Extension(false, new DerOctetString(SmimeCapabilities.GetInstance(smimeCapabilities)))) {
    }

    public override string ToString() {
      // A null filter asks BouncyCastle for every capability.
      var caps = cpbls_.GetCapabilities(null);
      var sb = new StringBuilder();
      for (int i = 0; i < caps.Count; i++) {
        var cap = (SmimeCapability)caps[i];
        sb.Append("[" + (i + 1).ToString() + "] S/MIME Возможность: ");
        sb.Append("Идентификатор = ");
        sb.Append(Oid.GetInstance(cap.CapabilityID).ToString(true));
        sb.Append("; ");
        if (cap.Parameters != null) {
          sb.Append("Параметры = ");
          sb.Append(EvmeDex.Helpers.Hex.Encode(cap.Parameters.GetEncoded(), 4));
          sb.Append("; ");
        }
        sb.Append(Environment.NewLine);
      }
      if (sb.Length <= 0) {
        return "--нет--";
      }
      // Every entry ends with "; " plus a newline, and this cut removes both, so a single
      // capability without parameters ends right after its identifier text.
      return sb.ToString(0, sb.Length - 2 - Environment.NewLine.Length);
    }
  }
}
