using System;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Utilities;
using EvmeDex.Helpers;

namespace EvmeDex.Asn1
{
	/// <summary>
	/// A CMS signature with exactly one signer, together with a time-stamp token covering that
	/// signer's signature value.
	/// </summary>
	public class CadesTMessage
	{
        /// <summary>
        ///   Инициализирует новый экземпляр класса описания CAdES-T сообщения.
        /// </summary>
        /// <param name="cmsSignature">
        ///   CMS сообщение, содержащее данные и подпись.
        /// </param>
        /// <param name="timeStampToken">
        ///   Структура, содержащая время подписания.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///   <para><paramref name="cmsSignature"/> имеет значение <code>null</code>.</para>
        ///   <para>- или -</para>
        ///   <para><paramref name="timeStampToken"/> имеет значение <code>null</code>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        ///   <para><paramref name="cmsSignature"/> не поддерживается.</para>
        ///   <para>- или -</para>
        ///   <para><paramref name="timeStampToken"/> не поддерживается.</para>
        ///   <para>- или -</para>
        ///   <para><paramref name="timeStampToken"/> не удовлетворяет <paramref name="cmsSignature"/>.</para>
        /// </exception>
        public CadesTMessage([NotNull] CmsMessage cmsSignature, [NotNull] TimeStampToken timeStampToken)
            : this(null, cmsSignature, timeStampToken)
        { }

        /// <summary>
        ///   Инициализирует новый экземпляр класса описания CAdES-T сообщения.
        /// </summary>
        /// <param name="content">
        ///   Содержимое отсоединённой подписи, или <code>null</code>,
        ///   в случае, если содержимое присоединённое.
        /// </param>
        /// <param name="cmsSignature">
        ///   CMS сообщение, содержащее данные и подпись.
        /// </param>
        /// <param name="timeStampToken">
        ///   Структура, содержащая время подписания.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///   <para><paramref name="cmsSignature"/> имеет значение <code>null</code>.</para>
        ///   <para>- или -</para>
        ///   <para><paramref name="timeStampToken"/> имеет значение <code>null</code>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        ///   <para><paramref name="cmsSignature"/> не поддерживается.</para>
        ///   <para>- или -</para>
        ///   <para><paramref name="timeStampToken"/> не поддерживается.</para>
        ///   <para>- или -</para>
        ///   <para><paramref name="timeStampToken"/> не удовлетворяет <paramref name="cmsSignature"/>.</para>
        /// </exception>
        public CadesTMessage([CanBeNull] byte[] content, [NotNull] CmsMessage cmsSignature, [NotNull] TimeStampToken timeStampToken)
	    {
	        // Null when the content is carried inside the signature.
	        this.Content = content;
            var signedData = new SignedData(cmsSignature.ContentData);
            // The signature is kept without its content; the content is stored apart in Content.
            this.Signature = SignedDataAdapter.DetachSignatures(signedData, false);
			this.TimeStampToken = timeStampToken;
	        // Checks run after every field is set, so a message that fails them throws before it
	        // can be used.
	        this.CheckConsistency();
	    }

        /// <summary>
        ///   Инициализирует новый экземпляр класса описания CAdES-T сообщения.
        /// </summary>
        /// <param name="cadesTSignature">
        ///   Байтовый массив, содержащий CAdES-T подпись.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///   <para><paramref name="cadesTSignature"/> - имеет значение <code>null</code>.</para>
        /// </exception>
        /// <exception cref="ArgumentException">
        ///   <para><paramref name="cadesTSignature"/> не поддерживается.</para>
        /// </exception>
        public CadesTMessage([NotNull] CmsMessage cadesTSignature)
        {
            var signedData = new SignedData(cadesTSignature.ContentData);
            // For detached signatures this can be null.
            this.Content = signedData.EncapsulatedContentData;
            this.Signature = SignedDataAdapter.DetachSignatures(signedData, false);
            // Only the first signer is read here; CheckConsistency then rejects messages without
            // exactly one signer.
            var signerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo.GetInstance(this.Signature.Raw.SignerInfos[0]);
            if (signerInfo.UnauthenticatedAttributes != null)
            {
                foreach (Asn1Sequence attribute in signerInfo.UnauthenticatedAttributes)
                {
                    var attrId = DerObjectIdentifier.GetInstance(attribute[0]);
                    // ReSharper disable once PossibleNullReferenceException
                    if (attrId.Id.Equals(KnownCmsAttributes.TimeStampToken.Value))
                        this.TimeStampToken = new TimeStampToken(((Asn1Set)attribute[1])[0].GetEncoded());
                }
            }
            this.CheckConsistency();
        }

        private void CheckConsistency()
        {
            // SingleOrDefault throws on more than one signer; zero signers give null and are
            // handled next.
            var si = this.Signature.SignerInfos.SingleOrDefault();
            if (si == null) throw new ArgumentException("Поддерживаются CMS сообщения ровно с одной подписью.");
            if(this.TimeStampToken == null) throw new ArgumentException("Не найден атрибут, содержащий метку времени.");
            // The token must stamp the hash of the signature value, computed with the hash
            // algorithm the token names.
            var actualHash = Hasher.ComputeHash(si.Signature, this.TimeStampToken.TimeStampTokenInfo.MessageImprint.HashAlgorithm.Oid);
            if(Org.BouncyCastle.Utilities.Arrays.AreEqual(actualHash, this.TimeStampToken.TimeStampTokenInfo.MessageImprint.HashedMessage) == false)
                throw new ArgumentException("Метка времени не соответствует передаваемым данным.");
        }

        /// <summary>
        ///   Спооединённое содержимое подписи.
        /// </summary>
        [CanBeNull]
        public byte[] Content { get;
            private set;
        }

        /// <summary>
        ///   Подпись.
        /// </summary>
        [NotNull]
        public SignedData Signature { get;
            private set;
        }

        /// <summary>
        ///   Структура, содержащая время подписания.
        /// </summary>
        [NotNull]
        public TimeStampToken TimeStampToken { get;
            private set;
        }

        /// <summary>
        ///   Сериализует объект в форматы SignedCms.
        /// </summary>
		public CmsMessage Serialize()
		{
		    // Null content gives a ContentInfo without content, so a detached signature stays
		    // detached.
		    DerOctetString cont = Content != null ? new DerOctetString(Content) : null;
            var cis = new Org.BouncyCastle.Asn1.Cms.ContentInfo(this.Signature.Raw.EncapContentInfo.ContentType, cont);
            Org.BouncyCastle.Asn1.Cms.SignedData signedData = this.Signature.Raw;
		    // Only the first signer is rebuilt; the constructors ensure there is exactly one.
		    Org.BouncyCastle.Asn1.Cms.SignerInfo rawSignerInfo = InjectTimeStamp(Org.BouncyCastle.Asn1.Cms.SignerInfo.GetInstance(signedData.SignerInfos[0]));
		    var rawSignedData = new Org.BouncyCastle.Asn1.Cms.SignedData(
		        signedData.DigestAlgorithms, cis, signedData.Certificates,
                signedData.CRLs, new DerSet(rawSignerInfo));
            return SignedDataAdapter.CreateCmsMessage(new SignedData(rawSignedData));
		}

		private Org.BouncyCastle.Asn1.Cms.SignerInfo InjectTimeStamp(Org.BouncyCastle.Asn1.Cms.SignerInfo si)
		{
			// Existing unsigned attributes are copied first, and the time stamp is then added
			// after them.
			var unathAttrsVector = new Asn1EncodableVector();
		    var unauthAttrs = si.UnauthenticatedAttributes;
		    if (unauthAttrs != null)
		    {
		        foreach (Asn1Encodable attr in unauthAttrs)
		        {
		            var attrId = DerObjectIdentifier.GetInstance(Asn1Sequence.GetInstance(attr)[0]);
		            if (attrId.Id.Equals(KnownCmsAttributes.TimeStampToken.Value))
		                continue;
		            unathAttrsVector.Add(attr);
		        }
		    }
		    // If the signer already held a time-stamp token, it is replaced rather than kept
		    // alongside this one.
		    unathAttrsVector.Add(new Org.BouncyCastle.Asn1.Cms.Attribute(
		                             KnownCmsAttributes.TimeStampToken.Raw, 
		                             new DerSet(this.TimeStampToken.CmsMessage.Raw)));
			var unauthAttrsNew = new DerSet(unathAttrsVector);
		    // Signed attributes and the signature value are copied unchanged, so the new signer
		    // keeps the same signature.
		    return new Org.BouncyCastle.Asn1.Cms.SignerInfo(
		        si.SignerID, si.DigestAlgorithm, si.AuthenticatedAttributes,
                si.DigestEncryptionAlgorithm, si.EncryptedDigest, unauthAttrsNew);
		}
	}
}
