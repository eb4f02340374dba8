using System;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
	public class CertificateExtensionsRA : RequestAttribute
	{
		internal CertificateExtensionsRA(AttributePkcs bcAttribute)
			: base(bcAttribute)
        {
            // Only a single-valued attribute is accepted, because the value is read as one
            // X509Extensions structure.
            if ((bcAttribute.AttrValues).Count != 1) throw new ArgumentException("Поддерживаются только атрибуты с единственным значением.");
            this.exts_ = new EvmeDex.Asn1.CertificateExtensions(X509Extensions.GetInstance(bcAttribute.AttrValues[0]));
        }

        /// <summary>
        /// Always encodes under the RSA identifier, even though the Microsoft identifier is also
        /// parsed.
        /// </summary>
        internal CertificateExtensionsRA(X509Extensions certExts)
            : this(RequestAttribute.Encode(CertificateExtensionsRA.OID_RSA.Raw, certExts))
        { }

        /// <summary>
        ///   Несущий Объект Идентификатора Объекта (OID) для Certificate Server Attribute Microsoft.
        /// </summary>
        public static readonly Oid OID_MS = new Oid("1.3.6.1.4.1.311.2.1.14"); // Certificate Server Attribute, MS
        /// <summary>
        ///   Несущий Объект Идентификатора Объекта (OID) для RSA.
        /// </summary>
        public static readonly Oid OID_RSA = new Oid("1.2.840.113549.1.9.14"); //Certificate Server Attribute, RSA

        private EvmeDex.Asn1.CertificateExtensions exts_;

        /// <summary>
        ///   Расширения
        /// </summary>
        public EvmeDex.Asn1.CertificateExtensions Extensions { get { return this.exts_; } }

        public override string ToString()
        {
            // Reports only the number of extensions, not their contents.
            return "Количество Расширений: " + this.exts_.Count;
        }
	}
}
