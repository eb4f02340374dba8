namespace EvmeDex.Asn1
{
	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.Cms;

	/// <summary>
	/// Сообщение 
	/// CMS
	/// .
	/// </summary>
	public class CmsMessage
	{
		internal ContentInfo Raw
		{
			get;
			private set;
		}

		internal CmsMessage(ContentInfo contentInfo)
		{
			this.Raw = contentInfo;
		}

		/// <summary>
		/// Создает сообщение CMS из DER-представления.
		/// </summary>
		/// <param name="derEncodedMessage">DER-представление сообщения CMS.</param>
		public CmsMessage(byte[] derEncodedMessage)
		{
			// The input must be a single DER-encoded ContentInfo sequence. GetInstance rejects
			// other ASN.1 types.
			this.Raw = ContentInfo.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(derEncodedMessage));
		}

		/// <summary>
		/// Создает сообщение CMS.
		/// </summary>
		/// <param name="derEncodedContent">DER-представлениее содержимого сообщения CMS.</param>
		/// <param name="contentType">Тип содержимого сообщения CMS.</param>
		public CmsMessage(Oid contentType, byte[] derEncodedContent)
		{
			// The content is parsed back into an ASN.1 object, so it must be one complete DER
			// value rather than raw bytes.
			this.Raw = new ContentInfo(contentType.Raw,
				Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(derEncodedContent));
		}

		/// <summary>
		/// DER-представление сообщения CMS.
		/// </summary>
		public byte[] DerEncoding
		{
			get { return this.Raw.GetEncoded(); }
		}

		/// <summary>
		/// Тип содержимого сообщения CMS.
		/// </summary>
		public Oid ContentType
		{
			get { return new Oid(this.Raw.ContentType); }
		}

		/// <summary>
		/// DER-представление содержимого сообщения CMS.
		/// </summary>
		public byte[] ContentData
		{
			// Content is optional in ContentInfo. When a message carries none, Raw.Content is null
			// and this getter throws.
			get { return this.Raw.Content.GetEncoded(); }
		}
	}
}
