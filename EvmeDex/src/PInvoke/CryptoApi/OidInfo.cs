/*
 * Read-only view over a copied CRYPT_OID_INFO record, exposing its group, OID string, name,
 * algorithm id and extra data.
 */
using System;
using System.Runtime.InteropServices;

namespace EvmeDex.PInvoke.CryptoApi
{
    public class OidInfo
    {
        private Api.CRYPT_OID_INFO oidInfo_;

        internal OidInfo(Api.CRYPT_OID_INFO oidInfo)
        {
            oidInfo_ = oidInfo;
        }

        public OidCategory Category
        {
            get { return (OidCategory) oidInfo_.dwGroupId; }
        }

        public string Value
        {
            get { return oidInfo_.pszOID; }
        }

        public string Name
        {
            get { return oidInfo_.pwszName; }
        }

        public int AlgorithmId
        {
            get { return oidInfo_.Algid; }
        }

        /// <exception cref="InvalidOperationException">
        /// Поле ExtraInfo структуры CRYPT_OID_INFO содержит нецелое число элементов типа DWORD.
        /// </exception>
        public int[] ExtraInfo
        {
            get
            {
                // ExtraInfo must hold whole four-byte values. For example, cbData 8 gives two
                // ints, cbData 6 throws, and cbData 0 returns an empty array without reading
                // pbData.
                if (oidInfo_.ExtraInfo.cbData % 4 != 0)
                    throw new InvalidOperationException("Поле ExtraInfo структуры CRYPT_OID_INFO содержит нецелое число элементов типа DWORD.");

                int dwordCount = oidInfo_.ExtraInfo.cbData / 4;
                int[] result = new int[dwordCount];
                if (dwordCount > 0)
                    Marshal.Copy(oidInfo_.ExtraInfo.pbData, result, 0, dwordCount);
                return result;
            }
        }
    }
}
