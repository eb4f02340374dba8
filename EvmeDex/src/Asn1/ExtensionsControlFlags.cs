namespace EvmeDex.Asn1
{
    using System;

    /// <summary>
    /// Флаги, управляющие набором расширений, которые CertificateRequestBuilder помещает в данные запроса.
    /// </summary>
    [Flags]
    public enum ExtensionsControlFlags
    {
        /// <summary>
        /// Только расширения, заданные данными запроса.
        /// </summary>
        NoFlag = 0
    }
}
