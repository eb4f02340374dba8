/*
 * Holds three key-generation options and turns them into the CryptoAPI flag bits that
 * KeyPair.CreateKeyPair ORs with the provider's preferred key length.
 */
namespace EvmeDex.PInvoke.CryptoApi
{
    public struct KeyPairTraits
    {
        /// <summary>
        /// Returns a new value each time with only Exportable set; the default struct has all three
        /// options false.
        /// </summary>
        public static KeyPairTraits ExportableKey
        {
            get
            {
                KeyPairTraits result = new KeyPairTraits();
                result.Exportable = true;
                return result;
            }
        }

        public bool Archivable { get; set; }
        public bool Exportable { get; set; }
        public bool UserProtected { get; set; }

        /// <summary>
        /// Each true option ORs in its flag, so all false gives 0.
        /// </summary>
        internal int GetCryptoApiFlags()
        {
            int result = 0;
            result |= Archivable ? Csp.CRYPT_ARCHIVABLE : 0;
            result |= Exportable ? Csp.CRYPT_EXPORTABLE : 0;
            result |= UserProtected ? Csp.CRYPT_USER_PROTECTED : 0;
            return result;
        }
    }
}
