/*
 * Wraps a time-stamp token held as a CMS message. SignedData parses the message again on every
 * read. TimeStampTokenInfo takes that SignedData's encapsulated content and decodes it as TSTInfo,
 * so each access repeats both parses.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;

namespace EvmeDex.Asn1
{
	public class TimeStampToken
	{
	    private readonly CmsMessage timeStampToken_;

		public TimeStampToken(CmsMessage timeStampToken)
		{
			this.timeStampToken_ = timeStampToken;
		}

		/// <summary>
		/// The bytes are parsed at once into a CmsMessage.
		/// </summary>
		public TimeStampToken(byte[] derEncodedTimeStampToken)
		{
		    this.timeStampToken_ = new CmsMessage(derEncodedTimeStampToken);
		}

		public byte[] DerEncoding
		{
			get
			{
				return this.timeStampToken_.DerEncoding;
			}
		}

		public CmsMessage CmsMessage
		{
			get
			{
				return this.timeStampToken_;
			}
		}

		public SignedData SignedData
		{
			get
			{
				return (new SignedData(this.timeStampToken_.ContentData));
			}
		}

		public TimeStampTokenInfo TimeStampTokenInfo
		{
			get
			{
				return new TimeStampTokenInfo(this.SignedData.EncapsulatedContentData);
			}
		}
	}
}
