namespace EvmeDex
{
    using System.Collections.Generic;
    using System.Reflection;
    using PInvoke.CryptoApi;

    /// <summary>
    /// Регистрация в CryptoAPI областей применения сертификатов (расширенных назначений ключа),
    /// известных программе.
    /// </summary>
    public static class OidRegistrar
    {
        /// <summary>
        /// Регистрация всех назначений ключа из <see cref="KnownEkus"/> с их названиями
        /// из <see cref="OidRepository"/>.
        /// </summary>
        /// <exception cref="CryptoApiException">
        /// Не удалось зарегистрировать объектный идентификатор.
        /// </exception>
        public static void RegisterOids()
        {
            foreach (Oid eku in GetEkus()) {
                OidFacilities.RegisterOid(eku, OidCategory.EnhancedKeyUsage);
            }
        }

        /// <summary>
        /// Дерегистрация всех назначений ключа из <see cref="KnownEkus"/>.
        /// </summary>
        /// <exception cref="CryptoApiException">
        /// Не удалось дерегистрировать объектный идентификатор.
        /// </exception>
        public static void UnregisterOids()
        {
            foreach (Oid eku in GetEkus()) {
                OidFacilities.UnregisterOid(eku, OidCategory.EnhancedKeyUsage);
            }
        }

        /// <summary>
        /// Назначения ключа — все открытые статические поля типа <see cref="Oid"/> класса <see cref="KnownEkus"/>.
        /// </summary>
        private static IEnumerable<Oid> GetEkus()
        {
            foreach (FieldInfo field in typeof(KnownEkus).GetFields(BindingFlags.Public | BindingFlags.Static)) {
                if (field.FieldType == typeof(Oid)) {
                    yield return (Oid)field.GetValue(null);
                }
            }
        }
    }
}
