namespace EvmeDex.Asn1
{
	using System.Collections.Generic;

	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.Ess;

	/// <summary>
	/// Signing Certificate is a signed attribute object type that was added so that the identity
	/// of the signer certificate cannot be easily replaced. The elements of Signing Certificate
	/// are the following:
	/// 
	/// certs certificate identifiers for each cert of the certificate path, where certs[0] contains
	/// the cert identifier of the signer certificate.
	/// 
	/// policies An optional field that can contain a sequence of policy information terms, by
	/// which the signer claims he issued the signature under a given policy.
	/// </summary>
	public class SigningCertificate
	{
		internal Org.BouncyCastle.Asn1.Ess.SigningCertificate Raw
		{
			get;
			private set;
		}

		internal SigningCertificate(Org.BouncyCastle.Asn1.Ess.SigningCertificate signingCertificate)
		{
			this.Raw = signingCertificate;
		}

		/// <summary>
		/// Создает атрибут сертификата подписчика из DER-представления.
		/// </summary>
		/// <param name="derEncodedSigningCertificate">DER-представление атрибута сертификата подписчика.</param>
		public SigningCertificate(byte[] derEncodedSigningCertificate)
		{
			// The input must be a DER SigningCertificate sequence. Parsing failures propagate as
			// exceptions.
			this.Raw = Org.BouncyCastle.Asn1.Ess.SigningCertificate.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(derEncodedSigningCertificate));
		}

		/// <summary>
		/// Создает атрибут сертификата подписчика.
		/// </summary>
		/// <param name="certificateId">Идентификатор сертификата подписчика.</param>
		public SigningCertificate(EssCertificateId certificateId)
		{
			// Builds a certs list holding only the signer's identifier, with no policies. The
			// signer ends up at certs[0].
			this.Raw = new Org.BouncyCastle.Asn1.Ess.SigningCertificate(certificateId.Raw);
		}

		/// <summary>
		/// DER-представление атрибута сертификата подписчика.
		/// </summary>
		public byte[] DerEncoding
		{
			get { return this.Raw.GetEncoded(); }
		}

		/// <summary>
		/// Идентификаторы сертификатов, указанных в атрибуте сертификата подписчика.
		/// </summary>
		public IEnumerable<EssCertificateId> CertificateIds
		{
			get
			{
				// Enumerated lazily in stored order, so the first item is the signer certificate's
				// identifier. Every enumeration creates new wrappers.
				foreach (var certificateId in this.Raw.GetCerts())
				{
					yield return new EssCertificateId(certificateId);
				}
			}
		}
	}
}
