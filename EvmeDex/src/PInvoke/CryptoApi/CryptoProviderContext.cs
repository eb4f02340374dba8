namespace EvmeDex.PInvoke.CryptoApi
{
    using System;

    /// <summary>
    /// Криптографический контекст поставщика услуг шифрования.
    /// </summary>
    public sealed class CryptoProviderContext : CryptoContext
    {
        /// <summary>
        /// Младшая версия.
        /// </summary>
        private int minorVersion_;

        /// <summary>
        /// Старшая версия.
        /// </summary>
        private int majorVersion_;

        /// <summary>
        /// Сборка.
        /// </summary>
        private int? build_;

        /// <summary>
        /// Параметры версии криптопровайдера ЭПКИ.
        /// </summary>
        private Api.PROV_PP_VERSION_EX? versionEx_;

        /// <summary>
        /// Проверка наличия регистрации указанного поставщика услуг шифрования в системе.
        /// </summary>
        /// <param name="csp">
        /// Поставщик услуг шифрования, наличие регистрации которого нужно проверить.
        /// </param>
        /// <returns>
        /// <c>true</c>, в случае наличия регистрации поставщика услуг шифрования, заданного параметром <paramref name="csp"/>
        /// в системе, иначе — <c>false</c>.
        /// </returns>
        public static bool IsCryptoProviderRegistered(Csp csp)
        {
            // Получение криптографического контекста проверки. У него не нужно получать дескриптор,
            // т.к. в данном случае нужен только результат выполнения операции.
            CryptProvHandle hProv;
            // Only success or the error code matters, and the handle returned here is never used
            // again.
            if (!Api.CryptAcquireContext(out hProv, null, csp.Name, csp.Type, unchecked((int)0xF0000000) /*CRYPT_VERIFYCONTEXT*/)) {
                int errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                // Only this code means the provider is not registered; any other failure is
                // thrown.
                if (errorCode == unchecked((int)0x80090019) /*NTE_KEYSET_NOT_DEF*/) {
                    return false;
                }
                throw new CryptoApiException(errorCode,
                    String.Format("Не удалось получить криптографический контекст для провайдера {0}.", csp));
            }
            return true;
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
        public CryptoProviderContext(Csp csp, KeysetType keysetType)
            : base(csp, keysetType)
        {
        }

        /// <summary>
        /// Инициализация полей класса, необходимых для выполнения проверки версии,
        /// таких как <c>majorVersion_</c>, <c>minorVersion_</c>, <c>build_</c>.
        /// </summary>
        /// <exception cref="CryptoApiException">
        /// Не удалось определить версию криптопровайдера.
        /// </exception>
        private void InitVersionInfo()
        {
            // A zero major version is read as "not loaded yet", so a provider that reports major
            // version 0 is queried again on every call.
            if (majorVersion_ > 0) {
                return;
            }

            int versionSize = 0x00000004;
            using (UnmanagedBuffer versionBuffer = new UnmanagedBuffer(versionSize)) {
                if (!Api.CryptGetProvParam(Handle, 5 /*PP_VERSION*/, versionBuffer, ref versionSize, 0)) {
                    throw new CryptoApiException(System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                        "Не удалось определить версию криптопровайдера.");
                }

                byte[] versionTemp = versionBuffer.MarshalToByteArray(versionSize);
                // PP_VERSION returns the minor version in the low byte and the major version in
                // the next one; for example, bytes 0x06 0x03 give 3.6.
                minorVersion_ = versionTemp[0];
                majorVersion_ = versionTemp[1];

                // Flag 32 requests the build as a second query, and any failure here is ignored,
                // so the build stays null.
                if (Api.CryptGetProvParam(Handle, 5 /*PP_VERSION*/, versionBuffer, ref versionSize, 32)) {
                    int buildTemp = versionBuffer.MarshalToInt32();
                    // The top five nibbles are read as decimal digits; for example, 0x12345000
                    // gives 12345.
                    build_ = ((buildTemp >> 28) & 0x0F) * 10000
                        + ((buildTemp >> 24) & 0x0F) * 1000
                        + ((buildTemp >> 20) & 0x0F) * 100
                        + ((buildTemp >> 16) & 0x0F) * 10
                        + ((buildTemp >> 12) & 0x0F);
                }
            }

            int versionExSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(Api.PROV_PP_VERSION_EX));
            using (UnmanagedBuffer versionBuffer = new UnmanagedBuffer(versionExSize)) {
                // Parameter 138 is optional, and when the query fails versionEx_ stays null.
                if (Api.CryptGetProvParam(Handle, 138, versionBuffer, ref versionExSize, 0)) {
                    versionEx_ = (Api.PROV_PP_VERSION_EX)versionBuffer.MarshalToStructure(typeof(Api.PROV_PP_VERSION_EX));
                }
            }
        }

        #region Свойства
        /// <summary>
        /// Версия криптопровайдера.
        /// </summary>
        public Version Version
        {
            get
            {
                DisposedGuard();
                InitVersionInfo();

                Version result = new Version(majorVersion_, minorVersion_);
                if (build_ != null) {
                    result = new Version(majorVersion_, minorVersion_, (int)build_);
                }
                if (versionEx_ != null) {
                    // When the extended structure is present, its build takes precedence over the
                    // build from PP_VERSION.
                    result = new Version(majorVersion_, minorVersion_, versionEx_.Value.SkziBuild);
                }
                return result;
            }
        }

        /// <summary>
        /// Подробное описание параметров версии криптопровайдера. Используется для получения версии ПК ЭПКИ, которая
        /// определяется неоднозначно.
        /// </summary>
        public string VersionDetails
        {
            get
            {
                DisposedGuard();
                InitVersionInfo();

                string pkzictrBuild = String.Empty;
                // The Pkzi build is only shown for versions 3.6 and later that also have the
                // extended data.
                if (versionEx_ != null && Version >= new Version(3, 6)) {
                    pkzictrBuild = new Version(majorVersion_, minorVersion_, versionEx_.Value.PkziBuild).ToString();
                }

                string csprBuild = Version.ToString();
                if (!String.IsNullOrEmpty(pkzictrBuild)) {
                    return String.Format("{0} ({1})", pkzictrBuild, csprBuild);
                }
                return csprBuild;
            }
        }
        #endregion
    }
}
