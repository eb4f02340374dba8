namespace EvmeDex.PInvoke.CryptoApi
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Контекст хеширования.
    /// </summary>
    public sealed class Hash : WinApiDisposable
    {
        /// <summary>
        /// Конструктор контекста хеширования.
        /// </summary>
        /// <param name="cryptoContext">
        /// Криптографический контекст провайдера шифрования, с которым ассоциирован создаваемый
        /// контекст хеширования.
        /// </param>
        public Hash(CryptoContext cryptoContext)
            : base(CryptHashHandle.Zero)
        {
            CryptHashHandle hHash;
            // The algorithm is always the context provider's default hash; no other ID can be
            // chosen.
            if (!Api.CryptCreateHash(cryptoContext.Handle, cryptoContext.Csp.HashAlgorithmId,
                CryptKeyHandle.Zero, 0, out hHash)) {
                throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось создать контекст хеширования.");
            }

            // The handle is set only after success, so a failed constructor leaves Zero.
            handle_ = hHash;
        }

        #region Свойства

        /// <summary>
        /// Дескриптор контекста хеширования.
        /// </summary>
        public CryptHashHandle Handle
        {
            get
            {
                DisposedGuard();
                return (CryptHashHandle)handle_;
            }
        }
        #endregion

        /// <summary>
        /// Хеширование данных.
        /// </summary>
        /// <param name="data">
        /// Данные, для которых вычисляется хеш.
        /// </param>
        public void HashData(byte[] data)
        {
            DisposedGuard();
            using (PinnedHandle phandle = new PinnedHandle(data)) {
                // Repeated calls add to one running hash; a null data argument fails at
                // data.Length.
                if (!Api.CryptHashData(Handle, phandle.Address, data.Length, 0)) {
                    throw new CryptoApiException(Marshal.GetLastWin32Error(), "Не удалось выполнить хеширование данных.");
                }
            }
        }
    }
}
