namespace EvmeDex
{
    /// <summary>
    /// OID атрибутов подписанта CMS.
    /// </summary>
    public static class KnownCmsAttributes
    {
        /// <summary>
        /// Тип содержимого (id-contentType).
        /// </summary>
        public static readonly Oid ContentType = new Oid("1.2.840.113549.1.9.3");

        /// <summary>
        /// Хеш содержимого (id-messageDigest).
        /// </summary>
        public static readonly Oid MessageDigest = new Oid("1.2.840.113549.1.9.4");

        /// <summary>
        /// Сертификат подписанта ESS (id-aa-signingCertificate), с хешем SHA-1.
        /// </summary>
        public static readonly Oid SigningCertificate = new Oid("1.2.840.113549.1.9.16.2.12");

        /// <summary>
        /// Штамп времени подписи (id-aa-signatureTimeStampToken).
        /// </summary>
        public static readonly Oid TimeStampToken = new Oid("1.2.840.113549.1.9.16.2.14");
    }
}
