namespace EvmeDex.PInvoke.CryptoApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Провайдер услуг шифрования.
    /// </summary>
    public class Csp
    {
        /// <summary>
        /// Параметр ключа: сертификат, хранимый вместе с ключом.
        /// </summary>
        internal const int KP_CERTIFICATE = 26;

        /// <summary>
        /// Флаги CryptGenKey: экспортируемый ключ, защита пользователем, архивируемый ключ.
        /// </summary>
        internal const int CRYPT_EXPORTABLE = 0x00000001;
        internal const int CRYPT_USER_PROTECTED = 0x00000002;
        internal const int CRYPT_ARCHIVABLE = 0x00004000;

        /// <summary>
        /// Типы ключа поиска CryptFindOIDInfo: по строке OID и по ALG_ID.
        /// </summary>
        internal const int CRYPT_OID_INFO_OID_KEY = 1;
        internal const int CRYPT_OID_INFO_ALGID_KEY = 3;

        /// <summary>
        /// Microsoft Base Cryptographic Provider v1.0.
        /// </summary>
        public static readonly Csp MicrosoftBase;

        /// <summary>
        /// Microsoft Strong Cryptographic Provider.
        /// </summary>
        public static readonly Csp MicrosoftStrong;

        /// <summary>
        /// Microsoft Enhanced Cryptographic Provider v1.0.
        /// </summary>
        public static readonly Csp MicrosoftEnhanced;

        /// <summary>
        /// CSP for GOST R 34.10-2001 signature algorithm and GOST R 34.11-94 hash algorithm.
        /// </summary>
        public static readonly Csp CryptoPro2001;

        /// <summary>
        /// Signal CP GOST CSP for GOST R 34.10-2001 signature algorithm and GOST R 34.11-94 hash algorithm.
        /// </summary>
        public static readonly Csp SignalCom2001;

        /// <summary>
        /// Список всех известных криптопровайдеров.
        /// </summary>
        public static readonly List<Csp> KnownCsps;

        /// <summary>
        /// Список зарегистрированных в системе криптопровайдеров.
        /// </summary>
        public static readonly List<Csp> RegisteredCsps;

        /// <summary>
        /// Инициализация объектов, хранящихся в статических полях.
        /// </summary>
        static Csp()
        {
            // All the static fields are built here, and registration is checked once per process
            // when the type is first used.
            MicrosoftBase = new Csp(1,
                "Microsoft Base Cryptographic Provider v1.0",
                Int32.MaxValue,
                KnownCryptoAlgorithms.Sha1Hash,
                0x00008004,
                "SHA-1",
                KnownCryptoAlgorithms.RsaPublicKey,
                0x0000A400,
                0x00002400,
                1024,
                KnownCryptoAlgorithms.Sha1WithRsaSignature);

            MicrosoftStrong = new Csp(1,
                "Microsoft Strong Cryptographic Provider",
                Int32.MaxValue,
                KnownCryptoAlgorithms.Sha1Hash,
                0x00008004,
                "SHA-1",
                KnownCryptoAlgorithms.RsaPublicKey,
                0x0000A400,
                0x00002400,
                1024,
                KnownCryptoAlgorithms.Sha1WithRsaSignature);

            MicrosoftEnhanced = new Csp(1,
                "Microsoft Enhanced Cryptographic Provider v1.0",
                Int32.MaxValue,
                KnownCryptoAlgorithms.Sha1Hash,
                0x00008004,
                "SHA-1",
                KnownCryptoAlgorithms.RsaPublicKey,
                0x0000A400,
                0x00002400,
                1024,
                KnownCryptoAlgorithms.Sha1WithRsaSignature);

            CryptoPro2001 = new Csp(75,
                "Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider",
                63,
                KnownCryptoAlgorithms.GostR3411Hash,
                0x0000801e,
                "GOST R 34.11-94",
                KnownCryptoAlgorithms.GostR3410x2001PublicKey,
                0x0000AA24,
                0x00002E23,
                512,
                KnownCryptoAlgorithms.GostR3411WithGostR3410x2001Signature);

            SignalCom2001 = new Csp(75,
                "Signal-COM CPGOST Cryptographic Provider",
                Int32.MaxValue,
                KnownCryptoAlgorithms.GostR3411Hash,
                0x0000801e,
                "RUS-HASH-CP",
                KnownCryptoAlgorithms.GostR3410x2001PublicKey,
                0x0000AA24,
                0x00002E23,
                512,
                KnownCryptoAlgorithms.GostR3411WithGostR3410x2001Signature);

            // The order of KnownCsps sets the priority used by GetSuitableCsp, because it takes
            // the first registered match.
            KnownCsps = new List<Csp>();
            RegisteredCsps = new List<Csp>();

            KnownCsps.Add(CryptoPro2001);
            KnownCsps.Add(SignalCom2001);
            KnownCsps.Add(MicrosoftEnhanced);
            KnownCsps.Add(MicrosoftStrong);

            foreach (Csp csp in KnownCsps) {
                // A provider that fails to load for any reason other than "not defined" throws
                // inside the static constructor, and that makes the whole Csp type unusable.
                if (!CryptoProviderContext.IsCryptoProviderRegistered(csp)) {
                    continue;
                }

                RegisteredCsps.Add(csp);

                // Crypto-Pro providers are found by a substring of their name, not by type.
                if (csp.Name.Contains("Crypto-Pro")) {
                    csp.SupportsCryptoProKeyContainerNaming = true;

                    using (CryptoProviderContext cryptoContext =
                        new CryptoProviderContext(csp, KeysetType.CurrentUser))
                    {
                        Version cspVersion = cryptoContext.Version;
                        // The name length is 53 for major version 2 and below; for 3.0–3.5 it
                        // stays at the value passed in, 63, and it is 255 from 3.6 on.
                        if (cspVersion.Major <= 2) {
                            csp.MaxKeyContainerNameLength = 53;
                        } else if (cspVersion.Major >= 3) {
                            csp.SupportsFqcnKeyContainerNames = true;

                            if (cspVersion.Minor >= 6) {
                                csp.MaxKeyContainerNameLength = 255;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="type">
        /// Тип провайдера услуг шифрования.
        /// </param>
        /// <param name="name">
        /// Имя провайдера услуг шифрования.
        /// </param>
        /// <param name="maxKeyContainerNameLength">
        /// Максимальная допустимая длина имени ключевого контейнера для CryptoApi.
        /// </param>
        /// <param name="hashAlgOid">
        /// OID алгоритма хеширования по умолчанию.
        /// </param>
        /// <param name="hashAlgId">
        /// Идентификатор алгоритма хеширования по умолчанию.
        /// </param>
        /// <param name="hashAlgName">
        /// Имя алгоритма хеширования по умолчанию.
        /// </param>
        /// <param name="publicKeyAlgOid">
        /// OID алгоритма открытого ключа по умолчанию.
        /// </param>
        /// <param name="exchangePublicKeyAlgId">
        /// Идентификатор алгоритма открытого ключа обмена по умолчанию.
        /// </param>
        /// <param name="signaturePublicKeyAlgId">
        /// Идентификатор алгоритма открытого ключа подписи по умолчанию.
        /// </param>
        /// <param name="preferredPublicKeyLength">
        /// Предпочитаемая длина открытого ключа по умолчанию.
        /// </param>
        /// <param name="signatureAlgOid">
        /// OID алгоритма электронной подписи, реализуемого криптопровайдером.
        /// </param>
        internal Csp(
            int type, string name, int maxKeyContainerNameLength,
            Oid hashAlgOid, int hashAlgId, string hashAlgName,
            Oid publicKeyAlgOid, int exchangePublicKeyAlgId, int signaturePublicKeyAlgId, int preferredPublicKeyLength,
            Oid signatureAlgOid)
        {
            Type = type;
            Name = name;
            MaxKeyContainerNameLength = maxKeyContainerNameLength;
            HashAlgorithmOid = hashAlgOid;
            HashAlgorithmId = hashAlgId;
            HashAlgorithmName = hashAlgName;
            PublicKeyAlgorithmOid = publicKeyAlgOid;
            ExchangePublicKeyAlgorithmId = exchangePublicKeyAlgId;
            SignaturePublicKeyAlgorithmId = signaturePublicKeyAlgId;
            PreferredPublicKeyLength = preferredPublicKeyLength;
            SignatureAlgorithmOid = signatureAlgOid;
        }

        #region Свойства

        /// <summary>
        /// Имя провайдера услуг шифрования.
        /// </summary>
        public string Name
        {
            get; private set;
        }

        /// <summary>
        /// Тип провайдера услуг шифрования.
        /// </summary>
        internal int Type
        {
            get; private set;
        }

        /// <summary>
        /// Максимальная допустимая длина имени ключевого контейнера для CryptoApi.
        /// </summary>
        public int MaxKeyContainerNameLength
        {
            get; private set;
        }

        /// <summary>
        /// OID алгоритма хеширования по умолчанию.
        /// </summary>
        public Oid HashAlgorithmOid
        {
            get; private set;
        }

        /// <summary>
        /// Идентификатор алгоритма хеширования по умолчанию.
        /// </summary>
        internal int HashAlgorithmId
        {
            get; private set;
        }

        /// <summary>
        /// OID алгоритма открытого ключа по умолчанию.
        /// </summary>
        public Oid PublicKeyAlgorithmOid
        {
            get; private set;
        }

        /// <summary>
        /// Имя алгоритма хеширования по умолчанию.
        /// </summary>
        internal string HashAlgorithmName
        {
            get; private set;
        }

        /// <summary>
        /// Идентификатор алгоритма открытого ключа обмена по умолчанию.
        /// </summary>
        internal int ExchangePublicKeyAlgorithmId
        {
            get; private set;
        }

        /// <summary>
        /// Идентификатор алгоритма открытого ключа подписи по умолчанию.
        /// </summary>
        internal int SignaturePublicKeyAlgorithmId
        {
            get; private set;
        }

        /// <summary>
        /// Предпочитаемая длина открытого ключа по умолчанию.
        /// </summary>
        internal int PreferredPublicKeyLength
        {
            get; private set;
        }

        /// <summary>
        /// OID алгоритма электронной подписи, реализуемого криптопровайдером.
        /// </summary>
        public Oid SignatureAlgorithmOid
        {
            get; private set;
        }

        /// <summary>
        /// Указывает, поддерживает ли криптопровайдер использование FQCN-имён ключевых контейнеров.
        /// </summary>
        public bool SupportsFqcnKeyContainerNames
        {
            get; private set;
        }

        /// <summary>
        /// Указывает, поддерживает ли криптопровайдер имена ключевых контейнеров, зарегистрированные в реестре.
        /// </summary>
        public bool SupportsCryptoProKeyContainerNaming
        {
            get; private set;
        }
        #endregion

        /// <summary>
        /// Строковое представление криптопровайдера.
        /// </summary>
        /// <returns>
        /// Имя и тип криптопровайдера.
        /// </returns>
        public override string ToString()
        {
            return String.Format("{0} ({1})", Name, Type);
        }

        /// <summary>
        /// Находит подходящий криптопровайдер для заданного алгоритма подписи.
        /// </summary>
        /// <param name="signatureAlgorithmOid">
        /// OID алгоритма подписи.
        /// </param>
        /// <returns>
        /// Подходящий криптопровайдер для заданного алгоритма подписи.
        /// </returns>
        public static Csp GetSuitableCsp(Oid signatureAlgorithmOid)
        {
            // The first registered provider in KnownCsps order wins when more than one supports
            // the algorithm.
            Csp result = RegisteredCsps
                .Where(csp => signatureAlgorithmOid.Equals(csp.SignatureAlgorithmOid))
                .FirstOrDefault();

            if (result == null) {
                throw new ArgumentException(String.Format(
                    "В системе не обнаружен криптопровайдер, реализующий алгоритм подписи {0}.",
                    signatureAlgorithmOid.ToString(true)));
            }
            return result;
        }

        /// <summary>
        /// Находит подходящий криптопровайдер для заданного имени.
        /// </summary>
        /// <param name="cspName">
        /// Имя криптопровайдера.
        /// </param>
        /// <returns>
        /// Подходящий криптопровайдер для заданного имени.
        /// </returns>
        public static Csp GetSuitableCsp(string cspName)
        {
            // Names are compared with ordinal, case-sensitive matching.
            Csp result = RegisteredCsps
                .Where(csp => csp.Name.Equals(cspName))
                .FirstOrDefault();

            if (result == null) {
                throw new ArgumentException(String.Format(
                    "В системе не обнаружен криптопровайдер с именем {0}.",
                    cspName));
            }
            return result;
        }
    }
}
