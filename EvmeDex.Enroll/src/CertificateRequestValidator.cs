/*
 * Checks whether a signed certificate request was signed with a given certificate. The raw CMS
 * bytes are stored at construction. IsSignedBy parses them as SignedData, requires exactly one
 * signer, verifies that signature and compares the signer certificate with the one passed in.
 */
using System;
using System.Linq;
using EvmeDex.Asn1;
using EvmeDex.Helpers;

namespace EvmeDex.Enroll {
  public class CertificateRequestValidator {
    private readonly byte[] signedCertRequest_;

    public CertificateRequestValidator(byte[] signedCertRequest) {
      if (signedCertRequest == null)
        throw new ArgumentNullException("signedCertRequest");

      signedCertRequest_ = signedCertRequest;
    }

    /// <summary>
    /// Every parse or verification failure becomes an ArgumentException, with the cause kept as the
    /// inner exception; only a valid single signature made with a different certificate returns
    /// false.
    /// </summary>
    public bool IsSignedBy(Certificate certToRenew) {
      if (certToRenew == null)
        throw new ArgumentNullException("certToRenew");

      SignedData signedData;
      try {
        signedData = new SignedData(new CmsMessage(signedCertRequest_).ContentData);
      }
      catch (Exception ex) {
        throw new ArgumentException("Запрос на сертификат не подписан.", ex);
      }
      if (signedData.SignerInfos.Count() != 1)
        throw new ArgumentException("Запрос на сертификат не подписан или содержит более одной подписи.");
      // SignedCms under Mono cannot check GOST signatures, so Signaturer checks the signature
      // value with the signer's certificate from the message, without building its chain.
      Certificate signerCertificate;
      try {
        signerCertificate = Signaturer.VerifySignature(signedData);
      }
      catch (Exception ex) {
        throw new ArgumentException("Подпись в запросе на сертификат не верна.", ex);
      }
      if (signerCertificate == null)
        throw new ArgumentException("Подпись в запросе на сертификат не верна.");

      // Comparing Base64 encodings means only byte-identical certificates match, not merely the
      // same subject or key.
      return certToRenew.Base64Encoding.Equals(signerCertificate.Base64Encoding);
    }
  }
}
