namespace EvmeDex.Asn1
{
	using System;

	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.Ess;
	using Org.BouncyCastle.Asn1.X509;

	using EvmeDex.Helpers;

	/// <summary>
	/// Объектная модель сертификата в контексте 
	/// ESS (расширения CMS)
	/// .
	/// </summary>
	public class EssCertificateId
	{
		internal EssCertID Raw
		{
			get;
			private set;
		}

		internal EssCertificateId(EssCertID certificateId)
		{
			this.Raw = certificateId;
		}

		/// <summary>
		/// Создает объектную модель сертификата в контексте 
		/// ESS (расширения CMS)
		/// .
		/// </summary>
		/// <param name="derEncodedCertificateId">Данные об идентификаторе сертификата в контексте 
		/// ESS (расширения CMS)
		/// .</param>
		public EssCertificateId(byte[] derEncodedCertificateId)
		{
			this.Raw = EssCertID.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(derEncodedCertificateId));
		}

		/// <summary>
		/// Создает объектную модель сертификата в контексте 
		/// ESS (расширения CMS)
		/// .
		/// </summary>
		/// <param name="certificate">Сертификат, которому должен соответствовать объект.</param>
		public EssCertificateId(Certificate certificate)
		{
			// The ESS signing-certificate identifier uses SHA-1 for its certHash, independent of
			// the hash used for the signature.
			var certificateHash = Hasher.ComputeHash(certificate.DerEncoding, KnownCryptoAlgorithms.Sha1Hash);
			// The issuer is stored as a directoryName GeneralName. CertificateIssuer relies on
			// this when it reads the first name back as DirectoryNameGN.
			var generalNames = new Org.BouncyCastle.Asn1.X509.GeneralNames(new Org.BouncyCastle.Asn1.X509.GeneralName(certificate.Raw.Issuer));
			var issuerSerial = new IssuerSerial(generalNames, certificate.Raw.SerialNumber);
			this.Raw = new EssCertID(certificateHash, issuerSerial);
		}

		/// <summary>
		/// DER-представление объекта.
		/// </summary>
		public byte[] DerEncoding
		{
			get { return this.Raw.GetEncoded(); }
		}

		/// <summary>
		/// Хэш сертификата.
		/// </summary>
		public byte[] CertificateHash
		{
			get { return this.Raw.GetCertHash(); }
		}

		/// <summary>
		/// Серийный номер сертификата.
		/// </summary>
		/// <remarks>
		/// Используется кодировка HEX.
		/// </remarks>
		public string CertificateSerialNumber
		{
			// PositiveValue drops the sign. ToString(16) has no leading zeros, so serial 0x0A
			// gives "A" and 0x1F2 gives "1F2".
			get { return this.Raw.IssuerSerial.Serial.PositiveValue.ToString(16).ToUpper(); }
		}

		/// <summary>
		/// Отличительное имя издателя сертификата.
		/// </summary>
		public DistinguishedName CertificateIssuer
		{
			get
			{
				// Only the first issuer name is read. The cast throws InvalidCastException if that
				// name is not a directoryName.
				var generalName = GeneralName.CreateInstance(this.Raw.IssuerSerial.Issuer.GetNames()[0]);
				return ((DirectoryNameGN)generalName).Dn;
			}
		}
	}
}
