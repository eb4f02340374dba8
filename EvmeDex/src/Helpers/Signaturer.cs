namespace EvmeDex.Helpers
{
    using System.Linq;

    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Cms;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;

    using EvmeDex.Asn1;

    /// <summary>
    /// Проверка подписи управляемыми средствами (BouncyCastle), независимо от CryptoAPI.
    /// </summary>
    /// <remarks>
    /// Значение подписи берется из структуры X.509 как есть: для ГОСТ Р 34.10-2001 это s || r
    /// (по 32 байта, big-endian), т.е. развернутый вывод CryptSignHash, для RSA — PKCS #1.
    /// </remarks>
    public static class Signaturer
    {
        /// <summary>
        /// Проверяет подпись сертификата открытым ключом издателя.
        /// </summary>
        /// <param name="certificate">Проверяемый сертификат.</param>
        /// <param name="publicKey">Открытый ключ, которым проверяется подпись.</param>
        /// <returns><c>true</c>, если подпись верна.</returns>
        public static bool VerifySignature(Certificate certificate, PublicKey publicKey)
        {
            return VerifySignature(certificate.Raw.TbsCertificate, certificate.Raw.SignatureAlgorithm,
                certificate.Raw.Signature, publicKey.Raw);
        }

        /// <summary>
        /// Проверяет подпись запроса на сертификат открытым ключом из самого запроса.
        /// </summary>
        /// <param name="request">Проверяемый запрос.</param>
        /// <returns><c>true</c>, если подпись верна.</returns>
        public static bool VerifySignature(CertificateRequest request)
        {
            var requestInfo = request.Raw.GetCertificationRequestInfo();
            return VerifySignature(requestInfo, request.Raw.SignatureAlgorithm,
                request.Raw.Signature, requestInfo.SubjectPublicKeyInfo);
        }

        /// <summary>
        /// Проверяет подпись единственного подписчика CMS SignedData сертификатом подписанта,
        /// вложенным в сообщение (хеш содержимого и подпись атрибутов), без проверки цепочки.
        /// </summary>
        /// <param name="signedData">Подписанные данные с одним подписчиком.</param>
        /// <returns>Сертификат подписанта, если подпись верна, иначе <c>null</c>.</returns>
        public static Certificate VerifySignature(SignedData signedData)
        {
            var cms = new CmsSignedData(SignedDataAdapter.CreateCmsMessage(signedData).Raw);
            var signer = cms.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
            var certificate = cms.GetCertificates("Collection").GetMatches(signer.SignerID).Cast<X509Certificate>().Single();
            return signer.Verify(certificate) ? PkiFactory.CreateCertificate(certificate.GetEncoded()) : null;
        }

        private static bool VerifySignature(Asn1Encodable signedInfo, AlgorithmIdentifier signatureAlgorithm,
            DerBitString signature, SubjectPublicKeyInfo publicKeyInfo)
        {
            // The signer is picked by the signature algorithm OID: 1.2.643.2.2.3 gives GOST R
            // 34.11-94 with ECGOST3410 (CryptoPro hash parameters), 1.2.840.113549.1.1.5 gives
            // SHA-1 with RSA. The signed part is hashed in its DER form, as it was signed.
            var signer = SignerUtilities.GetSigner(signatureAlgorithm.Algorithm);
            signer.Init(false, PublicKeyFactory.CreateKey(publicKeyInfo));
            byte[] data = signedInfo.GetDerEncoded();
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(signature.GetBytes());
        }
    }
}
