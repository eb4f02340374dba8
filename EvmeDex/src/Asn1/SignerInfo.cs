/*
 * Wraps a BouncyCastle CMS SignerInfo, built either by parsing DER bytes or from prepared parts,
 * and exposes its DER encoding and raw signature bytes. SignerInfoBuilder creates instances
 * through the internal parts constructor.
 */
namespace EvmeDex.Asn1
{
	using System.Diagnostics.CodeAnalysis;

	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.Cms;
	using Org.BouncyCastle.Asn1.X509;

	using EvmeDex.Helpers;

	/// <summary>
	/// Информация о подписчике подписанных данных.
	/// </summary>
	public class SignerInfo
	{
		internal Org.BouncyCastle.Asn1.Cms.SignerInfo Raw
		{
			get;
			private set;
		}

		internal SignerInfo(Org.BouncyCastle.Asn1.Cms.SignerInfo signerInfo)
		{
			this.Raw = signerInfo;
		}

		internal SignerInfo(
			[NotNull] Asn1OctetString encryptedDigest, [NotNull] SignerIdentifier signerIdentifier,
			[NotNull] Algorithm hashAlgorithm, [NotNull] Algorithm signatureAlgorithm, [CanBeNull] Asn1Set authenticatedAttributes)
		{
			// The last argument, the unsigned attributes, is always null here; a null
			// authenticatedAttributes likewise leaves the optional signed-attributes field out.
			this.Raw = new Org.BouncyCastle.Asn1.Cms.SignerInfo(
				signerIdentifier,
				hashAlgorithm.Raw,
				authenticatedAttributes,
				signatureAlgorithm.Raw,
				encryptedDigest,
				null);
		}

		/// <summary>
		/// Создает информацию подписчика из DER-представления.
		/// </summary>
		/// <param name="derEncodedSignerInfo">DER-представление информации подписчика.</param>
		public SignerInfo(byte[] derEncodedSignerInfo)
		{
			// Parsing happens once here, so malformed bytes fail in the constructor.
			this.Raw = Org.BouncyCastle.Asn1.Cms.SignerInfo.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(derEncodedSignerInfo));
		}

		/// <summary>
		/// DER-представление информации подписчика.
		/// </summary>
		public byte[] DerEncoding
		{
			get { return this.Raw.GetEncoded(); }
		}

		/// <summary>
		/// Подпись данных.
		/// </summary>
		public byte[] Signature
		{
			// GetOctets returns the signature bytes without the OCTET STRING tag and length.
			get { return this.Raw.EncryptedDigest.GetOctets(); }
		}
	}
}
