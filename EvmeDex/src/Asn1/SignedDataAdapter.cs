/*
 * Builds CMS structures around an existing SignedData: either a CmsMessage tagged with the
 * signed-data content type, or a copy with the encapsulated content removed.
 */
namespace EvmeDex.Asn1 {
  using System;
  using System.Linq;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.Cms;

  public static class SignedDataAdapter {
    public static CmsMessage CreateCmsMessage(SignedData sd) {
      return new CmsMessage(KnownCmsContentTypes.SignedData, sd.DerEncoding);
    }

    public static SignedData DetachSignatures(SignedData sd, bool dropUnsignedAttributes) {
      // Detaching keeps the encapsulated content type but drops the content. Signatures still verify only
      // against content supplied separately.
      ContentInfo emptyEncapsulatedContent = new ContentInfo(sd.Raw.EncapContentInfo.ContentType, null);
      Asn1Set signerInfos = sd.Raw.SignerInfos;
      // Each signer is rebuilt with its authenticated attributes and encrypted digest intact and
      // only the unsigned attributes set to null, so existing signatures stay valid; without the
      // flag the original signer set is reused as is.
      if (dropUnsignedAttributes) {
        var signers = new Asn1EncodableVector();
        foreach (var si in sd.Raw.SignerInfos.Cast<Object>().Select((o) => Org.BouncyCastle.Asn1.Cms.SignerInfo.GetInstance(o))) {
          signers.Add(new Org.BouncyCastle.Asn1.Cms.SignerInfo(
            si.SignerID,
            si.DigestAlgorithm,
            si.AuthenticatedAttributes,
            si.DigestEncryptionAlgorithm,
            si.EncryptedDigest,
            null));
        }
        signerInfos = new DerSet(signers);
      }
      // Digest algorithms, certificates and CRLs are carried over unchanged.
      return new SignedData(new Org.BouncyCastle.Asn1.Cms.SignedData(
        sd.Raw.DigestAlgorithms,
        emptyEncapsulatedContent,
        sd.Raw.Certificates,
        sd.Raw.CRLs,
        signerInfos));
    }
  }
}
