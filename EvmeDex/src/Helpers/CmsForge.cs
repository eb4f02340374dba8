namespace EvmeDex.Helpers
{
    using System;
    using System.Runtime.InteropServices;

    using EvmeDex.Asn1;
    using EvmeDex.PInvoke;
    using EvmeDex.PInvoke.CryptoApi;

    /// <summary>
    /// Формирует присоединенную подпись CMS (SignedData) закрытым ключом, связанным с
    /// сертификатом подписанта в хранилище "Личные" (My) пользователя или компьютера.
    /// </summary>
    public class CmsForge : ICmsForge
    {
        private const int CERT_KEY_PROV_INFO_PROP_ID = 2;

        /// <summary>
        /// Подписывает данные с типом содержимого id-data.
        /// </summary>
        public CmsMessage SignArbitaryContent(byte[] content, Certificate signerCertificate, bool useLocalMachineStore)
        {
            return SignTypifiedContent(content, KnownCmsContentTypes.Data, signerCertificate, useLocalMachineStore);
        }

        /// <summary>
        /// Подписывает данные заданного типа. Подписываются атрибуты: тип содержимого, хеш
        /// содержимого и сертификат подписанта; содержимое и сертификат вкладываются в сообщение.
        /// </summary>
        public CmsMessage SignTypifiedContent(byte[] content, Oid contentType, Certificate signerCertificate, bool useLocalMachineStore)
        {
            KeyContainerDescriptor keyContainerDescriptor = FindKeyContainer(signerCertificate, useLocalMachineStore);
            using (var keyContainer = new KeyContainerContext(keyContainerDescriptor))
            using (KeyPair keyPair = KeyPair.AcquireKeyPair(keyContainer))
            {
                if (keyPair == null)
                    throw new InvalidOperationException(string.Format(
                        "В ключевом контейнере {0} отсутствует ключевая пара.", keyContainerDescriptor));

                // The digest and the signer's key algorithm are those of the container's CSP,
                // e.g. GOST R 34.11-94 and GOST R 34.10-2001 for Crypto-Pro.
                var hashAlgorithm = new Algorithm(keyContainer.Csp.HashAlgorithmOid);
                var signatureAlgorithm = new Algorithm(keyContainer.Csp.PublicKeyAlgorithmOid);

                byte[] authenticatedAttributes = SignerInfoBuilder.AssembleAuthenticatedAttributes(
                    content, contentType, hashAlgorithm, signerCertificate);
                // CreateSignature returns the big-endian order that CMS carries.
                byte[] signature = SignatureFacilities.CreateSignature(authenticatedAttributes, keyPair);
                SignerInfo signerInfo = SignerInfoBuilder.AssembleSignerInfo(
                    signature, signerCertificate, hashAlgorithm, signatureAlgorithm, authenticatedAttributes);

                return SignedDataAdapter.CreateCmsMessage(new SignedData(content, contentType, signerCertificate, signerInfo));
            }
        }

        /// <summary>
        /// Находит сертификат в хранилище My и читает из его контекста сведения о ключевом
        /// контейнере (CERT_KEY_PROV_INFO_PROP_ID).
        /// </summary>
        private static KeyContainerDescriptor FindKeyContainer(Certificate certificate, bool useLocalMachineStore)
        {
            var storeLocation = useLocalMachineStore ? CertificateStore.Location.LocalMachine : CertificateStore.Location.CurrentUser;
            using (CertificateStore store = CertificateStore.OpenSystemStore(CertificateStore.KnownNames.My, storeLocation, CertificateStore.AccessMode.ReadOnly))
            using (CertificateContext certificateContext = store.FindCertificateContext(certificate))
            {
                if (certificateContext == null)
                    throw new ArgumentException(string.Format(
                        "Сертификат подписанта отсутствует в хранилище {0} ({1}).", CertificateStore.KnownNames.My, storeLocation));

                int size = 0;
                if (!Api.CertGetCertificateContextProperty(certificateContext.Handle, CERT_KEY_PROV_INFO_PROP_ID, UnmanagedBuffer.Zero, ref size))
                    throw new CryptoApiException(Marshal.GetLastWin32Error(),
                        "Не удалось определить размер сведений о закрытом ключе сертификата.");

                using (var buffer = new UnmanagedBuffer(size))
                {
                    if (!Api.CertGetCertificateContextProperty(certificateContext.Handle, CERT_KEY_PROV_INFO_PROP_ID, buffer, ref size))
                        throw new CryptoApiException(Marshal.GetLastWin32Error(),
                            "Не удалось получить сведения о закрытом ключе сертификата.");

                    return new KeyContainerDescriptor((Api.CRYPT_KEY_PROV_INFO) buffer.MarshalToStructure(typeof(Api.CRYPT_KEY_PROV_INFO)));
                }
            }
        }
    }
}
