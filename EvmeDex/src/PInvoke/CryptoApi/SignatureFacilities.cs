/*
 * Creates and checks signatures through CryptoAPI in two forms: over raw data via a hash object,
 * and over DER-encoded signed content via CryptSignCertificate and
 * CryptVerifyCertificateSignature. Signatures leave and enter this code with their bytes in the
 * reverse of CryptoAPI's little-endian order. The certificate and request checks open a provider
 * for the current user and import the public key. They verify the signature both ways and once
 * more through Helpers.Signaturer, and SelfCheck turns any disagreement into an exception. A bad
 * signature yields false; any other CryptoAPI failure throws.
 */
using System;
using System.Runtime.InteropServices;
using EvmeDex.Asn1;
using Certificate = EvmeDex.Asn1.Certificate;

namespace EvmeDex.PInvoke.CryptoApi
{
    public static class SignatureFacilities
    {
        public static byte[] CreateSignature(byte[] data, KeyPair privateKey)
        {
            // The hash is created on the private key's container, so CryptSignHash signs with a
            // key from that container.
            using (var hash = new Hash(privateKey.KeyContainer))
            {
                hash.HashData(data);
                int signatureSize = 0;
                // The first call passes an empty buffer and only learns the signature length into
                // signatureSize.
                if (!Api.CryptSignHash(hash.Handle, unchecked((int) privateKey.KeySpec), null, 0, UnmanagedBuffer.Zero,
                                       ref signatureSize))
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    // This one error code from the length query is raised as
                    // WrongPinCodeCryptoApiException, whose message adds a note about the pin; any
                    // other code gives a plain CryptoApiException.
                    if (errorCode == unchecked((int) 0x80090016))
                    {
                        throw new WrongPinCodeCryptoApiException(errorCode, 
                            "Не удалось определить размер буфера для подписи хеша.");
                    }
                    throw new CryptoApiException(errorCode, "Не удалось определить размер буфера для подписи хеша.");
                }

                using (var signatureBuffer = new UnmanagedBuffer(signatureSize))
                {
                    if (!Api.CryptSignHash(hash.Handle, unchecked((int) privateKey.KeySpec), null, 0, signatureBuffer,
                                           ref signatureSize))
                    {
                        throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось подписать хеш.");
                    }

                    // Only signatureSize bytes are copied, as reported by the second call.
                    byte[] signature = signatureBuffer.MarshalToByteArray(signatureSize);
                    // CryptoAPI returns the signature little-endian; reversing gives the opposite
                    // byte order, which VerifySignature undoes before verifying.
                    Array.Reverse(signature);
                    return signature;
                }
            }
        }

        public static bool VerifySignature(byte[] data, byte[] signature, KeyContext publicKey)
        {
            using (var hash = new Hash(publicKey.CryptoContext))
            {
                hash.HashData(data);
                // Reverses a copy, so the caller's array is left unchanged.
                var reversedSignature = (byte[]) signature.Clone();
                Array.Reverse(reversedSignature);
                using (var pinnedSignature = new PinnedHandle(reversedSignature))
                {
                    if (!Api.CryptVerifySignature(hash.Handle, pinnedSignature.Address, signature.Length,
                                                  publicKey.Handle, null, 0))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        // A signature that simply does not match is a normal false result;
                        // anything else means the check itself failed, and it throws.
                        if (errorCode == unchecked((int) 0x80090006 /* NTE_BAD_SIGNATURE */))
                        {
                            return false;
                        }
                        throw new CryptoApiException(errorCode, "Не удалось проверить подпись.");
                    }
                }

                return true;
            }
        }

        public static byte[] CreateSignatureForDerEncodedData(byte[] data, KeyPair privateKey)
        {
            using (var pinnedData = new PinnedHandle(data))
            {
                var algorithm = new Api.CRYPT_ALGORITHM_IDENTIFIER();
                // Signs with the signature algorithm of the provider behind the private key, with
                // no algorithm parameters.
                algorithm.pszObjId = privateKey.CryptoContext.Csp.SignatureAlgorithmOid.Value;

                var algorithmParameters = new Api.CRYPT_BLOB();
                algorithmParameters.cbData = 0;
                algorithmParameters.pbData = IntPtr.Zero;
                algorithm.Parameters = algorithmParameters;

                const int encodingType = Api.X509_ASN_ENCODING | Api.PKCS_7_ASN_ENCODING;
                int signatureSize = 0;
                var keySpec = (int) privateKey.KeySpec;
                CryptProvHandle providerHandle = privateKey.KeyContainer.Handle;
                // data must already be the DER encoding of the content to be signed. As with
                // CryptSignHash, the first call with an empty buffer only reports the needed size.
                if (!Api.CryptSignCertificate(providerHandle, keySpec, encodingType, pinnedData.Address, data.Length,
                                              ref algorithm, IntPtr.Zero, UnmanagedBuffer.Zero, ref signatureSize))
                {
                    throw new CryptoApiException(Marshal.GetLastWin32Error(),
                                                 "Не удалось определить размер буфера для подписи.");
                }

                using (var signatureBuffer = new UnmanagedBuffer(signatureSize))
                {
                    if (!Api.CryptSignCertificate(providerHandle, keySpec, encodingType, pinnedData.Address,
                                                  data.Length, ref algorithm, IntPtr.Zero, signatureBuffer,
                                                  ref signatureSize))
                    {
                        throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось сформировать подпись.");
                    }

                    var signature = signatureBuffer.MarshalToByteArray(signatureSize);
                    Array.Reverse(signature);
                    return signature;
                }
            }
        }

        public static bool VerifySignatureForDerEncodedData(byte[] signedData, KeyContext publicKey)
        {
            // The verifying key is rebuilt from PublicKeyInfo into a CERT_PUBLIC_KEY_INFO the same
            // way ImportPublicKey does, with the same pinning and null-parameter handling.
            byte[] encodedPublicKeyValue = publicKey.PublicKeyInfo.Value.Bytes;
            byte[] encodedPublicKeyParameters = publicKey.PublicKeyInfo.Algorithm.ParamsDerEncoding;
            using (var pinnedPublicKeyValue = new PinnedHandle(encodedPublicKeyValue))
            using (var pinnedPublicKeyParameters = new PinnedHandle(encodedPublicKeyParameters))
            {
                var certPublicKeyInfo = new Api.CERT_PUBLIC_KEY_INFO();

                var cryptAlgorithmIdentifier = new Api.CRYPT_ALGORITHM_IDENTIFIER();
                cryptAlgorithmIdentifier.pszObjId = publicKey.PublicKeyInfo.Algorithm.Oid.Value;
                var cryptBlob = new Api.CRYPT_BLOB();
                cryptBlob.cbData = encodedPublicKeyParameters == null ? 0 : encodedPublicKeyParameters.Length;
                cryptBlob.pbData = encodedPublicKeyParameters == null ? IntPtr.Zero : pinnedPublicKeyParameters.Address;
                cryptAlgorithmIdentifier.Parameters = cryptBlob;
                certPublicKeyInfo.Algorithm = cryptAlgorithmIdentifier;

                var cryptBitBlob = new Api.CRYPT_BIT_BLOB();
                cryptBitBlob.cbData = encodedPublicKeyValue.Length;
                cryptBitBlob.pbData = pinnedPublicKeyValue.Address;
                cryptBitBlob.cUnusedBits = publicKey.PublicKeyInfo.Value.UnusedBits;
                certPublicKeyInfo.PublicKey = cryptBitBlob;

                const int encodingType = Api.X509_ASN_ENCODING | Api.PKCS_7_ASN_ENCODING;
                using (var pinnedSignedData = new PinnedHandle(signedData))
                {
                    // signedData is the full DER encoding of content, algorithm and signature, and
                    // CryptVerifyCertificateSignature checks it against the key built above.
                    if (!Api.CryptVerifyCertificateSignature(publicKey.CryptoContext.Handle, encodingType,
                                                             pinnedSignedData.Address, signedData.Length,
                                                             ref certPublicKeyInfo))
                    {
                        int errorCode = Marshal.GetLastWin32Error();
                        if (errorCode == unchecked((int) 0x80090006 /* NTE_BAD_SIGNATURE */))
                        {
                            return false;
                        }
                        throw new CryptoApiException(errorCode, "Не удалось проверить подпись.");
                    }
                }

                return true;
            }
        }

        internal static bool VerifySignatureForDerEncodedData(byte[] data, byte[] signature, KeyContext publicKey)
        {
            // Wraps raw data and signature into a SignedContentInfo labelled with the provider's
            // signature algorithm, so the DER-based check can be used on them.
            var signatureAlgorithm = new Algorithm(publicKey.CryptoContext.Csp.SignatureAlgorithmOid);
            var signedData = new SignedContentInfo(data, signatureAlgorithm, new BitString(signature));
            return VerifySignatureForDerEncodedData(signedData.DerEncoding, publicKey);
        }

        public static bool VerifySignature(Certificate certificate, PublicKey publicKey)
        {
            // The provider is chosen from the certificate's signature algorithm OID, and the
            // imported public key lives only as long as these using blocks.
            Csp csp = Csp.GetSuitableCsp(certificate.Signature.Algorithm.Oid);
            using (var cryptoProvider = new CryptoProviderContext(csp, KeysetType.CurrentUser))
            using (PublicKeyContext publicKeyContext = PublicKeyContext.ImportPublicKey(cryptoProvider, publicKey))
            {
                bool primaryResult = VerifySignatureImpl(
                    new SignedContentInfo(certificate.DerEncoding), publicKeyContext);
                // The result from Helpers.Signaturer must match the CryptoAPI result, or SelfCheck
                // throws.
                bool secondaryResult = Helpers.Signaturer.VerifySignature(certificate, publicKey);
                return SelfCheck(primaryResult, secondaryResult);
            }
        }

        public static bool VerifySignature(CertificateRequest request)
        {
            // This follows the same flow as the certificate overload, but the key is taken from
            // the request itself, so the request is checked against its own public key.
            Csp csp = Csp.GetSuitableCsp(request.Signature.Algorithm.Oid);
            using (var cryptoProvider = new CryptoProviderContext(csp, KeysetType.CurrentUser))
            using (PublicKeyContext publicKeyContext = PublicKeyContext.ImportPublicKey(cryptoProvider,
                request.PublicKey))
            {
                bool primaryResult = VerifySignatureImpl(
                    new SignedContentInfo(request.DerEncoding), publicKeyContext);
                bool secondaryResult = Helpers.Signaturer.VerifySignature(request);
                return SelfCheck(primaryResult, secondaryResult);
            }
        }

        private static bool VerifySignatureImpl(SignedContentInfo signedData, PublicKeyContext publicKey)
        {
            // The signature bytes from the DER bit string are passed straight to VerifySignature,
            // which reverses them into CryptoAPI order.
            bool primaryResult = VerifySignature(signedData.Content, signedData.Signature.Bytes, publicKey);
            bool secondaryResult = VerifySignatureForDerEncodedData(signedData.DerEncoding, publicKey);
            return SelfCheck(primaryResult, secondaryResult);
        }

        /// <summary>
        /// Example: true and true gives true, and false and false gives false, while true and false
        /// throws SelfCheckFailureException.
        /// </summary>
        private static bool SelfCheck(bool res1, bool res2)
        {
            if (res1 != res2)
            {
                throw new SelfCheckFailureException("Результаты проверки ЭЦП разными способами не совпадают.");
            }

            return res1;
        }
    }
}
