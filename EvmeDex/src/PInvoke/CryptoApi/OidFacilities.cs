/*
 * Registers, unregisters and looks up CryptoAPI object-identifier records. Registration fills a
 * CRYPT_OID_INFO with its own size, the OID string, its name and the group id. The three Find
 * overloads search by algorithm id, by a hash and public-key algorithm id pair, or by OID string.
 * Each passes its search key by address to CryptFindOIDInfo, then either copies the matching
 * record into an OidInfo or returns null when nothing matched.
 */
using System;
using System.Runtime.InteropServices;

namespace EvmeDex.PInvoke.CryptoApi
{
    public static class OidFacilities
    {
        /// <summary>
        /// Key type meaning the search key is a pair of algorithm ids; it is used only with the
        /// signature-algorithm group.
        /// </summary>
        private const int CRYPT_OID_INFO_ALGID_SET_KEY = 4;
        private const int CRYPT_SIGN_ALG_OID_GROUP_ID = 4;

        /// <exception cref="CryptoApiException">Не удалось зарегистрировать объектный идентификатор.</exception>
        public static void RegisterOid(Oid oid, OidCategory oidCategory)
        {
            // cbSize must hold the structure's marshalled size, because CryptoAPI reads the record
            // according to that size.
            var oidInfo = new Api.CRYPT_OID_INFO
            {
                cbSize = Marshal.SizeOf(typeof(Api.CRYPT_OID_INFO)),
                pszOID = oid.Value,
                pwszName = oid.Name,
                dwGroupId = (int)oidCategory
            };

            // Called with flags 0.
            if (!Api.CryptRegisterOIDInfo(ref oidInfo, 0))
                throw new CryptoApiException(Marshal.GetLastWin32Error(),
                    String.Format("Не удалось зарегистрировать объектный идентификатор {0} категории {1}.", oid.Value, oidCategory));
        }

        /// <exception cref="CryptoApiException">Не удалось дерегистрировать объектный идентификатор.</exception>
        public static void UnregisterOid(Oid oid, OidCategory oidCategory)
        {
            // Unregistration identifies the record by OID and group only, so no name is set.
            var oidInfo = new Api.CRYPT_OID_INFO
            {
                cbSize = Marshal.SizeOf(typeof(Api.CRYPT_OID_INFO)),
                pszOID = oid.Value,
                dwGroupId = (int)oidCategory
            };

            if (!Api.CryptUnregisterOIDInfo(ref oidInfo))
            {
                throw new CryptoApiException(Marshal.GetLastWin32Error(),
                    String.Format("Не удалось дерегистрировать объектный идентификатор {0} категории {1}.", oid.Value, oidCategory));
            }
        }

        /// <exception cref="CryptoApiException">Не удалось определить информацию об объектном идентификаторе.</exception>
        public static OidInfo Find(int algId, OidCategory oidCategory)
        {
            // The id is passed by address, so it stays wrapped until CreateInstance has copied the
            // result.
            using (var algIdHandle = new PinnedHandle(algId))
            {
                IntPtr pOidInfo = Api.CryptFindOIDInfo(
                    /*dwKeyType:*/ Csp.CRYPT_OID_INFO_ALGID_KEY,
                    /*pvKey:*/ algIdHandle.Address,
                    /*dwGroupId:*/ (int) oidCategory);
                return CreateInstance(pOidInfo);
            }
        }

        /// <exception cref="CryptoApiException">Не удалось определить информацию об объектном идентификаторе.</exception>
        public static OidInfo Find(int hashAlgId, int publicKeyAlgId)
        {
            // Order matters: the hash algorithm id comes first, then the public-key algorithm id,
            // forming the two-int search key.
            int[] keyInfo = {hashAlgId, publicKeyAlgId};
            using (var keyInfoHandle = new PinnedHandle(keyInfo))
            {
                IntPtr pOidInfo = Api.CryptFindOIDInfo(
                    /*dwKeyType:*/ CRYPT_OID_INFO_ALGID_SET_KEY,
                    /*pvKey:*/ keyInfoHandle.Address,
                    /*dwGroupId:*/ CRYPT_SIGN_ALG_OID_GROUP_ID);
                return CreateInstance(pOidInfo);
            }
        }

        /// <exception cref="CryptoApiException">Не удалось определить информацию об объектном идентификаторе.</exception>
        public static OidInfo Find(Oid oid, OidCategory oidCategory)
        {
            // pvKey takes a pointer to an ANSI string, so the OID is copied to unmanaged memory.
            // The finally block frees it even when CreateInstance throws.
            IntPtr pOid = Marshal.StringToHGlobalAnsi(oid.Value);

            try
            {
                IntPtr pOidInfo = Api.CryptFindOIDInfo(
                /*dwKeyType:*/ Csp.CRYPT_OID_INFO_OID_KEY,
                /*pvKey:*/ pOid,
                /*dwGroupId:*/ (int)oidCategory);

                return CreateInstance(pOidInfo);
            }
            finally
            {
                Marshal.FreeHGlobal(pOid);
            }
        }

        private static OidInfo CreateInstance(IntPtr pOidInfo)
        {
            // A zero pointer means no record matched, and this returns null instead of throwing.
            if (pOidInfo == IntPtr.Zero)
                return null;
            // The record is copied into a managed structure. The returned pointer is not freed
            // here.
            var oidInfo = (Api.CRYPT_OID_INFO) Marshal.PtrToStructure(pOidInfo, typeof (Api.CRYPT_OID_INFO));
            return new OidInfo(oidInfo);
        }
    }
}
