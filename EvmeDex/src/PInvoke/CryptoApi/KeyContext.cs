/*
 * Abstract base pairing a CryptoAPI key handle with the provider context it came from. Subclasses
 * supply the public key. Handle and context are returned only after a disposal check. Two integer
 * key parameters are read with CryptGetKeyParam into a four-byte unmanaged buffer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EvmeDex.PInvoke.CryptoApi
{
    public abstract class KeyContext : WinApiDisposable
    {
        private const int KP_ALGID = 7;
        private const int KP_KEYLEN = 9;

        /// <summary>
        /// Subclasses read this directly, skipping the disposal check that the CryptoContext
        /// property applies, and cast it to their own context type.
        /// </summary>
        protected readonly CryptoContext cryptoContext_;

        public abstract Asn1.PublicKey PublicKeyInfo { get; }

        protected KeyContext(CryptKeyHandle handle, CryptoContext cryptoContext)
            : base(handle)
        {
            cryptoContext_ = cryptoContext;
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        public CryptKeyHandle Handle
        {
            get
            {
                DisposedGuard();
                // handle_ is held by the WinApiDisposable base; it is cast back to the key-handle
                // type given to the constructor.
                return (CryptKeyHandle)handle_;
            }
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        public CryptoContext CryptoContext
        {
            get
            {
                DisposedGuard();
                return cryptoContext_;
            }
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось определить идентификатор алгоритма ключа.</exception>
        public int KeyAlgorithmId
        {
            get
            {
                DisposedGuard();

                // Both parameters are DWORDs, so a fixed four-byte buffer is used without a size
                // query. dataBufferSize serves as both capacity and output length.
                int dataBufferSize = sizeof(int);
                using (var dataBuffer = new UnmanagedBuffer(dataBufferSize))
                {
                    if (!Api.CryptGetKeyParam( /*hKey:*/ Handle,
                                         /*dwParam:*/ KP_ALGID,
                                         /*pvData:*/ dataBuffer,
                                         /*pdwDataLen:*/ ref dataBufferSize,
                                         /*dwFlags:*/ 0))
                        throw new CryptoApiException(Marshal.GetLastWin32Error(),
                            "Не удалось определить идентификатор алгоритма ключа.");
                    // The first four bytes are read as the algorithm id.
                    return dataBuffer.MarshalToInt32();
                }
            }
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось определить длину ключа.</exception>
        public int KeyLength
        {
            get
            {
                DisposedGuard();

                // Same fixed four-byte read as KeyAlgorithmId, with KP_KEYLEN.
                int dataBufferSize = sizeof (int);
                using (var dataBuffer = new UnmanagedBuffer(dataBufferSize))
                {
                    if (!Api.CryptGetKeyParam( /*hKey:*/ Handle,
                                         /*dwParam:*/ KP_KEYLEN,
                                         /*pvData:*/ dataBuffer,
                                         /*pdwDataLen:*/ ref dataBufferSize,
                                         /*dwFlags:*/ 0))
                        throw new CryptoApiException(Marshal.GetLastWin32Error(),
                            "Не удалось определить длину ключа.");
                    return dataBuffer.MarshalToInt32();
                }
            }
        }
    }
}
