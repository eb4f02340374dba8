using System;
using EvmeDex.Helpers;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение сертификата.
    /// </summary>
	public class CertificateExtension
	{
		// Object ID.
		private readonly Oid oid_;

		// Значение расширения.
		// Представляет собой примитив DER OCTET STRING.
		// Смотри RFC 3280.
		private readonly X509Extension ext_;

        // Создаёт расширение из сертификата X509.
		internal CertificateExtension (Oid oid, X509Extension bcExtension)
		{
			// The OID is stored apart from the extension because the wrapper itself does not carry
			// it. Subclasses always pass their own static OID here.
			oid_ = oid;
			ext_ = bcExtension;
		}

        // Представляет сырое расширение в виде ASN.1.
		internal Asn1Sequence Raw
		{
			// Rebuilds the Extension SEQUENCE: the critical flag is written only when true, so a
			// non-critical extension comes out as just OID and value.
			get { return Critical ?
				new DerSequence (oid_.Raw, DerBoolean.True, RawValue) :
				new DerSequence (oid_.Raw, RawValue);
			}
		}

        // Представляет сырое значение расширения в виде ASN.1.
		internal Asn1OctetString RawValue { get { return ext_.Value; } }

        /// <summary>
        /// Возвращает признак необходимости
        /// поддержки данного расширения для приложений.
        /// </summary>
        public bool Critical { get { return ext_.IsCritical; } }


        /// <summary>
        /// Возвращает Object ID расширения.
        /// </summary>
        public Oid Oid { get { return oid_; } }


        /// <summary>
        /// Возвращает значение расширения X509.
        /// </summary>
        public Byte[] Value { get { return ext_.Value.GetOctets(); } }

        
        /// <summary>
        /// Печатает представление расширения.
        /// </summary>
		public override String ToString ()
		{
			// The whole OCTET STRING content is printed as hex, including its inner DER encoding.
			// Subclasses override this with a decoded form.
			return Helpers.Hex.Encode (ext_.Value.GetOctets (), 4);
		}
	}
}
