using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex
{

    /// <summary>
    /// Примечания:
    /// - В составе дополнительных атрибутов не встречены описанные в [RFC4519] атрибуты
    /// localityName и jurisdictionLocalityName.
    /// - Атрибут DeviceSerialNumber (2.5.4.5), как определено в [X.520], имеет отношение к серийному
    /// номеру устройства и НЕ СЛЕДУЕТ ПУТАТЬ с атрибутами SerialNumber (2.5.4.5) и Dname
    /// </summary>
    /// <remarks>
    /// Ничего общего с <see cref="Org.BouncyCastle.Asn1.X509.X509Name"/>... 
    /// </remarks>
    public static class KnownDnAttributes
    {

        /// <summary>
        /// The fields below are all built from dotted strings, so they compare equal to any Oid
        /// with the same text.
        /// </summary>
        public static readonly Oid CommonName                   = new Oid("2.5.4.3");
        public static readonly Oid Surname                      = new Oid("2.5.4.4");
        /// <summary>
        /// Same dotted value as BouncyCastle's SerialNumber; the converter encodes it as
        /// PrintableString.
        /// </summary>
        public static readonly Oid DeviceSerialNumber           = new Oid("2.5.4.5");
        public static readonly Oid Country                      = new Oid("2.5.4.6");
        public static readonly Oid Locality                     = new Oid("2.5.4.7");
        public static readonly Oid State                        = new Oid("2.5.4.8");
        public static readonly Oid StreetAddress                = new Oid("2.5.4.9");
        public static readonly Oid Organization                 = new Oid("2.5.4.10");
        public static readonly Oid OrganizationalUnit           = new Oid("2.5.4.11");
        public static readonly Oid Title                        = new Oid("2.5.4.12");
        public static readonly Oid PostalAddress                = new Oid("2.5.4.16");
        public static readonly Oid PostalCode                   = new Oid("2.5.4.17");
        public static readonly Oid GivenName                    = new Oid("2.5.4.42");
        public static readonly Oid Initials                     = new Oid("2.5.4.43");
        public static readonly Oid GenerationQualifier          = new Oid("2.5.4.44");
        public static readonly Oid UniqueIdentifier             = new Oid("2.5.4.45");
        public static readonly Oid DomainNameQualifier          = new Oid("2.5.4.46");
        public static readonly Oid Pseudonym                    = new Oid("2.5.4.65");
        public static readonly Oid UserId                       = new Oid("0.9.2342.19200300.100.1.1");
        public static readonly Oid Rfc822Mailbox                = new Oid("0.9.2342.19200300.100.1.3");
        public static readonly Oid DomainComponent              = new Oid("0.9.2342.19200300.100.1.25");
        public static readonly Oid EmailAddress                 = new Oid("1.2.840.113549.1.9.1");
        public static readonly Oid UnstructuredName             = new Oid("1.2.840.113549.1.9.2");
        public static readonly Oid UnstructuredAddress          = new Oid("1.2.840.113549.1.9.8");
        /// <summary>
        /// The XEnroll converter encodes Inn and the two Fss numbers below as PrintableString.
        /// </summary>
        public static readonly Oid Inn                          = new Oid("1.2.643.3.131.1.1");
        public static readonly Oid FssInsurantRegNumber         = new Oid("1.2.643.3.141.1.1"); // Insurant Registration Number in Social Insurance Fund, 14 digits
        public static readonly Oid FssSubdivisionCode           = new Oid("1.2.643.3.141.1.2"); // Subdivision code of the Social Insurance Fund of Russia, 9 digits
    }
}
