namespace EvmeDex.PInvoke.CryptoApi
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Криптографический контекст поставщика услуг шифрования.
    /// </summary>
    public abstract class CryptoContext : WinApiDisposable
    {
        /// <summary>
        /// Поставщик услуг шифрования, с которым ассоциирован контекст.
        /// </summary>
        private readonly Csp csp_;

        /// <summary>
        /// Тип набора ключей (пользователя, системы и т. п.), привязанный к контексту.
        /// </summary>
        private readonly KeysetType keysetType_;

        /// <summary>
        /// Конструктор для создания нового экземпляра контекста на основе готового дескриптора.
        /// </summary>
        /// <param name="csp">
        /// Криптопровайдер, ассоциированный с дескриптором <paramref name="handle"/>.
        /// </param>
        /// <param name="keysetType">
        /// Тип набора ключей, ассоциированный с дескриптором <paramref name="handle"/>.
        /// </param>
        /// <param name="handle">
        /// Дескриптор, на основе которого создаётся новый экземпляр класса.
        /// </param>
        protected CryptoContext(Csp csp, KeysetType keysetType, CryptProvHandle handle)
            : base(handle)
        {
            csp_ = csp;
            keysetType_ = keysetType;
        }

        /// <summary>
        /// Конструктор криптографического контекста для указанного поставщика услуг шифрования и набора ключей.
        /// </summary>
        /// <param name="csp">
        /// Поставщик услуг шифрования, для которого нужно получить криптографический контекст.
        /// </param>
        /// <param name="keysetType">
        /// Тип набора ключей, для которого получается контекст.
        /// </param>
        protected CryptoContext(Csp csp, KeysetType keysetType)
            : base(CryptProvHandle.Zero)
        {
            CryptProvHandle hProv;
            // CRYPT_VERIFYCONTEXT opens the provider with no key container name, and the keyset
            // flags are combined with it by OR.
            if (!Api.CryptAcquireContext(out hProv, null, csp.Name, csp.Type,
                unchecked((int)0xF0000000) /*CRYPT_VERIFYCONTEXT*/ | (int)keysetType)) {
                throw new CryptoApiException(System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                    String.Format("Не удалось получить криптографический контекст криптопровайдера {0}.", csp));
            }

            // The handle is stored only after a successful acquire; on failure, handle_ stays at
            // Zero from the base constructor.
            handle_ = hProv;
            this.csp_ = csp;
            this.keysetType_ = keysetType;
        }

        /// <summary>
        /// Конструктор криптографического контекста для указанного ключевого контейнера.
        /// </summary>
        /// <param name="keyContainer">
        /// Ключевой контейнер, для которого нужно получить криптографический контекст.
        /// </param>
        protected CryptoContext(KeyContainerDescriptor keyContainer)
            : base(CryptProvHandle.Zero)
        {
            if (keyContainer == null) {
                throw new ArgumentNullException("keyContainer");
            }

            string keyContainerName = keyContainer.GetContainerNameForCryptoApi();
            // A missing name would make CryptAcquireContext open the default container, so it is
            // rejected here.
            if (String.IsNullOrEmpty(keyContainerName)) {
                throw new ArgumentException("Имя ключевого контейнера не задано.");
            }

            csp_ = keyContainer.Csp;
            keysetType_ = keyContainer.KeysetType;

            CryptProvHandle hProv;
            // No CRYPT_VERIFYCONTEXT is set, so the named container must already exist.
            if (!Api.CryptAcquireContext(out hProv, keyContainerName, csp_.Name, csp_.Type,
                (int)keysetType_)) {
                throw new CryptoApiException(System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                    String.Format("Не удалось получить криптографический контекст ключевого контейнера {0}.", keyContainerName));
            }

            handle_ = hProv;
        }

        #region Свойства
        /// <summary>
        /// Дескриптор криптографического контекста.
        /// </summary>
        public CryptProvHandle Handle
        {
            get
            {
                DisposedGuard();
                return (CryptProvHandle)handle_;
            }
        }

        /// <summary>
        /// Провайдер шифрования, ассоциированный с данным контекстом.
        /// </summary>
        public Csp Csp
        {
            get
            {
                DisposedGuard();
                return csp_;
            }
        }

        /// <summary>
        /// Тип набора ключей (пользователя, системы и т. п.), ассоциированный с данным контекстом.
        /// </summary>
        public KeysetType KeysetType
        {
            get
            {
                DisposedGuard();

                // The buffer holds one 4-byte DWORD for the keyset type flags.
                int keysetTypeFlags = 0x00000004;
                using (UnmanagedBuffer buffer = new UnmanagedBuffer(keysetTypeFlags)) {
                    if (!Api.CryptGetProvParam(Handle, 27 /*PP_KEYSET_TYPE*/, buffer, ref keysetTypeFlags, 0)) {
                        int resultCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

                        // При ошибке NTE_BAD_TYPE считается, что тип набора ключей
                        // соответствует уже сохранённому (переданному в конструкторе контекста) значению.
                        if (resultCode == unchecked((int)0x8009000A)) {
                            // When the provider cannot report PP_KEYSET_TYPE, the value given at
                            // construction is used.
                            return keysetType_;
                        }
                        throw new CryptoApiException(resultCode, "Не удалось определить KeysetType криптографического контекста.");
                    }

                    return (KeysetType)buffer.MarshalToInt32();
                }
            }
        }
        #endregion

        /// <summary>
        /// Получение списка алгоритмов, поддерживаемых данным поставщиком услуг шифрования.
        /// </summary>
        /// <returns>
        /// Список алгоритмов, поддерживаемых данным поставщиком услуг шифрования.
        /// </returns>
        public int[] GetSupportedAlgorithms()
        {
            DisposedGuard();

            List<int> result = new List<int>();

            int enumAlgsSize = 0;
            // The first call passes no buffer, only to learn the needed size; the same size is
            // then reused for every entry.
            if (!Api.CryptGetProvParam(Handle, 1 /*PP_ENUMALGS*/, UnmanagedBuffer.Zero, ref enumAlgsSize, 1 /*CRYPT_FIRST*/)) {
                int errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                // No algorithms at all gives an empty array rather than an error.
                if (errorCode == Api.ERROR_NO_MORE_ITEMS) {
                    return result.ToArray();
                }
                throw new CryptoApiException(errorCode,
                    "Не удалось определить размер буфера для информации о поддерживаемом алгоритме.");
            }

            using (UnmanagedBuffer enumAlgsBuf = new UnmanagedBuffer(enumAlgsSize)) {
                bool flag = true;
                while (true) {
                    // CRYPT_FIRST (1) is passed only on the first call, which restarts the
                    // enumeration; after that 0 moves to the next entry.
                    if (!Api.CryptGetProvParam(Handle, 1 /*PP_ENUMALGS*/, enumAlgsBuf, ref enumAlgsSize, flag ? 1 : 0)) {
                        int errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                        if (errorCode == Api.ERROR_NO_MORE_ITEMS) {
                            break;
                        }
                        throw new CryptoApiException(errorCode, "Не удалось перечислить поддерживаемые алгоритмы.");
                    }
                    Api.PROV_ENUMALGS enumAlgs = (Api.PROV_ENUMALGS)enumAlgsBuf.MarshalToStructure(typeof(Api.PROV_ENUMALGS));
                    // Only the algorithm ID is kept, and the name and key lengths are discarded.
                    result.Add(enumAlgs.aiAlgid);

                    flag = false;
                }
            }

            return result.ToArray();
        }
    }
}
