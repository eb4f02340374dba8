/*
 * Gives each OID category a fixed integer for native CryptoAPI group identifiers, so values must
 * not be renumbered.
 */
using System.Security.Cryptography;

namespace EvmeDex.PInvoke.CryptoApi {
    /// <summary>
    /// Enumeration of the OID categories.
    /// 
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa381396(v=vs.85).aspx
    /// </summary>
    public enum OidCategory {

        /// <summary>
        /// Zero restricts no category, matching every group.
        /// </summary>
        Any = 0,
        HashAlgorithm = 1,
        EncryptionAlgorithm = 2,
        PublicKeyAlgorithm = 3,
        SignatureAlgorithm = 4,
        RdnAttribute = 5,
        ExtensionOrAttribute = 6,
        EnhancedKeyUsage = 7,
        Policy = 8,
        Template = 9
    }
}
