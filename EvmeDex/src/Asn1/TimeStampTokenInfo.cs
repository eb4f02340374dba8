/*
 * Gives a read-only view of a BouncyCastle TstInfo. Each property builds a new wrapper, array or
 * value from Raw when it is read.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Tsp;

namespace EvmeDex.Asn1
{
	public class TimeStampTokenInfo
	{
		internal TimeStampTokenInfo(TstInfo timeStampTokenInfo)
		{
			this.Raw = timeStampTokenInfo;
		}

		public TimeStampTokenInfo(byte[] derEncodedTimeStampTokenInfo)
		{
			this.Raw = TstInfo.GetInstance(Asn1Object.FromByteArray(derEncodedTimeStampTokenInfo));
		}

		internal TstInfo Raw { get; private set; }

		public byte[] DerEncoding
		{
			get
			{
				return this.Raw.GetEncoded();
			}
		}

		public Oid PolicyId
		{
			get
			{
				return new Oid(this.Raw.Policy);
			}
		}

		public MessageImprint MessageImprint
		{
			get
			{
				return new MessageImprint(this.Raw.MessageImprint);
			}
		}

		public byte[] SerialNumber
		{
			get
			{
				// ToByteArray returns big-endian two's-complement bytes, so a positive serial
				// whose top bit is set gets a leading zero byte: 128 gives 00 80.
				return this.Raw.SerialNumber.Value.ToByteArray();
			}
		}

		public DateTime Time
		{
			get
			{
				return this.Raw.GenTime.ToDateTime();
			}
		}

		[CanBeNull]
		public byte[] Nonce
		{
			get
			{
				// The nonce field is optional, and when it is absent the result is null.
				if (this.Raw.Nonce == null) return null;
				return this.Raw.Nonce.Value.ToByteArray();
			}
		}
	}
}
