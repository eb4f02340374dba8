namespace EvmeDex
{
    /// <summary>
    /// OID криптографических алгоритмов, используемых криптопровайдерами.
    /// </summary>
    public static class KnownCryptoAlgorithms
    {
        /// <summary>
        /// Алгоритм хеширования SHA-1.
        /// </summary>
        public static readonly Oid Sha1Hash = new Oid("1.3.14.3.2.26");

        /// <summary>
        /// Алгоритм открытого ключа RSA.
        /// </summary>
        public static readonly Oid RsaPublicKey = new Oid("1.2.840.113549.1.1.1");

        /// <summary>
        /// Алгоритм подписи SHA-1 с RSA.
        /// </summary>
        public static readonly Oid Sha1WithRsaSignature = new Oid("1.2.840.113549.1.1.5");

        /// <summary>
        /// Алгоритм хеширования ГОСТ Р 34.11-94.
        /// </summary>
        public static readonly Oid GostR3411Hash = new Oid("1.2.643.2.2.9");

        /// <summary>
        /// Алгоритм открытого ключа ГОСТ Р 34.10-2001.
        /// </summary>
        public static readonly Oid GostR3410x2001PublicKey = new Oid("1.2.643.2.2.19");

        /// <summary>
        /// Алгоритм подписи ГОСТ Р 34.11/34.10-2001.
        /// </summary>
        public static readonly Oid GostR3411WithGostR3410x2001Signature = new Oid("1.2.643.2.2.3");
    }
}
