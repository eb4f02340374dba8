/*
 * Declares the native CryptoAPI surface the library calls: constants, structures with sequential
 * layout that must match the native field order and sizes, and the Advapi32 and Crypt32 entry
 * points. Most getters follow a two-call pattern. The first call passes UnmanagedBuffer.Zero so
 * that only the required length is written back through the ref size, and the second call fills a
 * buffer of that size, as CmsForge does for the certificate's key-provider property. Native
 * handles are passed as the typed handle wrappers, and raw memory is passed as UnmanagedBuffer or
 * IntPtr. Marshal.GetLastWin32Error is meaningful only after the calls declared with SetLastError
 * = true.
 */
namespace EvmeDex.PInvoke.CryptoApi
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Объявления функций, структур и констант CryptoAPI (Advapi32.dll, Crypt32.dll).
    /// </summary>
    /// <remarks>
    /// Все функции, кроме CryptFindOIDInfo, сообщают об ошибке через GetLastError, поэтому
    /// объявлены с SetLastError = true.
    /// </remarks>
    internal static class Api
    {
        #region Константы

        /// <summary>
        /// Кодирование ASN.1 сертификатов X.509.
        /// </summary>
        public const int X509_ASN_ENCODING = 0x00000001;

        /// <summary>
        /// Кодирование ASN.1 сообщений PKCS #7.
        /// </summary>
        public const int PKCS_7_ASN_ENCODING = 0x00010000;

        /// <summary>
        /// Больше нет элементов для перечисления.
        /// </summary>
        public const int ERROR_NO_MORE_ITEMS = 259;
        #endregion

        #region Структуры

        /// <summary>
        /// CRYPT_DATA_BLOB, CRYPT_INTEGER_BLOB, CRYPT_OBJID_BLOB и т. п.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_BLOB
        {
            /// <summary>
            /// Byte count first, then the pointer, as in the native DWORD/BYTE* pair. The struct
            /// does not own the bytes that pbData points to.
            /// </summary>
            public int cbData;
            public IntPtr pbData;
        }

        /// <summary>
        /// Битовая строка.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_BIT_BLOB
        {
            public int cbData;
            public IntPtr pbData;
            /// <summary>
            /// Number of padding bits in the last byte, 0..7, which is the same value that
            /// BitString.UnusedBits reports.
            /// </summary>
            public int cUnusedBits;
        }

        /// <summary>
        /// Идентификатор алгоритма.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_ALGORITHM_IDENTIFIER
        {
            /// <summary>
            /// The native field is an ANSI string holding the dotted OID, so it is marshalled as
            /// LPStr.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszObjId;
            /// <summary>
            /// DER-encoded algorithm parameters. cbData is 0 when the parameters are absent.
            /// </summary>
            public CRYPT_BLOB Parameters;
        }

        /// <summary>
        /// Информация об открытом ключе (SubjectPublicKeyInfo).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CERT_PUBLIC_KEY_INFO
        {
            /// <summary>
            /// CERT_INFO embeds this struct by value, so these two fields fix its size and the
            /// offsets around it.
            /// </summary>
            public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
            public CRYPT_BIT_BLOB PublicKey;
        }

        /// <summary>
        /// Контекст сертификата.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CERT_CONTEXT
        {
            public int dwCertEncodingType;
            /// <summary>
            /// The DER bytes of the certificate. They belong to the context and are valid only
            /// while that context is open.
            /// </summary>
            public IntPtr pbCertEncoded;
            public int cbCertEncoded;
            /// <summary>
            /// Points to the parsed CERT_INFO of the certificate.
            /// </summary>
            public IntPtr pCertInfo;
            public IntPtr hCertStore;
        }

        /// <summary>
        /// Разобранный сертификат; поля после SubjectPublicKeyInfo не объявлены, структура
        /// используется только для вычисления смещения открытого ключа.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CERT_INFO
        {
            /// <summary>
            /// Every field above SubjectPublicKeyInfo must keep its native type and order. A wrong
            /// size here would shift the computed offset of the public key.
            /// </summary>
            public int dwVersion;
            public CRYPT_BLOB SerialNumber;
            public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
            public CRYPT_BLOB Issuer;
            /// <summary>
            /// FILETIME is two 32-bit halves, which gives the 8-byte native layout.
            /// </summary>
            public System.Runtime.InteropServices.ComTypes.FILETIME NotBefore;
            public System.Runtime.InteropServices.ComTypes.FILETIME NotAfter;
            public CRYPT_BLOB Subject;
            public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        }

        /// <summary>
        /// Сведения о ключевом контейнере (свойство CERT_KEY_PROV_INFO_PROP_ID).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CRYPT_KEY_PROV_INFO
        {
            /// <summary>
            /// CharSet.Unicode together with LPWStr reads the container and provider names as
            /// UTF-16 strings.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszContainerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszProvName;
            /// <summary>
            /// The provider type is passed on to CryptAcquireContext together with the container
            /// and provider names.
            /// </summary>
            public int dwProvType;
            public int dwFlags;
            public int cProvParam;
            /// <summary>
            /// Points to cProvParam provider parameters. It is left as a raw pointer and is not
            /// marshalled.
            /// </summary>
            public IntPtr rgProvParam;
            /// <summary>
            /// Either AT_KEYEXCHANGE or AT_SIGNATURE, which selects the key pair in the container.
            /// </summary>
            public int dwKeySpec;
        }

        /// <summary>
        /// Сведения об объектном идентификаторе.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CRYPT_OID_INFO
        {
            /// <summary>
            /// CryptoAPI requires cbSize to hold the size of the structure before registration.
            /// </summary>
            public int cbSize;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pszOID;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pwszName;
            /// <summary>
            /// Selects the OID group, for example the enhanced key usage group that OidRegistrar
            /// registers under.
            /// </summary>
            public int dwGroupId;
            // Объединение dwValue / Algid / dwLength.
            public int Algid;
            public CRYPT_BLOB ExtraInfo;
        }

        /// <summary>
        /// Элемент перечисления PP_ENUMALGS.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PROV_ENUMALGS
        {
            /// <summary>
            /// ALG_ID of one algorithm reported by the PP_ENUMALGS enumeration.
            /// </summary>
            public int aiAlgid;
            public int dwBitLen;
            public int dwNameLen;
            /// <summary>
            /// An inline ANSI buffer of 20 chars, so the struct is 32 bytes: three ints followed by
            /// the name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string szName;
        }

        /// <summary>
        /// Расширенные сведения о версии криптопровайдера КриптоПро (PP_VERSION_EX, 138).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROV_PP_VERSION_EX
        {
            /// <summary>
            /// Three 32-bit ints, 12 bytes in total, which the provider fills through
            /// CryptGetProvParam.
            /// </summary>
            public int PkziBuild;
            public int SkziBuild;
            public int TypeDecimal;
        }

        /// <summary>
        /// PFN_CERT_ENUM_SYSTEM_STORE.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        public delegate bool CertEnumSystemStoreCallback(
            [MarshalAs(UnmanagedType.LPWStr)] string pvSystemStore,
            int dwFlags,
            IntPtr pStoreInfo,
            IntPtr pvReserved,
            IntPtr pvArg);
        #endregion

        #region Advapi32.dll

        /// <summary>
        /// With CharSet.Auto the runtime binds the Unicode CryptAcquireContextW export. A null
        /// pszContainer selects the default container.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptAcquireContext(
            out CryptProvHandle phProv,
            string pszContainer,
            string pszProvider,
            int dwProvType,
            int dwFlags);

        /// <summary>
        /// Uses the two-call length pattern. Enumerated parameters such as PP_ENUMALGS are read one
        /// item per call until the call fails with ERROR_NO_MORE_ITEMS.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CryptGetProvParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetProvParam(
            CryptProvHandle hProv,
            int dwParam,
            UnmanagedBuffer pbData,
            ref int pdwDataLen,
            int dwFlags);

        /// <summary>
        /// The caller supplies pbData as memory that is already marshalled.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CryptSetProvParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetProvParam(
            CryptProvHandle hProv,
            int dwParam,
            IntPtr pbData,
            int dwFlags);

        /// <summary>
        /// Fails, and reports the error through GetLastError, when the container holds no key of
        /// the requested dwKeySpec.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CryptGetUserKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetUserKey(
            CryptProvHandle hProv,
            int dwKeySpec,
            out CryptKeyHandle phUserKey);

        /// <summary>
        /// The upper 16 bits of dwFlags can carry the key length in bits. A value of 0 there takes
        /// the provider's default.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CryptGenKey", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGenKey(
            CryptProvHandle hProv,
            int Algid,
            int dwFlags,
            out CryptKeyHandle phKey);

        [DllImport("Advapi32.dll", EntryPoint = "CryptGetKeyParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptGetKeyParam(
            CryptKeyHandle hKey,
            int dwParam,
            UnmanagedBuffer pbData,
            ref int pdwDataLen,
            int dwFlags);

        [DllImport("Advapi32.dll", EntryPoint = "CryptSetKeyParam", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSetKeyParam(
            CryptKeyHandle hKey,
            int dwParam,
            IntPtr pbData,
            int dwFlags);

        /// <summary>
        /// hKey is used only by keyed hash algorithms. Plain hashes pass an empty key handle.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CryptCreateHash", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptCreateHash(
            CryptProvHandle hProv,
            int Algid,
            CryptKeyHandle hKey,
            int dwFlags,
            out CryptHashHandle phHash);

        /// <summary>
        /// Hashes dwDataLen bytes at pbData, which must stay valid for the duration of the call.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CryptHashData", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptHashData(
            CryptHashHandle hHash,
            IntPtr pbData,
            int dwDataLen,
            int dwFlags);

        /// <summary>
        /// Uses the two-call length pattern. CryptSignHash writes the signature in little-endian
        /// order, so it must be reversed before it is placed in X.509 or CMS structures.
        /// sDescription should be null.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CryptSignHash", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSignHash(
            CryptHashHandle hHash,
            int dwKeySpec,
            string sDescription,
            int dwFlags,
            UnmanagedBuffer pbSignature,
            ref int pdwSigLen);

        /// <summary>
        /// Expects the signature in the same little-endian order that CryptSignHash produces.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "CryptVerifySignature", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptVerifySignature(
            CryptHashHandle hHash,
            IntPtr pbSignature,
            int dwSigLen,
            CryptKeyHandle hPubKey,
            string sDescription,
            int dwFlags);
        #endregion

        #region Crypt32.dll

        /// <summary>
        /// Uses the two-call length pattern. The buffer receives a CERT_PUBLIC_KEY_INFO together
        /// with the bytes that its pointers refer to.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CryptExportPublicKeyInfoEx", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptExportPublicKeyInfoEx(
            CryptProvHandle hCryptProvOrNCryptKey,
            int dwKeySpec,
            int dwCertEncodingType,
            [MarshalAs(UnmanagedType.LPStr)] string pszPublicKeyObjId,
            int dwFlags,
            IntPtr pvAuxInfo,
            UnmanagedBuffer pInfo,
            ref int pcbInfo);

        /// <summary>
        /// An aiKeyAlg of 0 lets CryptoAPI derive the key algorithm from the OID in pInfo.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CryptImportPublicKeyInfoEx", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptImportPublicKeyInfoEx(
            CryptProvHandle hCryptProv,
            int dwCertEncodingType,
            ref CERT_PUBLIC_KEY_INFO pInfo,
            int aiKeyAlg,
            int dwFlags,
            IntPtr pvAuxInfo,
            out CryptKeyHandle phKey);

        /// <summary>
        /// Signs the DER toBeSigned bytes using the given algorithm identifier. It reports the
        /// required signature size through pcbSignature when pbSignature is empty.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CryptSignCertificate", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptSignCertificate(
            CryptProvHandle hCryptProvOrNCryptKey,
            int dwKeySpec,
            int dwCertEncodingType,
            IntPtr pbEncodedToBeSigned,
            int cbEncodedToBeSigned,
            ref CRYPT_ALGORITHM_IDENTIFIER pSignatureAlgorithm,
            IntPtr pvHashAuxInfo,
            UnmanagedBuffer pbSignature,
            ref int pcbSignature);

        /// <summary>
        /// pbEncoded is a whole SIGNED structure (toBeSigned, algorithm, signature), such as a
        /// certificate or a PKCS #10 request.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CryptVerifyCertificateSignature", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptVerifyCertificateSignature(
            CryptProvHandle hCryptProv,
            int dwCertEncodingType,
            IntPtr pbEncoded,
            int cbEncoded,
            ref CERT_PUBLIC_KEY_INFO pPublicKey);

        /// <summary>
        /// DPAPI protection. The system allocates pDataOut.pbData, and the caller must release it
        /// with LocalFree.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CryptProtectData", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptProtectData(
            ref CRYPT_BLOB pDataIn,
            [MarshalAs(UnmanagedType.LPWStr)] string szDataDescr,
            IntPtr pOptionalEntropy,
            IntPtr pvReserved,
            IntPtr pPromptStruct,
            int dwFlags,
            ref CRYPT_BLOB pDataOut);

        /// <summary>
        /// pDataOut.pbData is allocated by the system in the same way as for CryptProtectData and
        /// must be freed with LocalFree.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CryptUnprotectData", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptUnprotectData(
            ref CRYPT_BLOB pDataIn,
            IntPtr ppszDataDescr,
            IntPtr pOptionalEntropy,
            IntPtr pvReserved,
            IntPtr pPromptStruct,
            int dwFlags,
            ref CRYPT_BLOB pDataOut);

        /// <summary>
        /// Because the provider is marshalled as an ANSI string, only providers that have a string
        /// name can be given here. pvPara carries the store name, for example My.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertOpenStore", SetLastError = true)]
        public static extern CertStoreHandle CertOpenStore(
            [MarshalAs(UnmanagedType.LPStr)] string lpszStoreProvider,
            int dwEncodingType,
            CryptProvHandle hCryptProv,
            int dwFlags,
            [MarshalAs(UnmanagedType.LPWStr)] string pvPara);

        /// <summary>
        /// The delegate is called synchronously for each system store, and returning false stops
        /// the enumeration.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertEnumSystemStore", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertEnumSystemStore(
            int dwFlags,
            IntPtr pvSystemStoreLocationPara,
            IntPtr pvArg,
            CertEnumSystemStoreCallback pfnEnum);

        /// <summary>
        /// CryptoAPI frees the context passed as pPrevCertContext. A null result ends the
        /// enumeration.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertEnumCertificatesInStore", SetLastError = true)]
        public static extern CertContextHandle CertEnumCertificatesInStore(
            CertStoreHandle hCertStore,
            CertContextHandle pPrevCertContext);

        /// <summary>
        /// The meaning of pvFindPara depends on dwFindType. As with enumeration, the previous
        /// context passed in is freed by the call.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertFindCertificateInStore", SetLastError = true)]
        public static extern CertContextHandle CertFindCertificateInStore(
            CertStoreHandle hCertStore,
            int dwCertEncodingType,
            int dwFindFlags,
            int dwFindType,
            IntPtr pvFindPara,
            CertContextHandle pPrevCertContext);

        /// <summary>
        /// ppStoreContext receives the context as added to the store, and that context needs its
        /// own release.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertAddCertificateContextToStore", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertAddCertificateContextToStore(
            CertStoreHandle hCertStore,
            CertContextHandle pCertContext,
            int dwAddDisposition,
            ref CertContextHandle ppStoreContext);

        /// <summary>
        /// The context passed in is freed by this call even when the deletion fails.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertDeleteCertificateFromStore", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertDeleteCertificateFromStore(
            CertContextHandle pCertContext);

        /// <summary>
        /// Creates a standalone context from DER bytes. Encoding types are usually
        /// X509_ASN_ENCODING combined with PKCS_7_ASN_ENCODING, that is 0x00010001.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertCreateCertificateContext", SetLastError = true)]
        public static extern CertContextHandle CertCreateCertificateContext(
            int dwCertEncodingType,
            byte[] pbCertEncoded,
            int cbCertEncoded);

        /// <summary>
        /// Writes the key container link to the certificate. This is the property that CmsForge
        /// later reads back with CertGetCertificateContextProperty.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertSetCertificateContextProperty", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertSetCertificateContextProperty(
            CertContextHandle pCertContext,
            int dwPropId,
            int dwFlags,
            ref CRYPT_KEY_PROV_INFO pvData);

        /// <summary>
        /// CmsForge calls this twice: first with UnmanagedBuffer.Zero to learn the size, then with
        /// a buffer of exactly that size.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertGetCertificateContextProperty", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertGetCertificateContextProperty(
            CertContextHandle pCertContext,
            int dwPropId,
            UnmanagedBuffer pvData,
            ref int pcbData);

        /// <summary>
        /// Returns true only when both CERT_PUBLIC_KEY_INFO structures encode the same key.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CertComparePublicKeyInfo")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CertComparePublicKeyInfo(
            int dwCertEncodingType,
            IntPtr pPublicKey1,
            UnmanagedBuffer pPublicKey2);

        /// <summary>
        /// Returns a pointer into a table that CryptoAPI owns, which must not be freed, or
        /// IntPtr.Zero when the key is not found. A dwGroupId of 0 searches all groups.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CryptFindOIDInfo")]
        public static extern IntPtr CryptFindOIDInfo(
            int dwKeyType,
            IntPtr pvKey,
            int dwGroupId);

        /// <summary>
        /// Writes the OID information to the local machine registry, so it needs write access
        /// there.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CryptRegisterOIDInfo", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptRegisterOIDInfo(
            ref CRYPT_OID_INFO pInfo,
            int dwFlags);

        /// <summary>
        /// The entry to remove is identified by pszOID together with dwGroupId.
        /// </summary>
        [DllImport("Crypt32.dll", EntryPoint = "CryptUnregisterOIDInfo", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptUnregisterOIDInfo(
            ref CRYPT_OID_INFO pInfo);
        #endregion
    }
}
