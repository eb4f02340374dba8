namespace EvmeDex
{
    /// <summary>
    /// OID типов содержимого CMS (PKCS #7).
    /// </summary>
    public static class KnownCmsContentTypes
    {
        /// <summary>
        /// Данные (id-data).
        /// </summary>
        public static readonly Oid Data = new Oid("1.2.840.113549.1.7.1");

        /// <summary>
        /// Подписанные данные (id-signedData).
        /// </summary>
        public static readonly Oid SignedData = new Oid("1.2.840.113549.1.7.2");
    }
}
