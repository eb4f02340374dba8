/*
 * Wraps a time-stamp message imprint, which is a hash algorithm identifier plus a hash value.
 * HashAlgorithm builds a new Algorithm wrapper on every read, and HashedMessage returns the bytes
 * that BouncyCastle gives.
 */
using Org.BouncyCastle.Asn1;

namespace EvmeDex.Asn1
{
	public class MessageImprint
	{
		internal MessageImprint(Org.BouncyCastle.Asn1.Tsp.MessageImprint messageImprint)
		{
			this.Raw = messageImprint;
		}

		public MessageImprint(Algorithm hashAlgorithm, byte[] hashedMessage)
		{
			this.Raw = new Org.BouncyCastle.Asn1.Tsp.MessageImprint(hashAlgorithm.Raw, hashedMessage);
		}

		internal Org.BouncyCastle.Asn1.Tsp.MessageImprint Raw { get; private set; }

		public Algorithm HashAlgorithm
		{
			get
			{
				return new Algorithm(this.Raw.HashAlgorithm);
			}
		}

		public byte[] HashedMessage
		{
			get
			{
				return this.Raw.GetHashedMessage();
			}
		}
	}
}
