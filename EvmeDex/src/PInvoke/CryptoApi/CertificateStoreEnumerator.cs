namespace EvmeDex.PInvoke.CryptoApi
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Перечислитель системных хранилищ сертификатов.
    /// </summary>
    public static class CertificateStoreEnumerator
    {
        /// <summary>
        /// Делегат обработчика имени очередного перечисляемого хранилища.
        /// </summary>
        /// <param name="storeName">
        /// Имя очередного перечисляемого хранилища.
        /// </param>
        public delegate void StoreCallback(string storeName);

        /// <summary>
        /// Перечисление системных хранилищ сертификатов.
        /// </summary>
        /// <param name="storeLocation">
        /// Местоположение перечисляемых хранилищ сертификатов.
        /// </param>
        /// <param name="callback">
        /// Метод, вызываемый для имени каждого перечисляемого хранилища.
        /// </param>
        public static void EnumStores(CertificateStore.Location storeLocation, StoreCallback callback)
        {
            // Returning true keeps the enumeration going, so every store is reported. The delegate
            // is a local variable that stays alive until the synchronous call returns.
            Api.CertEnumSystemStoreCallback enumerationCallback = (pvSystemStore, dwFlags, pStoreInfo, pvReserved, pvArg) => {
                callback(pvSystemStore.ToString());
                return true;
            };

            // The location value is passed directly as the flags, so it must be one of the
            // Location values, which are the system store location bits.
            if (!Api.CertEnumSystemStore((int)storeLocation, IntPtr.Zero, IntPtr.Zero, enumerationCallback)) {
                throw new CryptoApiException(System.Runtime.InteropServices.Marshal.GetLastWin32Error(),
                    "Не удалось перечислить хранилища сертификатов.");
            }
        }

        /// <summary>
        /// Получение списка имён хранилищ сертификатов.
        /// </summary>
        /// <param name="storeLocation">
        /// Местоположение перечисляемых хранилищ сертификатов.
        /// </param>
        /// <returns>
        /// Список имён хранилищ сертификатов.
        /// </returns>
        public static string[] GetStoresList(CertificateStore.Location storeLocation)
        {
            List<string> result = new List<string>();
            // Names are gathered in the order the system reports them.
            EnumStores(storeLocation, result.Add);
            return result.ToArray();
        }
    }
}
