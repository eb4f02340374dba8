namespace EvmeDex.PInvoke.CryptoApi
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Asn1;

    /// <summary>
    /// Хранилище сертификатов.
    /// </summary>
    public sealed class CertificateStore : WinApiDisposable
    {
        #region Вложенные типы

        /// <summary>
        /// Имена хранилищ сертификатов.
        /// </summary>
        /// <remarks>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/aa388136.aspx#_wincrypt_store_provider_tpv
        /// </remarks>
        public static class KnownNames
        {
            /// <summary>
            /// Хранилище, связанное с провайдером реализации самодействующего реестра сертификатов
            /// Active Directory (Windows RAS и IAS).
            /// </summary>
            public static readonly string Acrs = "ACRS";

            /// <summary>
            /// Это хранилище сертификатов, которые используются для сообщений электронной почты, таких как
            /// сертификаты, используемые с почтовыми клиентами, такими как Microsoft Outlook Express.
            /// </summary>
            public static readonly string AddressBook = "AddressBook";

            /// <summary>
            /// Это хранилище доверенных корневых сертификатов. Это хранилище автоматически обновляется
            /// с помощью компонента Windows Update. Администраторы могут блокировать автоматическое обновление из Windows Update
            /// и обновлять самостоятельно это хранилище.
            /// Это хранилище содержит список сертификатов, представляющих корневые центры сертификации.
            /// </summary>
            public static readonly string AuthRoot = "AuthRoot";

            /// <summary>
            /// Это хранилище содержит списки сертификации сертификатов.
            /// </summary>
            public static readonly string Ca = "CA";

            /// <summary>
            /// Это хранилище, которое содержит хранилище отозванных сертификатов,
            /// список сертификатов, которые не должны быть использованы системой.
            /// Это хранилище автоматически обновляется с помощью компонента Windows Update. Администраторы могут
            /// отключить автоматическое обновление с помощью Windows Update и
            /// обновлять самостоятельно это хранилища.
            /// </summary>
            public static readonly string Disallowed = "Disallowed";

            /// <summary>
            /// Это хранилище, которое содержит сертификаты, используемые различными приложениями, такими как
            /// электронная почта, проверка подлинности, браузеры и шифрованная файловая система. Цифровые сертификаты
            /// сохраняются с закрытыми ключами. Их могут быть сертификаты компьютера или пользовательские сертификаты.
            /// </summary>
            public static readonly string My = "My";

            /// <summary>
            /// Это хранилище, связанное с провайдеров реализации доверенных веб-узлов Capрs.dll (только Windows XP).
            /// </summary>
            /// <remarks>
            /// Этот провайдер не поддерживается в Microsoft Windows 2000, Microsoft Windows 2003, и
            /// Microsoft Windows Vista.
            /// </remarks>
            public static readonly string Proxies = "Proxies";

            /// <summary>
            /// Это хранилище , которое содержит не завершенные заявки на сертификацию или
            /// сертификаты, которые были отклонены и находятся в ожидании включения в список отозванных сертификатов (CRL).
            /// </summary>
            public static readonly string Request = "Request";

            /// <summary>
            /// Это хранилище, которое содержит доверенные корневые сертификаты. Оно обычно используется для
            /// хранения корневых сертификатов самоподписанных. Это хранилище автоматически обновляется с помощью
            /// компонента Windows Update. Администраторы могут отключить автоматическое обновление
            /// с помощью компонента Windows Update и обновлять самостоятельно это хранилище.
            /// </summary>
            public static readonly string Root = "Root";

            /// <summary>
            /// Это хранилище, которое содержит сертификаты, опубликованные издателем ПО. Доверенность к этим
            /// сертификатам не проверяется в автономном режиме при установке ПО, что делается для ускорения установки.
            /// </summary>
            public static readonly string Spc = "SPC";

            /// <summary>
            /// Это хранилище, которое содержит сертификаты, которые можно использовать, если нужен сертификат по умолчанию.
            /// </summary>
            public static readonly string Trust = "Trust";

            /// <summary>
            /// Это хранилище, которое содержит сертификаты доверенных людей. Пользователи могут доверять
            /// сертификатам других людей и помещать эти сертификаты в это хранилище. Это хранилище важно для защиты
            /// электронной почты между отдельными лицами. Пользователи могут добавлять в это хранилище только
            /// сертификаты, время действия которых не истекло.
            /// </summary>
            public static readonly string TrustedPeople = "TrustedPeople";

            /// <summary>
            /// Это хранилище, которое содержит сертификаты, опубликованные доверенными партнерами. Сертификаты
            /// из этого хранилища используются для быстрой установки новых сертификатов.
            /// </summary>
            public static readonly string TrustedPublisher = "TrustedPublisher";

            /// <summary>
            /// Это хранилище Active Directory (только Windows 2000 Server).
            /// </summary>
            public static readonly string UserDs = "UserDS";
        }

        /// <summary>
        /// Режим доступа к хранилищу системных сертификатов.
        /// </summary>
        public enum AccessMode
        {
            /// <summary>
            /// Чтение и запись.
            /// </summary>
            ReadWrite = 0x00000,

            /// <summary>
            /// Только для чтения.
            /// </summary>
            ReadOnly = 0x08000
        }

        /// <summary>
        /// Размещение системного хранилища.
        /// </summary>
        public enum Location
        {
            /// <summary>
            /// Хранилище текущего пользователя.
            /// </summary>
            CurrentUser = 0x10000,

            /// <summary>
            /// Хранилище локального компьютера.
            /// </summary>
            LocalMachine = 0x20000,

            /// <summary>
            /// Системное хранилище для текущей службы.
            /// </summary>
            CurrentService = 0x40000,

            /// <summary>
            /// Системное хранилище других служб.
            /// </summary>
            Services = 0x50000,

            /// <summary>
            /// Местоположение всех системных хранилищ в системном районе реестра.
            /// </summary>
            Users = 0x60000,

            /// <summary>
            /// Системное хранилище текущего пользователя, заданное политикой текущего пользователя.
            /// </summary>
            CurrentUserGroupPolicy = 0x70000,

            /// <summary>
            /// Системное хранилище локального компьютера, заданное политикой текущего пользователя.
            /// </summary>
            LocalMachineGroupPolicy = 0x80000,

            /// <summary>
            /// Системное хранилище локального компьютера предприятия.
            /// </summary>
            LocalMachineEnterprise = 0x90000
        }
        #endregion

        /// <summary>
        /// Открывает существующее системное хранилище сертификатов с указанным именем и параметрами.
        /// Возвращённый объект должен быть уничтожен.
        /// </summary>
        /// <param name="storeName">
        /// Имя хранилища сертификатов.
        /// </param>
        /// <param name="storeLocation">
        /// Место расположения хранилища сертификатов.
        /// </param>
        /// <param name="accessMode">
        /// Режим доступа для хранилища.
        /// </param>
        /// <returns>
        /// Объект, представляющий открытое системное хранилище сертификатов.
        /// </returns>
        /// <exception cref="CryptoApiException">
        /// Сбой при открытии системного хранилища сертификатов.
        /// </exception>
        public static CertificateStore OpenSystemStore(string storeName, Location storeLocation, AccessMode accessMode)
        {
            // Формирование параметров для открытия системного хранилища сертификатов.
            int openParams = 0x04000 | (int)storeLocation | (int)accessMode;

            // The "System" provider with encoding 0x00010001 combines the PKCS#7 and X.509 ASN
            // encoding flags; openParams adds 0x04000 to the location and access bits, so ReadOnly
            // yields 0x0C000 plus the location.
            CertStoreHandle handle = Api.CertOpenStore("System", 0x00010001, CryptProvHandle.Zero, openParams, storeName);
            // An invalid handle is checked before anything else, so the last Win32 error read here
            // still belongs to CertOpenStore.
            if (handle.IsInvalid) {
                throw new CryptoApiException(
                    System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                    String.Format("Не удалось открыть хранилище сертификатов {0} с параметрами ({1}, {2}).",
                        storeName, storeLocation, accessMode));
            }

            // Ownership of the handle passes to the returned object, and the caller must dispose
            // it to close the store.
            return new CertificateStore(handle);
        }

        /// <summary>
        /// Создание нового системного хранилища сертификатов.
        /// </summary>
        /// <param name="storeName">
        /// Имя создаваемого системного хранилища сертификатов.
        /// </param>
        /// <param name="storeLocation">
        /// Место расположения создаваемого системного хранилища сертификатов.
        /// </param>
        /// <returns>
        /// Объект, представляющий новое хранилище сертификатов.
        /// </returns>
        /// <exception cref="CryptoApiException">
        /// Сбой при создании системного хранилища сертификатов.
        /// </exception>
        public static CertificateStore CreateSystemStore(string storeName, Location storeLocation)
        {
            // Формирование параметров для создания системного хранилища сертификатов.
            int createParams = 0x00002000 | (int)storeLocation;

            // Bit 0x2000 is passed with no read-only bit, so the new store is opened for writing
            // at the given location.
            CertStoreHandle handle = Api.CertOpenStore("System", 0x00010001, CryptProvHandle.Zero, createParams, storeName);
            if (handle.IsInvalid) {
                throw new CryptoApiException(
                    System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                    String.Format("Не удалось создать хранилище сертификатов {0} с параметрами ({1}).",
                        storeName, storeLocation));
            }

            // The caller owns the returned store and must dispose it.
            return new CertificateStore(handle);
        }

        /// <summary>
        /// Удаление системного хранилища сертификатов.
        /// </summary>
        /// <param name="storeName">
        /// Имя удаляемого системного хранилища сертификатов.
        /// </param>
        /// <param name="storeLocation">
        /// Место расположения удаляемого системного хранилища сертификатов.
        /// </param>
        /// <exception cref="CryptoApiException">
        /// Ошибка удаления системного хранилища сертификатов.
        /// </exception>
        public static void DeleteSystemStore(string storeName, Location storeLocation)
        {
            // Формирование параметров для удаления системного хранилища сертификатов.
            int deleteParams = 0x00000010 | (int)storeLocation;

            // Дескриптор, возвращаемый при удалении, не сохраняется; результат определяется
            // по коду последней ошибки.
            Api.CertOpenStore("System", 0x00010001, CryptProvHandle.Zero, deleteParams, storeName);

            // Success is judged only by the last error being zero, because the handle returned by
            // the delete call is ignored.
            int result = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
            if (result != 0) {
                // Any nonzero last error is treated as a failed delete, even when some earlier
                // call left it set.
                throw new CryptoApiException(result,
                    String.Format("Не удалось удалить хранилище сертификатов {0} с параметрами ({1}).",
                        storeName, storeLocation));
            }
        }

        /// <summary>
        /// Закрытый конструктор.
        /// </summary>
        /// <param name="handle">
        /// Инициализирующий дескриптор.
        /// </param>
        private CertificateStore(CertStoreHandle handle)
            : base(handle)
        {
        }

        #region Свойства

        /// <summary>
        /// Возвращает дескриптор хранилища сертификатов.
        /// </summary>
        public CertStoreHandle Handle
        {
            get
            {
                // Reading the handle of a disposed store throws instead of returning a closed
                // handle.
                DisposedGuard();
                return (CertStoreHandle)handle_;
            }
        }
        #endregion

        /// <summary>
        /// Получение копий всех сертификатов в хранилище.
        /// </summary>
        /// <returns>
        /// Список копий всех сертификатов в хранилище.
        /// </returns>
        /// <exception cref="CryptoApiException">
        /// Не удалось получить список копий всех сертификатов в хранилище.
        /// </exception>
        public ReadOnlyCollection<Certificate> GetCertificatesList()
        {
            // The enumeration starts from a zero context, so the first call returns the first
            // certificate in the store.
            DisposedGuard();

            CertContextHandle crtCtx = CertContextHandle.Zero;
            List<Certificate> result = new List<Certificate>();

            while (true) {
                // Получение следующего контекста без освобождения на предыдущем контексте.
                crtCtx.SuppressRelease = true;
                crtCtx = Api.CertEnumCertificatesInStore(Handle, crtCtx);

                // Выход из цикла в случае окончания перечисления или возникновения ошибки.
                if (crtCtx.IsInvalid) {
                    int error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    // Both codes end the loop normally, so an empty store gives an empty list; any
                    // other error is thrown.
                    if (error == unchecked((int)0x80092004) || error == 0x12) {
                        break;
                    }
                    throw new CryptoApiException(error, "Не удалось перечислить сертификаты в хранилище.");
                }

                // Добавление копии сертификата в список с освобождением данных контекста сертификата.
                try {
                    // A managed copy of the certificate is kept, so the returned list stays valid
                    // after the store is disposed.
                    result.Add(new CertificateContext(crtCtx).GetCertificate());
                } catch (Exception) {
                    // При ошибке контекст освобождается явно.
                    crtCtx.SuppressRelease = false;
                    crtCtx.Dispose();
                    throw;
                }
            }

            // The caller gets a read-only view and cannot change the internal list.
            return result.AsReadOnly();
        }

        /// <summary>
        /// Поиск контекста сертификата в хранилище сертификатов.
        /// </summary>
        /// <param name="certificate">
        /// Сертификат, контекст которого необходимо найти.
        /// </param>
        /// <returns>
        /// Контекст найденного сертификата или <c>null</c>, если контекст не найден.
        /// </returns>
        public CertificateContext FindCertificateContext(Certificate certificate)
        {
            DisposedGuard();

            // A temporary context is built from the certificate only to serve as the search key,
            // and it is disposed when the search ends.
            using (CertificateContext crtCtx = new CertificateContext(certificate)) {
                // Find type 0xD0000 matches a certificate identical to the given context, and the
                // search starts from the beginning because the previous context is Zero.
                CertContextHandle newCrtCtx = Api.CertFindCertificateInStore(Handle, 0x00010001, 0, 0xD0000 /*CertFindType.CERT_FIND_EXISTING*/,
                    crtCtx.Handle.DangerousGetHandle(), CertContextHandle.Zero);

                if (newCrtCtx.IsInvalid) {
                    int error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    // "Not found" gives null rather than an exception, and ContainsCertificate and
                    // RemoveCertificate rely on that.
                    if (error == unchecked((int)0x80092004)) {
                        return null;
                    }
                    throw new CryptoApiException(error,
                        "Не удалось выполнить поиск сертификата в хранилище.");
                }
                // The found context is owned by the caller and must be disposed.
                return new CertificateContext(newCrtCtx);
            }
        }

        /// <summary>
        /// Проверка наличия сертификата в хранилище.
        /// </summary>
        /// <param name="certificate">
        /// Сертификат для проверки наличия в хранилище.
        /// </param>
        /// <returns>
        /// <c>true</c>, в случае наличия в хранилище сертификата, заданного параметром <paramref name="certificate"/>,
        /// иначе — <c>false</c>.
        /// </returns>
        public bool ContainsCertificate(Certificate certificate)
        {
            DisposedGuard();
            // A using block on a null reference is allowed, and the found context is released at
            // once because only its presence matters.
            using (CertificateContext crtCtx = FindCertificateContext(certificate)) {
                return crtCtx != null;
            }
        }

        /// <summary>
        /// Добавление сертификата в хранилище.
        /// </summary>
        /// <param name="certificate">
        /// Сертификат, добавляемый в хранилище.
        /// </param>
        /// <exception cref="CryptoApiException">
        /// Не удалось добавить сертификат в хранилище.
        /// </exception>
        public void AddCertificate(Certificate certificate)
        {
            DisposedGuard();

            using (CertificateContext crtCtx = new CertificateContext(certificate)) {
                // The temporary context is disposed after adding, and the store keeps its own
                // copy.
                AddCertificate(crtCtx);
            }
        }

        /// <summary>
        /// Добавление сертификата, представленного контекстом, в хранилище.
        /// </summary>
        /// <param name="certificateContext">
        /// Контекст сертификата, добавляемого в хранилище.
        /// </param>
        /// <exception cref="CryptoApiException">
        /// Не удалось добавить сертификат в хранилище.
        /// </exception>
        public void AddCertificate(CertificateContext certificateContext)
        {
            DisposedGuard();

            CertContextHandle dummyChkCtx = CertContextHandle.Zero;
            // Disposition 2 reuses a certificate already in the store, so adding a duplicate does
            // not throw.
            if (!Api.CertAddCertificateContextToStore(Handle, certificateContext.Handle, 2 /*CERT_STORE_ADD_USE_EXISTING*/, ref dummyChkCtx)) {
                throw new CryptoApiException(System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                    "Не удалось добавить сертификат в хранилище.");
            }
        }

        /// <summary>
        /// Удаление сертификата из хранилища.
        /// </summary>
        /// <param name="certificate">
        /// Сертификат, удаляемый из хранилища.
        /// </param>
        /// <exception cref="CryptoApiException">
        /// Не удалось удалить сертификат из хранилища.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Удаляемый сертификат отсутствует в хранилище.
        /// </exception>
        public void RemoveCertificate(Certificate certificate)
        {
            DisposedGuard();
            RemoveCertificate(certificate, true);
        }

        /// <summary>
        /// Удаление сертификата из хранилища.
        /// </summary>
        /// <param name="certificate">
        /// Сертификат, удаляемый из хранилища.
        /// </param>
        /// <param name="throwIfNotFound">
        /// Брошен ли будет <see cref="ArgumentException"/> в случае, если удаляемый сертификат
        /// отсутствует в хранилище.
        /// </param>
        /// <exception cref="CryptoApiException">
        /// Не удалось удалить сертификат из хранилища.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Удаляемый сертификат отсутствует в хранилище.
        /// </exception>
        public void RemoveCertificate(Certificate certificate, bool throwIfNotFound)
        {
            DisposedGuard();

            using (CertificateContext crtCtx = FindCertificateContext(certificate)) {
                if (crtCtx != null) {
                    bool succeeded = Api.CertDeleteCertificateFromStore(crtCtx.Handle);
                    // CertDeleteCertificateFromStore frees the context even when it fails, so
                    // release is suppressed to avoid freeing it a second time on dispose.
                    crtCtx.Handle.SuppressRelease = true;

                    if (!succeeded) {
                        throw new CryptoApiException(System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                            "Не удалось удалить сертификат из хранилища.");
                    }
                } else if (throwIfNotFound) {
                    // This throws only when the caller asks for it; otherwise a missing
                    // certificate is silently ignored.
                    throw new ArgumentException("Удаляемый сертификат отсутствует в хранилище.");
                }
            }
        }
    }
}
