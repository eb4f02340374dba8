/*
 * Imports an ASN.1 public key into a CryptoAPI provider and wraps the resulting key handle
 * together with the provider and the original key description. ImportPublicKey builds a
 * CERT_PUBLIC_KEY_INFO whose pointers refer to pinned managed arrays. It calls
 * CryptImportPublicKeyInfoEx and hands the returned CryptKeyHandle to the private constructor. The
 * kept PublicKey lets verification code rebuild the same structure later, and both properties
 * throw once the context is disposed.
 */
using System;
using System.Runtime.InteropServices;
using EvmeDex.Asn1;

namespace EvmeDex.PInvoke.CryptoApi
{
    public sealed class PublicKeyContext : KeyContext
    {
        public static PublicKeyContext ImportPublicKey(CryptoProviderContext cryptoProvider, PublicKey publicKey)
        {
            byte[] encodedPublicKeyValue = publicKey.Value.Bytes;
            byte[] encodedPublicKeyParameters = publicKey.Algorithm.ParamsDerEncoding;

            // Both arrays stay pinned until these using blocks end, which is after the native call
            // has read the structure. Unpinned arrays could be moved by the garbage collector
            // while CryptoAPI holds their addresses.
            using (var pinnedPublicKeyValue = new PinnedHandle(encodedPublicKeyValue))
            using (var pinnedPublicKeyParameters = new PinnedHandle(encodedPublicKeyParameters))
            {
                var certPublicKeyInfo = new Api.CERT_PUBLIC_KEY_INFO();

                var cryptAlgorithmIdentifier = new Api.CRYPT_ALGORITHM_IDENTIFIER();
                cryptAlgorithmIdentifier.pszObjId = publicKey.Algorithm.Oid.Value;
                var cryptBlob = new Api.CRYPT_BLOB();
                // An algorithm without parameters has a null encoding; the blob then gets length 0
                // and a null pointer, and the pinned handle's Address is never read.
                cryptBlob.cbData = encodedPublicKeyParameters == null ? 0 : encodedPublicKeyParameters.Length;
                cryptBlob.pbData = encodedPublicKeyParameters == null ? IntPtr.Zero : pinnedPublicKeyParameters.Address;
                cryptAlgorithmIdentifier.Parameters = cryptBlob;
                certPublicKeyInfo.Algorithm = cryptAlgorithmIdentifier;

                var cryptBitBlob = new Api.CRYPT_BIT_BLOB();
                cryptBitBlob.cbData = encodedPublicKeyValue.Length;
                cryptBitBlob.pbData = pinnedPublicKeyValue.Address;
                // Carries over how many trailing bits of the last byte are unused, since a bit
                // string need not fill whole bytes.
                cryptBitBlob.cUnusedBits = publicKey.Value.UnusedBits;
                certPublicKeyInfo.PublicKey = cryptBitBlob;

                // The key is imported under the provider's exchange-key algorithm id.
                int exchangePublicKeyAlgorithmId = cryptoProvider.Csp.ExchangePublicKeyAlgorithmId;
                CryptKeyHandle publicKeyHandle;
                if (!Api.CryptImportPublicKeyInfoEx(
                        cryptoProvider.Handle,
                        Api.X509_ASN_ENCODING | Api.PKCS_7_ASN_ENCODING,
                        ref certPublicKeyInfo,
                        exchangePublicKeyAlgorithmId,
                        0,
                        IntPtr.Zero,
                        out publicKeyHandle))
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    throw new CryptoApiException(errorCode, "Не удалось импортировать открытый ключ.");
                }

                return new PublicKeyContext(publicKeyHandle, cryptoProvider, publicKey);
            }
        }

        private readonly PublicKey publicKeyInfo_;

        private PublicKeyContext(CryptKeyHandle handle, CryptoProviderContext cryptoProvider, PublicKey publicKeyInfo) :
            base(handle, cryptoProvider)
        {
            publicKeyInfo_ = publicKeyInfo;
        }

        public CryptoProviderContext CryptoProvider
        {
            get
            {
                DisposedGuard();
                // The cast holds because the only constructor receives a CryptoProviderContext.
                return (CryptoProviderContext) cryptoContext_;
            }
        }

        public override PublicKey PublicKeyInfo
        {
            get
            {
                DisposedGuard();
                return publicKeyInfo_;
            }
        }
    }
}
