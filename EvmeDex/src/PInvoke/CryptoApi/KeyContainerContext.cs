/*
 * Wraps a CryptoAPI provider handle opened on one key container, and offers static operations that
 * create or delete the container a KeyContainerDescriptor describes. CreateKeyContainer opens the
 * provider with the new-keyset flag, then reads the unique and FQCN names back from the new
 * context into the descriptor. The public constructor fills in only the names the descriptor
 * lacks. DeleteKeyContainer first tries deletion through a provider parameter for providers whose
 * name matches a marker substring, and otherwise uses the delete-keyset acquire flag. All three
 * name properties ask CryptGetProvParam for the size with a null buffer, allocate that many bytes,
 * then fetch the name as an ANSI string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EvmeDex.PInvoke.CryptoApi
{
    /// <summary>
    /// Instances come either from CreateKeyContainer, which wraps a handle it has just opened
    /// through the private constructor, or from the public constructor, which passes the descriptor
    /// to the CryptoContext base.
    /// </summary>
    public sealed class KeyContainerContext : CryptoContext
    {
        /// <summary>
        /// Parameter ids passed as dwParam to CryptGetProvParam and CryptSetProvParam.
        /// </summary>
        private const int PP_CONTAINER = 6;
        private const int PP_UNIQUE_CONTAINER = 36;
        private const int PP_FQCN_CONTAINER = 111;
        private const int PP_DELETEKEYSET = 125;
        /// <summary>
        /// Flags for the dwFlags argument of CryptAcquireContext, always OR'ed with the
        /// descriptor's keyset-type bits.
        /// </summary>
        private const int CRYPT_NEWKEYSET = 0x08;
        private const int CRYPT_DELETEKEYSET = 0x10;
        private const int CRYPT_SILENT = 0x40;
        private const int ERROR_PATH_NOT_FOUND = 3;
        /// <summary>
        /// unchecked lets these HRESULT literals, which exceed int.MaxValue, be stored as negative
        /// ints so they compare equal to what Marshal.GetLastWin32Error returns.
        /// </summary>
        private const int NTE_BAD_TYPE = unchecked((int) 0x8009000A);
        private const int NTE_BAD_KEYSET = unchecked((int) 0x80090016);
        private const int NTE_KEYSET_NOT_DEF = unchecked((int) 0x80090019);

        /// <exception cref="CryptoApiException">
        /// Не удалось удалить ключевой контейнер.
        /// Контейнер не существует или не разрешено выполнять данное действие.
        /// </exception>
        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        public static void DeleteKeyContainer([NotNull] KeyContainerDescriptor keyContainer)
        {
            // The descriptor prefers the FQCN when the provider supports it and it fits the length
            // limit, then the unique name, then the short name.
            var containerNameVariant = keyContainer.GetContainerNameForCryptoApi();
            if (string.IsNullOrEmpty(containerNameVariant))
                throw new InvalidOperationException("Имя ключевого контейнера не задано.");

            // One handle variable serves both deletion attempts.
            CryptProvHandle handle;

            // Stays false unless the first path succeeds, and false is what sends control to the
            // fallback below.
            bool deleted = false;

            // String.Contains is case-sensitive, so only provider names holding this exact
            // substring try this path; every other provider goes straight to the fallback.
            if (keyContainer.Csp.Name.Contains("Crypto-Pro"))
            {
                // Opens the existing container with no UI. The keyset-type bits pick the user or
                // machine store.
                int deleteFlags = CRYPT_SILENT | (int) keyContainer.KeysetType;
                if (Api.CryptAcquireContext( /*phProv:*/ out handle,
                                       /*pszContainer:*/ containerNameVariant,
                                       /*pszProvider:*/ keyContainer.Csp.Name,
                                       /*dwProvType:*/ keyContainer.Csp.Type,
                                       /*dwFlags:*/ deleteFlags))
                {
                    // Deletes the container by setting PP_DELETEKEYSET with no data. If the
                    // acquire above failed, this never runs and deleted stays false.
                    deleted = Api.CryptSetProvParam(
                        /*hProv:*/ handle,
                        /*dwParam:*/ PP_DELETEKEYSET,
                        /*pbData:*/ IntPtr.Zero,
                        /*dwFlags:*/ 0);
                    // Released whether or not the set-param call succeeded.
                    handle.Dispose();
                }
            }

            // Reached when the provider did not match the marker, when the container could not be
            // opened, or when the parameter-based delete failed.
            if (!deleted)
            {
                // With CRYPT_DELETEKEYSET, CryptAcquireContext deletes the container itself.
                // Success needs no further call here.
                int oldDeleteFlags = CRYPT_DELETEKEYSET | (int) keyContainer.KeysetType;
                if (!Api.CryptAcquireContext( /*phProv:*/ out handle,
                                        /*pszContainer:*/ containerNameVariant,
                                        /*pszProvider:*/ keyContainer.Csp.Name,
                                        /*dwProvType:*/ keyContainer.Csp.Type,
                                        /*dwFlags:*/ oldDeleteFlags))
                {
                    // Read right after the failing call, before any other API call can overwrite
                    // the thread's last error.
                    var lastErrorCode = Marshal.GetLastWin32Error();
                    var message = String.Format("Не удалось удалить ключевой контейнер {0}.", containerNameVariant);
                    // These three codes mean the container was not found. They raise the more
                    // specific exception, which carries the descriptor, so callers can catch that
                    // case apart from the CryptoApiException raised for any other code.
                    if (lastErrorCode == NTE_BAD_KEYSET || lastErrorCode == NTE_KEYSET_NOT_DEF || lastErrorCode == ERROR_PATH_NOT_FOUND)
                        throw new KeyContainerDoesNotExistCryptoApiException(lastErrorCode, message, keyContainer);
                    throw new CryptoApiException(lastErrorCode, message);
                }
            }
        }

        /// <exception cref="CryptoApiException">Создать новый ключевой контейнер не удалось.</exception>
        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        public static KeyContainerContext CreateKeyContainer([NotNull] KeyContainerDescriptor keyContainer)
        {
            // Creation always uses ShortName, not the FQCN or unique name. It is empty, and this
            // throws, when the descriptor had only a unique name that its constructor could not
            // turn into a short one.
            var newKeyContainerName = keyContainer.ShortName;
            if (string.IsNullOrEmpty(newKeyContainerName))
                throw new InvalidOperationException("Имя ключевого контейнера не задано.");

            CryptProvHandle handle;
            // Asks CryptAcquireContext to create a new container in the store chosen by the keyset
            // bits; any refusal becomes a CryptoApiException.
            var createFlags = CRYPT_NEWKEYSET | (int) keyContainer.KeysetType;
            if (!Api.CryptAcquireContext( /*phProv:*/ out handle,
                                    /*pszContainer:*/ newKeyContainerName,
                                    /*pszProvider:*/ keyContainer.Csp.Name,
                                    /*dwProvType:*/ keyContainer.Csp.Type,
                                    /*dwFlags:*/ createFlags))
                throw new CryptoApiException(Marshal.GetLastWin32Error(),
                    String.Format("Не удалось создать ключевой контейнер {0}.", newKeyContainerName));

            // From here the new context owns the handle that was just acquired.
            var newContext = new KeyContainerContext(keyContainer.Csp, keyContainer.KeysetType, handle);

            // The caller's descriptor is updated in place with names the provider assigned. Fqcn
            // is set to empty when unsupported, so the FqcnName query, which could throw
            // OperationNotSupportedException, is skipped.
            keyContainer.UniqueName = newContext.UniqueName;
            keyContainer.Fqcn = keyContainer.Csp.SupportsFqcnKeyContainerNames ? newContext.FqcnName : String.Empty;

            return newContext;
        }

        /// <exception cref="CryptoApiException">Не удалось получить контекст провайдера.</exception>
        /// <exception cref="ArgumentNullException"><i>csp</i> равно <b>null</b>.</exception>
        /// <exception cref="ArgumentException">Должно быть задано имя контейнера хотя бы одного типа.</exception>
        private KeyContainerContext([NotNull] Csp csp, KeysetType keysetType, CryptProvHandle handle)
            : base(csp, keysetType, handle)
        {
        }

        /// <exception cref="CryptoApiException">Не удалось получить контекст провайдера.</exception>
        /// <exception cref="ArgumentNullException"><i>keyContainer</i> равно <b>null</b>.</exception>
        /// <exception cref="ArgumentException">Должно быть задано имя контейнера хотя бы одного типа.</exception>
        public KeyContainerContext([NotNull] KeyContainerDescriptor keyContainer)
            : base(keyContainer)
        {
            // Only empty names are filled; names the caller supplied are kept. Each fill queries
            // the provider and so can throw CryptoApiException.
            if (string.IsNullOrEmpty(keyContainer.ShortName))
                keyContainer.ShortName = Name;

            if (string.IsNullOrEmpty(keyContainer.UniqueName))
                keyContainer.UniqueName = UniqueName;

            // The FQCN is queried only when the provider declares support, which avoids the
            // unsupported-operation exception.
            if (string.IsNullOrEmpty(keyContainer.Fqcn) && keyContainer.Csp.SupportsFqcnKeyContainerNames)
                keyContainer.Fqcn = FqcnName;
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось получить имя ключевого контейнера.</exception>
        public string Name
        {
            get
            {
                // Checked before Handle is used, so a disposed context fails with
                // ObjectDisposedException rather than an API error.
                DisposedGuard();

                // A zero size with a null buffer is a size query: the provider writes the byte
                // count it needs, including the terminating zero.
                int dataBufferSize = 0;
                if (!Api.CryptGetProvParam( /*hProv:*/ Handle,
                                      /*dwParam:*/ PP_CONTAINER,
                                      /*pvData:*/ UnmanagedBuffer.Zero,
                                      /*pdwDataLen:*/ ref dataBufferSize,
                                      /*dwFlags:*/ 0))
                    throw new CryptoApiException(Marshal.GetLastWin32Error(),
                        "Не удалось определить размер буфера для получения имени ключевого контейнера.");

                // dataBufferSize goes in as the buffer's capacity and comes back as the number of
                // bytes written.
                using (var buffer = new UnmanagedBuffer(dataBufferSize))
                {
                    if (!Api.CryptGetProvParam( /*hProv:*/ Handle,
                                          /*dwParam:*/ PP_CONTAINER,
                                          /*pvData:*/ buffer,
                                          /*pdwDataLen:*/ ref dataBufferSize,
                                          /*dwFlags:*/ 0))
                        throw new CryptoApiException(Marshal.GetLastWin32Error(),
                            "Не удалось получить имя ключевого контейнера.");
                    // Read as a null-terminated ANSI string.
                    return buffer.MarshalToStringAnsi();
                }
            }
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось получить уникальное имя ключевого контейнера.</exception>
        public string UniqueName
        {
            get
            {
                DisposedGuard();

                int dataBufferSize = 0;
                // Same size-then-fetch sequence as Name, with PP_UNIQUE_CONTAINER in place of
                // PP_CONTAINER.
                if (!Api.CryptGetProvParam( /*hProv:*/ Handle,
                                      /*dwParam:*/ PP_UNIQUE_CONTAINER,
                                      /*pvData:*/ UnmanagedBuffer.Zero,
                                      /*pdwDataLen:*/ ref dataBufferSize,
                                      /*dwFlags:*/ 0))
                    throw new CryptoApiException(Marshal.GetLastWin32Error(),
                        "Не удалось определить размер буфера для получения уникального имени ключевого контейнера.");

                using (var buffer = new UnmanagedBuffer(dataBufferSize))
                {
                    if (!Api.CryptGetProvParam( /*hProv:*/ Handle,
                                          /*dwParam:*/ PP_UNIQUE_CONTAINER,
                                          /*pvData:*/ buffer,
                                          /*pdwDataLen:*/ ref dataBufferSize,
                                          /*dwFlags:*/ 0))
                        throw new CryptoApiException(Marshal.GetLastWin32Error(),
                            "Не удалось получить уникальное имя ключевого контейнера.");
                    return buffer.MarshalToStringAnsi();
                }
            }
        }

        /// <exception cref="ObjectDisposedException">Объект уже был уничтожен.</exception>
        /// <exception cref="CryptoApiException">Не удалось получить FQCN имя ключевого контейнера.</exception>
        public string FqcnName
        {
            get
            {
                DisposedGuard();

                int dataBufferSize = 0;
                if (!Api.CryptGetProvParam( /*hProv:*/ Handle,
                                      /*dwParam:*/ PP_FQCN_CONTAINER,
                                      /*pvData:*/ UnmanagedBuffer.Zero,
                                      /*pdwDataLen:*/ ref dataBufferSize,
                                      /*dwFlags:*/ 0))
                {
                    // Only the size query checks for NTE_BAD_TYPE. That code is taken to mean the
                    // provider has no FQCN parameter and becomes OperationNotSupportedException;
                    // any other code gives CryptoApiException.
                    var lastErrorCode = Marshal.GetLastWin32Error();
                    if (lastErrorCode == NTE_BAD_TYPE)
                        throw new OperationNotSupportedException();
                    throw new CryptoApiException(Marshal.GetLastWin32Error(),
                        "Не удалось определить размер буфера для получения FQCN имени ключевого контейнера.");
                }

                using (var buffer = new UnmanagedBuffer(dataBufferSize))
                {
                    // Second call with the allocated buffer; same pattern as Name.
                    if (!Api.CryptGetProvParam( /*hProv:*/ Handle,
                                          /*dwParam:*/ PP_FQCN_CONTAINER,
                                          /*pvData:*/ buffer,
                                          /*pdwDataLen:*/ ref dataBufferSize,
                                          /*dwFlags:*/ 0))
                        throw new CryptoApiException(Marshal.GetLastWin32Error(),
                            "Не удалось получить FQCN имя ключевого контейнера.");
                    return buffer.MarshalToStringAnsi();
                }
            }
        }
    }
}
