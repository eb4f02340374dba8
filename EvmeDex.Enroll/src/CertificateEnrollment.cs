using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Asn1;
using EvmeDex.Helpers;
using EvmeDex.PInvoke.CryptoApi;


namespace EvmeDex.Enroll
{
    /// <summary>
    /// Предоставляет службы, необходимые для реализации полного цикла получения сертификата:
    /// Формирование запроса, его подпись с помощью НСД, помещение в поле содержимого СMS сообщения.
    /// Размещение сертификата на АРМ. Поиск ошибок, связанных с корректностью политик имен.
    /// Формирование запроса, генерирование ключевой пары и т.д т.п.
    /// АРМ предоставляет службы построения цепочки сертификации для сертификата, добавления сертификатов
    /// УЦ в системные хранилища, получения персонального сертификата, прочее.
    /// </summary>
    internal class CertificateEnrollment: ICertificateEnrollment
    {
        private readonly ICmsForge cmsForge_;
        private readonly IPersonalCertificateInstaller personalCertificateInstaller_;


        /// <summary>
        /// Инициализирует новый экземпляр класса <c>CertificateEnrollment</c>.
        /// </summary>
        /// <param name="cmsForge">Используется для подписания запроса на сертификат.</param>
        /// <param name="personalCertificateInstaller">Используется для установки сертификата в 
        /// локальные хранилища, ключ для которого находится в локальном ключевом контейнере.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Один из параметров <c>cmsForge</c> и <c>personalCertificateInstaller</c> является нулевой ссылкой.
        /// </exception>
        public CertificateEnrollment([NotNull] ICmsForge cmsForge, [NotNull] IPersonalCertificateInstaller personalCertificateInstaller)
        {
            if (cmsForge == null) {
                throw new ArgumentNullException("cmsForge");
            }

            if (personalCertificateInstaller == null) {
                throw new ArgumentNullException("personalCertificateInstaller");
            }

            cmsForge_ = cmsForge;
            personalCertificateInstaller_ = personalCertificateInstaller;
        }

        /// <inheritdoc />
        [NotNull]
        public CertificateRequest GenerateRequest([NotNull] RawEnrollmentData enrollmentData, [NotNull] KeyContainerDescriptor keyContainer)
        {
            if (enrollmentData == null) {
                throw new ArgumentNullException("enrollmentData");
            }

            // Если данные не прошли проверку, то сгенерированный из данных запроса не сможет пройти
            // парсинг на УЦ.
            var policyCheckResult = GlobalNamePolicyResolver.Instance.ResolveAndVerify(enrollmentData);
            if (!policyCheckResult.Succeeded) {
                throw new CertificateEnrollmentException(string.Format("Данные запроса на сертификат не удовлетворяют политикам имен.{0}{1}", Environment.NewLine, policyCheckResult.ErrorMessage));
            }

            // Extension flags are not applied here (NoFlag).
            var rawRequestData = CertificateRequestBuilder.AssembleRawCertificateRequestData(enrollmentData.Dn, enrollmentData.AlternativeNames, enrollmentData.CertificateUsage.Ekus, enrollmentData.CertificatePolicies, ExtensionsControlFlags.NoFlag);
            return GenerateRequest(rawRequestData, keyContainer);
        }

        /// <inheritdoc />
        [NotNull]
        public CertificateRequest GenerateRequest([NotNull] RawCertificateRequestData rawCertificateRequestData, [NotNull] KeyContainerDescriptor keyContainer)
        {
            if (rawCertificateRequestData == null) {
                throw new ArgumentNullException("rawCertificateRequestData");
            }

            if (keyContainer == null) {
                throw new ArgumentNullException("keyContainer");
            }

            // Checked before the container is created, so a name that is too long leaves no
            // container behind.
            if (keyContainer.ShortName.Length > keyContainer.Csp.MaxKeyContainerNameLength) {
                throw new CertificateEnrollmentException(string.Format("Имя ключевого контейнера не должно быть длиннее {0} символов.", keyContainer.Csp.MaxKeyContainerNameLength));
            }

            // The private key can be exported unless the requested certificate usage forbids it.
            var keyPairTraits = new KeyPairTraits { Exportable = !CertificateUsageTraits.PrivateKeyShouldNotBeExportable(
                    CertificateUsageExtractor.ExtractCertificateUsage(rawCertificateRequestData.CertificateExtensions))
            };
            // Контекст ключевого контейнера создается паралельно с генерацией ключевой пары.
            // В результате генерации ключевой пары, она помещается в контекст контейнера.
            using (var keyContainerContext = KeyContainerContext.CreateKeyContainer(keyContainer))
            using (var keyPair = KeyPair.CreateKeyPair(keyContainerContext, keyPairTraits)) {

                // The request info is built around the new public key before it is signed. So the
                // key must exist first, and the signature covers exactly these bytes.
                byte[] reqInfoDer = CertificateRequestBuilder.AssembleCertificateRequestInfo(rawCertificateRequestData, keyPair.PublicKeyInfo);
                byte[] signatureValue = SignatureFacilities.CreateSignature(reqInfoDer, keyPair);

                // The signature algorithm comes from the container's CSP and must match the one
                // CreateSignature used.
                var signatureAlgorithm = new Algorithm(keyPair.KeyContainer.Csp.SignatureAlgorithmOid);
                var request = CertificateRequestBuilder.AssembleCertificateRequest(reqInfoDer, signatureAlgorithm, signatureValue);

                // Validate signature before returning.
                if (!SignatureFacilities.VerifySignature(request)) {
                    // A request that fails its own signature check is never returned.
                    throw new SelfCheckFailureException("Подпись в запросе на сертификат не верна.");
                }
                return request;
            }
        }

        /// <inheritdoc />
        [NotNull]
        public CmsMessage SignRequest([NotNull] CertificateRequest pkcs10Request, [NotNull] Certificate signerCertificate, bool useLocalMachineStore)
        {
            return cmsForge_.SignArbitaryContent(pkcs10Request.DerEncoding, signerCertificate, useLocalMachineStore);
        }

        /// <inheritdoc />
        public void InstallCertificate([NotNull] Certificate certificate, bool useLocalMachineStore)
        {
            if (certificate == null) {
                throw new ArgumentNullException("certificate");
            }

            personalCertificateInstaller_.InstallCertificate(certificate, useLocalMachineStore);
        }

        /// <inheritdoc />
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <c>certificate</c> или <c>keyContainer</c> является нулевой ссылкой.</exception>
        public void InstallCertificate([NotNull] Certificate certificate, [NotNull] KeyContainerDescriptor keyContainer)
        {
            if (certificate == null) {
                throw new ArgumentNullException("certificate");
            }

            if (keyContainer == null) {
                throw new ArgumentNullException("keyContainer");
            }

            personalCertificateInstaller_.InstallCertificate(certificate, keyContainer);
        }

        /// <inheritdoc />
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <c>rootCaCertificate</c> или <c>intermediateCaCertificates</c> является нулевой ссылкой.</exception>
        public void InstallCaCertificates([NotNull] Certificate rootCaCertificate, [NotNull] IEnumerable<Certificate> intermediateCaCertificates, bool useLocalMachineStore)
        {
            if (rootCaCertificate == null) {
                throw new ArgumentNullException("rootCaCertificate");
            }

            if (intermediateCaCertificates == null) {
                throw new ArgumentNullException("intermediateCaCertificates");
            }


            var storeLocation = useLocalMachineStore ? CertificateStore.Location.LocalMachine : CertificateStore.Location.CurrentUser;
            // The root goes into the Root store and the intermediates into the CA store, both at
            // the same location.
            using (var rootStore = CertificateStore.OpenSystemStore(CertificateStore.KnownNames.Root, storeLocation, CertificateStore.AccessMode.ReadWrite)) {
                rootStore.AddCertificate(rootCaCertificate);
            }

            using (var caStore = CertificateStore.OpenSystemStore(CertificateStore.KnownNames.Ca, storeLocation, CertificateStore.AccessMode.ReadWrite)) {
                foreach (var ca in intermediateCaCertificates) {
                    caStore.AddCertificate(ca);
                }
            }
        }

        /// <inheritdoc />
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <c>csp</c> является нулевой ссылкой.</exception>
        /// <exception cref="KeyContainerEnumerationException">
        /// Ошибка при перечислении контейнеров.</exception>
        [NotNull]
        public IEnumerable<KeyContainerDescriptor> GetKeyContainersList([NotNull] Csp csp, bool useLocalMachineStore)
        {
            if (csp == null) {
                throw new ArgumentNullException("csp");
            }

            var keySetType = useLocalMachineStore ? KeysetType.LocalMachine : KeysetType.CurrentUser;
            return KeyContainerEnumerator.GetKeyContainersList(csp, keySetType);
        }

        /// <inheritdoc />
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <c>keyContainer</c> является нулевой ссылкой.</exception>
        /// <exception cref="CryptoContextOperationFailedException">
        /// Ошибка при удалении контейнера.</exception>
        public void DeleteKeyContainer([NotNull] KeyContainerDescriptor keyContainer)
        {
            if (keyContainer == null) {
                throw new ArgumentNullException("keyContainer");
            }

            KeyContainerContext.DeleteKeyContainer(keyContainer);
        }

        /// <inheritdoc />
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <c>keyContainer</c> является нулевой ссылкой.</exception>
        /// <exception cref="CertificateEnrollmentException">
        /// В ключевом контейнере отсутствует ключевая пара.</exception>
        [CanBeNull]
        public Certificate ExtractCertificate([NotNull] KeyContainerDescriptor keyContainer)
        {
            if (keyContainer == null) {
                throw new ArgumentNullException("keyContainer");
            }

            using (var keyContainerContext = new KeyContainerContext(keyContainer))
            using (var keyPair = KeyPair.AcquireKeyPair(keyContainerContext)) {
                if (keyPair == null) {
                    throw new CertificateEnrollmentException("В ключевом контейнере отсутствует ключевая пара.");
                }

                // Returns null when the key pair has no bound certificate. A missing key pair
                // throws instead.
                return keyPair.HasBoundCertificate ? keyPair.BoundCertificate : null;
            }
        }

        /// <inheritdoc />
        /// <exception cref="System.ArgumentNullException">
        /// Параметр <c>keyContainer</c> или <c>certificates</c> является нулевой ссылкой.</exception>
        /// <exception cref="CertificateEnrollmentException">
        /// В ключевом контейнере отсутствует ключевая пара.</exception>
        [CanBeNull]
        public Certificate FindCertificateMatchingKeyContainer([NotNull] KeyContainerDescriptor keyContainer, [NotNull] IEnumerable<Certificate> certificates)
        {
            if (keyContainer == null) {
                throw new ArgumentNullException("keyContainer");
            }

            if (certificates == null) {
                throw new ArgumentNullException("certificates");
            }


            using (var keyContainerContext = new KeyContainerContext(keyContainer))
            using (var keyPair = KeyPair.AcquireKeyPair(keyContainerContext)) {
                if (keyPair == null) {
                    throw new CertificateEnrollmentException("В ключевом контейнере отсутствует ключевая пара.");
                }

                // Returns the first certificate whose public key matches the container's key pair,
                // or null if none matches or the sequence is empty.
                return certificates.FirstOrDefault(keyPair.IsPublicKeyMatching);
            }
        }

        /// <inheritdoc />
        /// <exception cref="CertificateEnrollmentException">
        /// В хранилище <c>My</c> отсутствует ни один сертификат.</exception>
        [NotNull]
        public IEnumerable<Certificate> GetPersonalCertificatesList(bool useLocalMachineStore)
        {
            string storeName = CertificateStore.KnownNames.My;
            var storeLocation = useLocalMachineStore ? CertificateStore.Location.LocalMachine : CertificateStore.Location.CurrentUser;
            using (var certStore = CertificateStore.OpenSystemStore(storeName, storeLocation, CertificateStore.AccessMode.ReadOnly)) {
                return certStore.GetCertificatesList();
            }
        }
    }
}
