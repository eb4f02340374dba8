namespace EvmeDex.PInvoke.CryptoApi
{
    using System;
    using System.Runtime.InteropServices;
    using Asn1;

    /// <summary>
    /// Контекст сертификата CryptoAPI.
    /// </summary>
    public sealed class CertificateContext : WinApiDisposable
    {
        /// <summary>
        /// Идентификатор свойства CERT_KEY_PROV_INFO_PROP_ID.
        /// </summary>
        private const int CERT_KEY_PROV_INFO_PROP_ID = 2;

        /// <summary>
        /// Конструктор на основе готового дескриптора; объект становится владельцем дескриптора.
        /// </summary>
        /// <param name="handle">
        /// Дескриптор контекста сертификата.
        /// </param>
        public CertificateContext(CertContextHandle handle)
            : base(handle)
        {
        }

        /// <summary>
        /// Создание контекста для указанного сертификата.
        /// </summary>
        /// <param name="certificate">
        /// Сертификат, для которого создаётся контекст.
        /// </param>
        /// <exception cref="CryptoApiException">
        /// Не удалось создать контекст сертификата.
        /// </exception>
        public CertificateContext(Certificate certificate)
            : base(CertContextHandle.Zero)
        {
            byte[] encoded = certificate.DerEncoding;
            // CertCreateCertificateContext keeps its own copy of the encoded certificate.
            CertContextHandle handle = Api.CertCreateCertificateContext(
                Api.X509_ASN_ENCODING | Api.PKCS_7_ASN_ENCODING, encoded, encoded.Length);
            if (handle.IsInvalid) {
                throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось создать контекст сертификата.");
            }

            handle_ = handle;
        }

        #region Свойства

        /// <summary>
        /// Дескриптор контекста сертификата.
        /// </summary>
        public CertContextHandle Handle
        {
            get
            {
                DisposedGuard();
                return (CertContextHandle)handle_;
            }
        }
        #endregion

        /// <summary>
        /// Получение копии сертификата.
        /// </summary>
        /// <returns>
        /// Сертификат, разобранный из копии закодированных данных контекста.
        /// </returns>
        public Certificate GetCertificate()
        {
            DisposedGuard();

            Api.CERT_CONTEXT context = (Api.CERT_CONTEXT)Marshal.PtrToStructure(
                Handle.DangerousGetHandle(), typeof(Api.CERT_CONTEXT));
            byte[] encoded = new byte[context.cbCertEncoded];
            Marshal.Copy(context.pbCertEncoded, encoded, 0, context.cbCertEncoded);
            return PkiFactory.CreateCertificate(encoded);
        }

        /// <summary>
        /// Проверка соответствия открытого ключа сертификата открытому ключу ключевой пары.
        /// </summary>
        /// <param name="keyPair">
        /// Ключевая пара.
        /// </param>
        /// <returns>
        /// <c>true</c>, если открытые ключи совпадают, иначе — <c>false</c>.
        /// </returns>
        /// <exception cref="CryptoApiException">
        /// Не удалось экспортировать открытый ключ ключевой пары.
        /// </exception>
        public bool IsPublicKeyMatching(KeyPair keyPair)
        {
            DisposedGuard();

            Api.CERT_CONTEXT context = (Api.CERT_CONTEXT)Marshal.PtrToStructure(
                Handle.DangerousGetHandle(), typeof(Api.CERT_CONTEXT));
            // The certificate's SubjectPublicKeyInfo lies inside its CERT_INFO.
            IntPtr certificatePublicKey = new IntPtr(context.pCertInfo.ToInt64() +
                Marshal.OffsetOf(typeof(Api.CERT_INFO), "SubjectPublicKeyInfo").ToInt64());

            using (UnmanagedBuffer keyPairPublicKey = keyPair.ExportPublicKeyInfo()) {
                return Api.CertComparePublicKeyInfo(Api.X509_ASN_ENCODING | Api.PKCS_7_ASN_ENCODING,
                    certificatePublicKey, keyPairPublicKey);
            }
        }

        /// <summary>
        /// Привязана ли к сертификату ключевая пара (есть ли свойство CERT_KEY_PROV_INFO_PROP_ID).
        /// </summary>
        public bool HasKeyPair
        {
            get
            {
                int size = 0;
                return Api.CertGetCertificateContextProperty(Handle, CERT_KEY_PROV_INFO_PROP_ID, UnmanagedBuffer.Zero, ref size);
            }
        }

        /// <summary>
        /// Привязка ключевой пары к сертификату (свойство CERT_KEY_PROV_INFO_PROP_ID).
        /// </summary>
        /// <param name="keyPair">
        /// Ключевая пара, привязываемая к сертификату.
        /// </param>
        /// <exception cref="CryptoApiException">
        /// Не удалось привязать ключевую пару к сертификату.
        /// </exception>
        public void BindKeyPair(KeyPair keyPair)
        {
            DisposedGuard();

            // The container is described by its names the same way KeyContainerContext fills a
            // descriptor, so the preferred name for CryptoAPI is chosen by the descriptor.
            KeyContainerContext keyContainer = keyPair.KeyContainer;
            KeyContainerDescriptor descriptor = new KeyContainerDescriptor(keyContainer.Csp, keyContainer.KeysetType,
                keyContainer.Name, keyContainer.UniqueName,
                keyContainer.Csp.SupportsFqcnKeyContainerNames ? keyContainer.FqcnName : String.Empty);
            Api.CRYPT_KEY_PROV_INFO keyProvInfo = descriptor.GetCryptKeyProvInfo();

            if (!Api.CertSetCertificateContextProperty(Handle, CERT_KEY_PROV_INFO_PROP_ID, 0, ref keyProvInfo)) {
                throw new CryptoApiException(Marshal.GetLastWin32Error(),
                    "Не удалось привязать ключевую пару к сертификату.");
            }
        }
    }
}
