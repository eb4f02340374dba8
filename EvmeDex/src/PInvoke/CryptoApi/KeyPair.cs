using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;
using EvmeDex.Asn1;

namespace EvmeDex.PInvoke.CryptoApi
{
    /// <summary>
    /// Key pair of a container, always accessed through the KeyExchange key spec.
    /// </summary>
    public sealed class KeyPair : KeyContext
    {
        private const int X509_AND_PKCS7_ENCODING = 0x00010001;
        private const int NTE_BAD_KEY = unchecked((int) 0x80090003);
        private const int NTE_BAD_TYPE = unchecked((int) 0x8009000A);
        private const int NTE_NO_KEY = unchecked((int) 0x8009000D);
        private const int SCARD_E_NO_SUCH_CERTIFICATE = unchecked((int) 0x8010002C);

        private static readonly KeySpecType KeySpec_ = KeySpecType.KeyExchange;

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось получить контекст ключевой пары.</exception>
        public static KeyPair AcquireKeyPair([NotNull] KeyContainerContext keyContainer)
        {
            CryptKeyHandle keyHandle;

            if (!Api.CryptGetUserKey( /*hProv:*/ keyContainer.Handle,
                                /*dwKeySpec:*/ (int) KeySpec_,
                                /*phUserKey:*/ out keyHandle))
            {
                int lastError = Marshal.GetLastWin32Error();

                // Тип ключа не существует в контейнере, в котором вызвана функция.
                if (lastError == NTE_NO_KEY)
                    return null;

                throw new CryptoApiException(lastError, "Не удалось получить контекст ключевой пары.");
            }

            return new KeyPair(keyHandle, keyContainer);
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось создать ключевую пару.</exception>
        public static KeyPair CreateKeyPair([NotNull] KeyContainerContext keyContainer, KeyPairTraits keyTraits)
        {
            CryptKeyHandle keyHandle;

            // The upper 16 bits of CryptGenKey flags carry the key length, e.g. 512 << 16 =
            // 0x02000000, combined with the trait flags.
            int flags = keyTraits.GetCryptoApiFlags() | (keyContainer.Csp.PreferredPublicKeyLength << 16);
            // The key spec value is passed as Algid, so the provider picks the default algorithm
            // for that spec.
            if (!Api.CryptGenKey( /*hProv:*/ keyContainer.Handle, /*Algid:*/ (int) KeySpec_,
                                /*dwFlags:*/ flags, /*phKey:*/ out keyHandle))
                throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось создать ключевую пару.");

            return new KeyPair(keyHandle, keyContainer);
        }

        /// <exception cref="ArgumentNullException"><i>handle</i> равно <b>null</b>.</exception>
        /// <exception cref="ArgumentException"><i>handle</i> является некорректным дескриптором.</exception>
        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        private KeyPair(CryptKeyHandle handle, [NotNull] KeyContainerContext keyContainer)
            : base(handle, keyContainer)
        {
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        public KeyContainerContext KeyContainer
        {
            get
            {
                DisposedGuard();
                return (KeyContainerContext)cryptoContext_;
            }
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        public KeySpecType KeySpec
        {
            get
            {
                DisposedGuard();
                return KeySpec_;
            }
        }

        /// <summary>Экспортирует открытый ключ в соответствии с определением PublicKeyInfo.</summary>
        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось экспортировать открытый ключ.</exception>
        /// <exception cref="OutOfMemoryException">Недостаточно свободной памяти.</exception>
        public UnmanagedBuffer ExportPublicKeyInfo()
        {
            DisposedGuard();

            // Size query followed by export; the caller owns the returned buffer and must dispose
            // it.
            int estimatedSize = 0;
            var pszPublicKeyObjId = cryptoContext_.Csp.PublicKeyAlgorithmOid.Value;
            if (!Api.CryptExportPublicKeyInfoEx( /*hProv:*/ cryptoContext_.Handle,
                                           /*dwKeySpec:*/ (int) KeySpec_,
                                           /*dwCertEncodingType:*/ X509_AND_PKCS7_ENCODING,
                                           /*pszPublicKeyObjId:*/ pszPublicKeyObjId,
                                           /*dwFlags:*/ 0,
                                           /*pvAuxInfo:*/ IntPtr.Zero,
                                           /*pInfo:*/ UnmanagedBuffer.Zero,
                                           /*pcbInfo:*/ ref estimatedSize))
                throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось определить размер буфера для экспорта открытого ключа.");

            // If the second call throws, this buffer is not disposed here.
            var dataBuffer = new UnmanagedBuffer(estimatedSize);
            if (!Api.CryptExportPublicKeyInfoEx( /*hProv:*/ cryptoContext_.Handle,
                                           /*dwKeySpec:*/ (int) KeySpec_,
                                           /*dwCertEncodingType:*/ X509_AND_PKCS7_ENCODING,
                                           /*pszPublicKeyObjId:*/ pszPublicKeyObjId,
                                           /*dwFlags:*/ 0,
                                           /*pvAuxInfo:*/ IntPtr.Zero,
                                           /*pInfo:*/ dataBuffer,
                                           /*pcbInfo:*/ ref estimatedSize))
                throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось экспортировать открытый ключ.");

            return dataBuffer;
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось экспортировать открытый ключ.</exception>
        /// <exception cref="InvalidOperationException">Открытый ключ поврежден.</exception>
        public override PublicKey PublicKeyInfo
        {
            get
            {
                DisposedGuard();

                using (var exportedKey = ExportPublicKeyInfo())
                {
                    var keyInfo = (Api.CERT_PUBLIC_KEY_INFO) exportedKey.MarshalToStructure(typeof (Api.CERT_PUBLIC_KEY_INFO));
                    // A null key data pointer is treated as a broken export, not as an empty key.
                    if (keyInfo.PublicKey.pbData == IntPtr.Zero)
                        throw new InvalidOperationException("Открытый ключ поврежден: CERT_PUBLIC_KEY_INFO.PublicKey.pbData == NULL.");

                    // То, что возвращается как keyInfo.Algorithm.Parameters.pbData, может существенно отличаться от того,
                    // что содержится в Params, получаемом, например, в сертификате.
                    var oid = new Oid(keyInfo.Algorithm.pszObjId);
                    byte[] paramsData = null;
                    if (keyInfo.Algorithm.Parameters.pbData != IntPtr.Zero)
                    {
                        // Parameters are copied only when present, so an absent parameter block
                        // becomes a null array, not an empty one.
                        paramsData = new byte[keyInfo.Algorithm.Parameters.cbData];
                        Marshal.Copy(keyInfo.Algorithm.Parameters.pbData, paramsData, 0, keyInfo.Algorithm.Parameters.cbData);
                    }
                    var algorithm = new Algorithm(oid, paramsData);
                    CheckAlgorithmParametersConsistency(algorithm);

                    byte[] publicKeyData = new byte[keyInfo.PublicKey.cbData];
                    Marshal.Copy(keyInfo.PublicKey.pbData, publicKeyData, 0, keyInfo.PublicKey.cbData);
                    // cUnusedBits is passed through so the BIT STRING keeps its exact bit length.
                    var key = new BitString(publicKeyData, keyInfo.PublicKey.cUnusedBits);
                    return new PublicKey(algorithm, key);
                }
            }
        }

        private static void CheckAlgorithmParametersConsistency([NotNull] Algorithm publicKeyAlg)
        {
            // Затык, приводящий к невалидному экспорту открытого ключа при импорте ключевых пар из контейнеров, созданных КриптоПро RSA CSP / Advanced.
            if (KeySpec_ == KeySpecType.KeyExchange && publicKeyAlg.Oid.Equals(KnownCryptoAlgorithms.GostR3410x2001PublicKey) &&
                publicKeyAlg.Params.StartsWith("3012 0607 2A85 0302 0223 01"))
            {
                var adviceBuilder = new StringBuilder("Функция экспорта открытого ключа вернула некорректное значение параметров алгоритма.");
                adviceBuilder.Append(" Подобная проблема может возникать, если на компьютере установлено несколько криптопровайдеров (например, когда на компьютере используется клиент-банк).");
                adviceBuilder.Append(" Необходимо удалить второй криптопровайдер, либо создать ключ на другом компьютере.");
                throw new InvalidOperationException(adviceBuilder.ToString());
            }
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        public bool IsPublicKeyMatching(Asn1.Certificate certificate)
        {
            DisposedGuard();

            // Matching is done by CertificateContext against this key pair; the temporary
            // certificate context is disposed straight after.
            using (var context = new CertificateContext(certificate))
                return context.IsPublicKeyMatching(this);
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">
        /// Не удалось определить размер буфера для извлечения сертификата из ключевого контейнера.
        /// </exception>
        private int GetBoundCertificateBufferSize()
        {
            int estimatedSize = 0;
            if (!Api.CryptGetKeyParam( /*hKey:*/ Handle,
                                 /*dwParam:*/ Csp.KP_CERTIFICATE,
                                 /*pvData:*/ UnmanagedBuffer.Zero,
                                 /*pdwDataLen:*/ ref estimatedSize,
                                 /*dwFlags:*/ 0))
            {
                int lastError = Marshal.GetLastWin32Error();

                // These three errors mean no certificate is stored or the provider cannot store
                // one, and they give size 0 instead of an exception.
                if (lastError != NTE_BAD_TYPE && lastError != SCARD_E_NO_SUCH_CERTIFICATE && lastError != NTE_BAD_KEY)
                    throw new CryptoApiException(lastError, "Не удалось определить размер буфера для извлечения сертификата из ключевого контейнера.");
            }
            return estimatedSize;
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">
        /// Не удалось определить размер буфера для извлечения сертификата из ключевого контейнера.
        /// </exception>
        public bool HasBoundCertificate
        {
            get
            {
                DisposedGuard();
                // A zero size from the query is taken to mean that no certificate is bound.
                return GetBoundCertificateBufferSize() != 0;
            }
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось получить сертификат из ключевого контейнера.</exception>
        public Asn1.Certificate BoundCertificate
        {
            get
            {
                DisposedGuard();

                // When no certificate is bound the size is 0 and the second call is expected to
                // fail with CryptoApiException.
                int estimatedSize = GetBoundCertificateBufferSize();
                using (var dataBuffer = new UnmanagedBuffer(estimatedSize))
                {
                    if (!Api.CryptGetKeyParam( /*hKey:*/ Handle,
                                         /*dwParam:*/ Csp.KP_CERTIFICATE,
                                         /*pvData:*/ dataBuffer,
                                         /*pdwDataLen:*/ ref estimatedSize,
                                         /*dwFlags:*/ 0))
                        throw new CryptoApiException(Marshal.GetLastWin32Error(),
                            "Не удалось извлечь сертификат из ключевого контейнера.");
                    return PkiFactory.CreateCertificate(dataBuffer.MarshalToByteArray(estimatedSize));
                }
            }
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="ArgumentException">Ключевой контейнер содержит открытый ключ, отличный от открытого ключа привязываемого сертификата.</exception>
        /// <exception cref="CryptoApiException">Не удалось поместить сертификат в ключевой контейнер.</exception>
        public void BindCertificate(Asn1.Certificate certificate)
        {
            DisposedGuard();

            // The public key is checked first so that a certificate for another key is never
            // written into the container.
            if (!IsPublicKeyMatching(certificate))
                throw new ArgumentException("Ключевой контейнер содержит открытый ключ, отличный от открытого ключа привязываемого сертификата.");

            // The DER bytes stay pinned until CryptSetKeyParam returns, because the provider reads
            // them through a raw address.
            using (var certificateHandle = new PinnedHandle(certificate.DerEncoding))
            {
                if (!Api.CryptSetKeyParam( /*hKey:*/ Handle,
                                     /*dwParam:*/ Csp.KP_CERTIFICATE,
                                     /*pvData:*/ certificateHandle.Address,
                                     /*dwFlags:*/ 0))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    if (lastError == NTE_BAD_TYPE)
                        throw new OperationNotSupportedException();

                    throw new CryptoApiException(lastError, "Не удалось поместить сертификат в ключевой контейнер.");
                }
            }
        }
    }
}
