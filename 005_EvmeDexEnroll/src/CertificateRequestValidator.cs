using System;
using System.Security.Cryptography.Pkcs;
using EvmeDex.Asn1;

namespace EvmeDex.Enroll {
  public class CertificateRequestValidator {
    private readonly byte[] signedCertRequest_;

    /// <summary>
    /// The request bytes are kept as given and decoded on each call to IsSignedBy.
    /// </summary>
    public CertificateRequestValidator(byte[] signedCertRequest) {
      if (signedCertRequest == null)
        throw new ArgumentNullException("signedCertRequest");

      signedCertRequest_ = signedCertRequest;
    }

    /// <summary>
    /// Returns true only when the request carries exactly one valid CMS signature whose signer
    /// certificate is byte-identical to certToRenew; malformed or unsigned input throws
    /// ArgumentException instead of returning false.
    /// </summary>
    public bool IsSignedBy(Certificate certToRenew) {
      if (certToRenew == null)
        throw new ArgumentNullException("certToRenew");

      var pkcs = new SignedCms();
      try {
        pkcs.Decode(signedCertRequest_);
      }
      catch (System.Security.Cryptography.CryptographicException ex) {
        throw new ArgumentException("Запрос на сертификат не подписан.", ex);
      }
      if (pkcs.SignerInfos.Count != 1)
        throw new ArgumentException("Запрос на сертификат не подписан или содержит более одной подписи.");
      try {
        // Passing true checks the signature value only, without building or validating the
        // signer's certificate chain.
        pkcs.SignerInfos[0].CheckSignature(true);
      }
      catch (System.Security.Cryptography.CryptographicException ex) {
        throw new ArgumentException("Подпись в запросе на сертификат не верна.", ex);
      }

      // Comparison is by full Base64 encoding, so a reissued certificate with the same key and
      // subject does not match.
      return certToRenew.Base64Encoding.Equals(PkiFactory.CreateCertificate(pkcs.SignerInfos[0].Certificate.RawData).Base64Encoding);
    }
  }
}
