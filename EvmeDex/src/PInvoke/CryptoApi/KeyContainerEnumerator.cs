/*
 * Lists the key containers of one provider and keyset type by calling PP_ENUM_CONTAINERS
 * repeatedly on a single provider context. Each name is wrapped in a KeyContainerDescriptor and
 * passed to a caller callback. The chosen naming mode decides whether that name is stored as the
 * short, unique or FQCN name. The context-callback overload opens a KeyContainerContext for each
 * container and skips those that fail to open. GetKeyContainersList collects every descriptor into
 * a read-only list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using log4net;

namespace EvmeDex.PInvoke.CryptoApi
{
    public static class KeyContainerEnumerator
    {
        private const int PP_ENUM_CONTAINERS = 2;
        private const int CRYPT_FIRST = 1;
        /// <summary>
        /// Plain enumeration adds no flag bits. The switch below matches on the mode value itself,
        /// so the three mode constants must stay distinct.
        /// </summary>
        private const int CRYPT_PERSISTENT_KEYSPEC_NAMING = 0;
        private const int CRYPT_CRYPTOPRO_KEYSPEC_NAMING = 8;
        private const int CRYPT_USER_KEYSET_NAMING = 16;

        private static readonly ILog Log = LogManager.GetLogger(typeof (KeyContainerEnumerator));

        /// <summary>
        /// The callback returns true to get the next container and false to stop the enumeration.
        /// </summary>
        public delegate bool KeyContainerCallback(KeyContainerDescriptor keyContainer);

        public delegate bool KeyContainerContextCallback(KeyContainerContext keyContainer);

        /// <exception cref="CryptoApiException">Не удалось выполнить перечисление ключевых контейнеров.</exception>
        public static void EnumKeyContainers([NotNull] Csp csp, KeysetType keysetType, bool enumFqcnNames, KeyContainerCallback callback)
        {
            // FQCN naming replaces the other mode rather than being OR'ed with it. For example,
            // with enumFqcnNames true and both capabilities present, enumFlags is 16, not 24.
            int enumFlags = csp.SupportsCryptoProKeyContainerNaming ? CRYPT_CRYPTOPRO_KEYSPEC_NAMING : CRYPT_PERSISTENT_KEYSPEC_NAMING;
            if (enumFqcnNames && csp.SupportsFqcnKeyContainerNames)
                enumFlags = CRYPT_USER_KEYSET_NAMING;

            // One context serves the whole enumeration and is disposed when the loop ends, returns
            // or throws, including when the callback throws.
            using (var context = new CryptoProviderContext(csp, keysetType))
            {
                int dataBufferSize = 0;
                int containerNameGetFlags = enumFlags | CRYPT_FIRST;
                // The first call passes CRYPT_FIRST with a null buffer to get the buffer size.
                // ERROR_NO_MORE_ITEMS here means the store is empty, so the method returns without
                // calling the callback.
                if (!Api.CryptGetProvParam(context.Handle, PP_ENUM_CONTAINERS, UnmanagedBuffer.Zero, ref dataBufferSize, containerNameGetFlags))
                {
                    var lastError = Marshal.GetLastWin32Error();
                    if (lastError == Api.ERROR_NO_MORE_ITEMS)
                        return;

                    throw new CryptoApiException(lastError, "Не удалось определить размер буфера для имени ключевого контейнера.");
                }

                using (var dataBuffer = new UnmanagedBuffer(dataBufferSize))
                {
                    // Kept because every call overwrites dataBufferSize with the current name's
                    // length, and the next call must again pass the full capacity.
                    int allocatedSize = dataBufferSize;
                    bool isFirst = true;
                    while (true)
                    {
                        // CRYPT_FIRST goes only on the first pass, which restarts the enumeration;
                        // later passes continue from the previous item.
                        containerNameGetFlags = enumFlags | (isFirst ? CRYPT_FIRST : 0);
                        dataBufferSize = allocatedSize;
                        if (!Api.CryptGetProvParam(context.Handle, PP_ENUM_CONTAINERS, dataBuffer, ref dataBufferSize, containerNameGetFlags))
                        {
                            var lastError = Marshal.GetLastWin32Error();
                            if (lastError == Api.ERROR_NO_MORE_ITEMS)
                                break;

                            throw new CryptoApiException(lastError, "Не удалось перечислить имена ключевых контейнеров.");
                        }

                        var shortVariant = String.Empty;
                        var uniqueVariant = String.Empty;
                        var fqcnVariant = String.Empty;

                        // Exactly one variant is filled; the descriptor constructor derives the
                        // others. That constructor throws ArgumentException for an empty or
                        // over-long name, and the exception ends the enumeration.
                        switch (enumFlags)
                        {
                            case CRYPT_PERSISTENT_KEYSPEC_NAMING:
                                shortVariant = dataBuffer.MarshalToStringAnsi();
                                break;
                            case CRYPT_CRYPTOPRO_KEYSPEC_NAMING:
                                uniqueVariant = dataBuffer.MarshalToStringAnsi();
                                break;
                            case CRYPT_USER_KEYSET_NAMING:
                                fqcnVariant = dataBuffer.MarshalToStringAnsi();
                                break;
                        }

                        if (!callback.Invoke(new KeyContainerDescriptor(csp, keysetType, shortVariant, uniqueVariant, fqcnVariant)))
                            break;

                        isFirst = false;
                    }
                }
            }
        }

        /// <exception cref="CryptoApiException">Не удалось выполнить перечисление ключевых контейнеров.</exception>
        public static void EnumKeyContainers([NotNull] Csp csp, KeysetType keysetType, KeyContainerCallback callback)
        {
            // This overload asks for FQCN names, which takes effect only when the provider
            // supports them.
            EnumKeyContainers(csp, keysetType, true, callback);
        }

        /// <exception cref="CryptoApiException">Не удалось выполнить перечисление ключевых контейнеров.</exception>
        public static void EnumKeyContainers([NotNull] Csp csp, KeysetType keysetType, KeyContainerContextCallback callback)
        {
            EnumKeyContainers(csp, keysetType, true, delegate(KeyContainerDescriptor keyContainer)
                {
                    KeyContainerContext context;
                    try
                    {
                        // A CryptoApiException while opening one container is logged and skipped
                        // by returning true, so enumeration goes on. Other exception types
                        // propagate.
                        context = new KeyContainerContext(keyContainer);
                    }
                    catch (CryptoApiException e)
                    {
                        Log.Error(string.Format("Ошибка получения контекста ключевого контейнера {0}.", keyContainer), e);
                        return true;
                    }

                    // The context is disposed as soon as the callback returns, so the callback
                    // must not keep it.
                    using (context)
                        return callback.Invoke(context);
                });
        }

        /// <exception cref="CryptoApiException">Не удалось перечислить доступные контейнеры.</exception>
        public static ReadOnlyCollection<KeyContainerDescriptor> GetKeyContainersList(Csp csp, KeysetType keysetType)
        {
            // The delegate appends to this list. If there are no containers, the result is an
            // empty read-only list.
            var keyContainers = new List<KeyContainerDescriptor>();
            EnumKeyContainers(csp, keysetType, delegate(KeyContainerDescriptor keyContainer)
                {
                    keyContainers.Add(keyContainer);
                    return true;
                });
            return keyContainers.AsReadOnly();
        }
    }
}
