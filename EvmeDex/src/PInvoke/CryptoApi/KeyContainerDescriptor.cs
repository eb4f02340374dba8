using System;
using System.Diagnostics.CodeAnalysis;

namespace EvmeDex.PInvoke.CryptoApi
{
    /// <summary>
    /// Names one key container by CSP, keyset type and up to three name forms; at least one name
    /// form must be set.
    /// </summary>
    public class KeyContainerDescriptor
    {
        private const int CRYPT_MACHINE_KEYSET = 0x20;

        public Csp Csp { get; private set; }
        internal KeysetType KeysetType { get; private set; }
        /// <summary>
        /// The key spec is always KeyExchange, except for descriptors built from
        /// CRYPT_KEY_PROV_INFO, where it is taken from the structure.
        /// </summary>
        internal KeySpecType KeySpec { get; private set; }

        public string ShortName { get; internal set; }
        public string UniqueName { get; internal set; }
        public string Fqcn { get; internal set; }


        /// <exception cref="ArgumentNullException"><i>csp</i> равно <b>null</b>.</exception>
        /// <exception cref="ArgumentException">Должно быть задано имя контейнера хотя бы одного типа.</exception>
        public KeyContainerDescriptor([NotNull] Csp csp, string containerName, bool useLocalMachineStore)
            : this(csp, useLocalMachineStore ? KeysetType.LocalMachine : KeysetType.CurrentUser, containerName)
        {
        }

        /// <exception cref="ArgumentNullException"><i>csp</i> равно <b>null</b>.</exception>
        /// <exception cref="ArgumentException">Должно быть задано имя контейнера хотя бы одного типа.</exception>
        public KeyContainerDescriptor([NotNull] Csp csp, KeysetType keysetType, string containerName)
            : this(csp, keysetType, containerName, String.Empty, String.Empty)
        {
        }

        /// <exception cref="ArgumentNullException"><i>csp</i> равно <b>null</b>.</exception>
        /// <exception cref="ArgumentException">Должно быть задано имя контейнера хотя бы одного типа.</exception>
        public KeyContainerDescriptor([NotNull] Csp csp, KeysetType keysetType, string shortName,
                                      string uniqueName, string fqcn)
        {
            if (csp == null)
                throw new ArgumentNullException("csp");
            if (string.IsNullOrEmpty(shortName) && string.IsNullOrEmpty(uniqueName) && string.IsNullOrEmpty(fqcn))
                throw new ArgumentException("Должно быть задано имя контейнера хотя бы одного типа.");

            Csp = csp;
            KeysetType = keysetType;
            KeySpec = KeySpecType.KeyExchange;
            ShortName = shortName ?? String.Empty;
            UniqueName = uniqueName ?? String.Empty;
            Fqcn = fqcn ?? String.Empty;

            // Fills in the missing name forms from the ones given and checks the short name length
            // against the CSP limit.
            FinishNamesInitialization();
        }

        /// <exception cref="ArgumentException">
        /// Криптопровайдер не существует. Числовой тип криптопровайдера содержит недопустимое значение.
        /// Не задано имя ключевого контейнера.
        /// </exception>
        /// <exception cref="PkiStandardException">Имя ключевого контейнера содержит недопустимое значение.</exception>
        /// <exception cref="CryptoApiException">Не удалось получить свойства провайдера из реестра Windows.</exception>
        /// <exception cref="OutOfMemoryException">Недостаточно памяти.</exception>
        /// <exception cref="ArgumentException">Не удалось получить информацию о криптопровайдере.</exception>
        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        internal KeyContainerDescriptor(Api.CRYPT_KEY_PROV_INFO keyProvInfo)
        {
            if (0 == keyProvInfo.dwProvType)
                throw new ArgumentException("Не задан числовой тип криптопровайдера.");
            if (string.IsNullOrEmpty(keyProvInfo.pwszProvName))
                throw new ArgumentException("Не задано имя криптопровайдера.");
            if (string.IsNullOrEmpty(keyProvInfo.pwszContainerName))
                throw new ArgumentException("Не задано имя ключевого контейнера.");

            // Загружаем информацию о криптопровайдере, соответствующую имеющейся в контейнере.
            Csp = Csp.GetSuitableCsp(keyProvInfo.pwszProvName);

            // Only the machine-keyset bit is kept from dwFlags; all other flags map to the
            // current-user keyset (0).
            KeysetType = (KeysetType) ((keyProvInfo.dwFlags & CRYPT_MACHINE_KEYSET) != 0
                                           ? CRYPT_MACHINE_KEYSET
                                           : 0);
            KeySpec = (KeySpecType) keyProvInfo.dwKeySpec;

            ShortName = String.Empty;
            UniqueName = String.Empty;
            Fqcn = String.Empty;

            // Если мы имеем дело с CryptoPro CSP, то пытаемся разбирать имя контейнера.
            if (Csp.SupportsCryptoProKeyContainerNaming)
            {
                // A name starting with \\.\ is an FQCN; any other name with a backslash is a
                // unique name; a name with none is a short name.
                if (keyProvInfo.pwszContainerName.StartsWith(@"\\.\"))
                    Fqcn = keyProvInfo.pwszContainerName;
                else if (keyProvInfo.pwszContainerName.IndexOf('\\') != -1)
                    UniqueName = keyProvInfo.pwszContainerName;
                else
                    ShortName = keyProvInfo.pwszContainerName;
            }
            else
                ShortName = UniqueName = keyProvInfo.pwszContainerName;

            FinishNamesInitialization();
        }

        private void FinishNamesInitialization()
        {
            // Если UniqueName содержит имя контейнера, созданного КриптоПро в реестре, то возвращаемся к его изначальному имени ключа.
            if (String.IsNullOrEmpty(ShortName) && UniqueName.StartsWith(@"REGISTRY\\"))
            {
                // For example, unique name REGISTRY\\abc gives short name "abc" and FQCN
                // \\.\REGISTRY\abc.
                ShortName = UniqueName.Substring(UniqueName.LastIndexOf('\\') + 1);
                Fqcn = @"\\.\REGISTRY\" + ShortName;
            }

            if (String.IsNullOrEmpty(ShortName) && !String.IsNullOrEmpty(Fqcn))
            {
                // The short name is the part after the last backslash; for \\.\REGISTRY\abc it is
                // "abc", and the unique name becomes REGISTRY\\abc.
                ShortName = Fqcn.Substring(Fqcn.LastIndexOf('\\') + 1);
                if (Fqcn.StartsWith(@"\\.\REGISTRY\"))
                    UniqueName = @"REGISTRY\\" + ShortName;
            }

            // An ArgumentException is thrown here for every constructor, including those that
            // received a valid FQCN or unique name.
            if (!String.IsNullOrEmpty(ShortName) && ShortName.Length > Csp.MaxKeyContainerNameLength)
                throw new ArgumentException("Длина короткого имени контейнера превышает максимально допустимую криптопровайдером величину.");
        }

        public bool UseLocalMachineStore
        {
            get { return KeysetType == KeysetType.LocalMachine; }
        }

        internal string GetContainerNameForCryptoApi()
        {
            // Order of preference is FQCN, then unique name, then short name; a name longer than
            // the CSP limit is skipped. The short name is returned even if empty.
            if (Csp.SupportsFqcnKeyContainerNames && !String.IsNullOrEmpty(Fqcn) && Fqcn.Length <= Csp.MaxKeyContainerNameLength)
                return Fqcn;
            if (!string.IsNullOrEmpty(UniqueName) && UniqueName.Length <= Csp.MaxKeyContainerNameLength)
                return UniqueName;
            return ShortName;
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось определить размер буфера для получения имени провайдера.</exception>
        /// <exception cref="OutOfMemoryException">Недостаточно памяти.</exception>
        /// <exception cref="CryptoApiException">Не удалось получить информацию о провайдере.</exception>
        internal Api.CRYPT_KEY_PROV_INFO GetCryptKeyProvInfo()
        {
            // No provider parameters are passed; dwFlags carries only the keyset type.
            Api.CRYPT_KEY_PROV_INFO result = new Api.CRYPT_KEY_PROV_INFO();

            result.pwszContainerName = GetContainerNameForCryptoApi();
            result.pwszProvName = Csp.Name;
            result.dwProvType = Csp.Type;
            result.cProvParam = 0;
            result.rgProvParam = IntPtr.Zero;
            result.dwFlags = (int) KeysetType;
            result.dwKeySpec = (int) KeySpec;

            return result;
        }

        public override string ToString()
        {
            return String.Format("{0} [{1}] [{2}]", GetContainerNameForCryptoApi(), Csp, KeysetType);
        }
    }
}
