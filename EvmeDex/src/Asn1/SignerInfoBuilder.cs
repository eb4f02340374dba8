namespace EvmeDex.Asn1
{
	using System;
	using System.Diagnostics.CodeAnalysis;

	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.Cms;
	using Org.BouncyCastle.Asn1.X509;

	using EvmeDex.Helpers;

	/// <summary>
	/// Defines a static class that simplifies the construction of 
	/// SignerInfo
	/// objects.
	/// </summary>
	public static class SignerInfoBuilder
	{
		/// <summary>
		/// Assembles a 
		/// SignerInfo
		/// object.
		/// </summary>
		/// <param name="signatureValue">The calculated data signature.</param>
		/// <param name="signerCertificate">The certificate of the data signer.</param>
		/// <param name="hashAlgorithm">The hash algorithm that was used when signing.</param>
		/// <param name="signatureAlgorithm">The public key algorithm that was used when signing.</param>
		/// <returns>
		/// The result of the assembly, a <see cref="SignerInfo"/> struct object representing 
		/// SignerInfo
		/// , which includes the data signature and other additional fields.
		/// </returns>
		public static SignerInfo AssembleSignerInfo([NotNull] byte[] signatureValue,
			[NotNull] Certificate signerCertificate, [NotNull] Algorithm hashAlgorithm, [NotNull] Algorithm signatureAlgorithm)
		{
			// This overload identifies the signer by subject key identifier, so the certificate
			// must carry that extension.
			if (signerCertificate.Extensions == null)
			{
				throw new ArgumentException("В сертификате отсутствуют расширения.");
			}

			var subjectKeyIdentifierExtension = (SubjectKeyIdentifierCE) signerCertificate.Extensions.Find(SubjectKeyIdentifierCE.OID);
			if (subjectKeyIdentifierExtension == null)
			{
				throw new ArgumentException(string.Format("В сертификате отсутствует расширение {0}.", SubjectKeyIdentifierCE.OID.ToString(true)));
			}
			var keyIdentifier = subjectKeyIdentifierExtension.KeyId;
			// Only 20-byte key identifiers are accepted. Any other length is rejected before
			// anything is built.
			if (keyIdentifier.Length != 20)
			{
				throw new ArgumentException("Требуется 20-ти байтовый идентификатор ключа.", "subjectKeyIdentifier");
			}

			var encryptedDigest = new DerOctetString(signatureValue);
			// An octet-string identifier is the subjectKeyIdentifier choice of SignerIdentifier,
			// which CMS pairs with SignerInfo version 3.
			var signerIdentifier = new SignerIdentifier(new DerOctetString(keyIdentifier));
			// No signed attributes are included here, so signatureValue must be computed over the
			// content itself.
			return new SignerInfo(
				encryptedDigest,
				signerIdentifier,
				hashAlgorithm,
				signatureAlgorithm,
				null);
		}

		/// <summary>
		/// Assembles a 
		/// SignerInfo
		/// object.
		/// </summary>
		/// <param name="signatureValue">The calculated data signature.</param>
		/// <param name="signerCertificate">The certificate of the data signer.</param>
		/// <param name="derEncodedAuthenticatedAttributes">The set of authenticated attributes encoded
		/// with DER-encoding.</param>
		/// <param name="hashAlgorithm">The hash algorithm that was used when signing.</param>
		/// <param name="signatureAlgorithm">The public key algorithm that was used when signing.</param>
		/// <returns>
		/// The result of the assembly, a <see cref="SignerInfo"/> struct object representing 
		/// SignerInfo
		/// , which includes the data signature and other additional fields.
		/// </returns>
		[NotNull]
		public static SignerInfo AssembleSignerInfo(
			[NotNull] byte[] signatureValue, [NotNull] Certificate signerCertificate, [NotNull] Algorithm hashAlgorithm, [NotNull] Algorithm signatureAlgorithm, [CanBeNull] byte[] derEncodedAuthenticatedAttributes)
		{
			var encryptedDigest = new DerOctetString(signatureValue);
			// The issuerAndSerialNumber form needs no extensions, unlike the key-identifier
			// overload.
			var signerIdentifier = new SignerIdentifier(new IssuerAndSerialNumber(signerCertificate.Raw.Issuer, signerCertificate.Raw.SerialNumber));

			// When attributes are present, signatureValue must be computed over exactly their DER
			// SET encoding, as returned by AssembleAuthenticatedAttributes.
			Asn1Set authenticatedAttributes = null;
			if(derEncodedAuthenticatedAttributes != null)
			{
				// The bytes must decode to a SET. GetInstance throws for other ASN.1 types.
				authenticatedAttributes = Org.BouncyCastle.Asn1.Asn1Set.GetInstance(
					Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(derEncodedAuthenticatedAttributes));
			}

			return new SignerInfo(encryptedDigest, signerIdentifier, hashAlgorithm, signatureAlgorithm, authenticatedAttributes);
		}

		/// <summary>
		/// Assembles a DER-encoded representation of the Authenticated Attributes 
		/// that are included in the SignerInfo
		/// object.
		/// </summary>
		/// <param name="content">The data for which the signature will be calculated.</param>
		/// <param name="contentType">The OID of type of data for which the signature will be calculated.</param>
		/// <param name="hashAlgorithm">The object representing the hash algorithm that will be used.</param>
		/// <param name="signerCertificate">The certificate of the data signer.</param>
		/// <returns>A DER-encoded representation of the Authenticated Attributes (encoded as a 
		/// Set
		/// object) that are included in the SignerInfo
		/// object.</returns>
		[NotNull]
		public static byte[] AssembleAuthenticatedAttributes(
			[NotNull] byte[] content, [NotNull] Oid contentType, [NotNull] Algorithm hashAlgorithm, [NotNull] Certificate signerCertificate)
		{
			// The content-type attribute value is the DER encoding of the OID itself.
			var contentTypeAttribute = new Attribute(KnownCmsAttributes.ContentType, contentType.Raw.GetEncoded());
			// This digest must use the same algorithm as the digestAlgorithm later put into
			// SignerInfo, or messageDigest will not match on verification.
			var contentDigest = Hasher.ComputeHash(content, hashAlgorithm.Oid);
			var messageDigestAttribute = new Attribute(KnownCmsAttributes.MessageDigest, new DerOctetString(contentDigest).GetEncoded());

			// The certificate identifier is always hashed with SHA-1, whatever hashAlgorithm is.
			var essCertificateId = new EssCertificateId(signerCertificate);
			var signingCertificate = new SigningCertificate(essCertificateId);
			var signingCertificateAttribute = new Attribute(KnownCmsAttributes.SigningCertificate, signingCertificate.DerEncoding);

			// DER orders SET elements by their encodings, so the order of this array does not
			// decide the output order.
			var attributes = new DerSet(new[]
			{
				contentTypeAttribute.Raw,
				messageDigestAttribute.Raw,
				signingCertificateAttribute.Raw
			});
			// These exact bytes are what gets signed. They must be passed unchanged to the
			// AssembleSignerInfo overload that accepts attributes.
			return attributes.GetEncoded();
		}
	}
}
