/*
 * Holds the DER integer that selects the key use, with 0, 1 and 2 mapped to the KeySpecTag
 * members. Equals and GetHashCode both go to the wrapped DerInteger, so two instances built apart
 * for the same number compare equal.
 */
using System;
using Org.BouncyCastle.Asn1;

namespace EvmeDex.Asn1
{
	public class KeySpec
	{
        /// <summary>
        /// The integer is stored as given, with no range check, so values outside KeySpecTag are
        /// kept.
        /// </summary>
        internal KeySpec(DerInteger bcKeySpec)
        {
            this.keySpec_ = bcKeySpec;
        }

        internal KeySpec(KeySpecTag keySpec)
        {
            this.keySpec_ = new Org.BouncyCastle.Asn1.DerInteger((int)keySpec);
        }

        public static readonly KeySpec Both = new KeySpec(KeySpec.KeySpecTag.Both); //AT_KEYEXCHANGE | AT_SIGNATURE
        public static readonly KeySpec KeyExchange = new KeySpec(KeySpec.KeySpecTag.KeyExchange); //AT_KEYEXCHANGE
        public static readonly KeySpec Signature = new KeySpec(KeySpec.KeySpecTag.Signature); //AT_SIGNATURE

		private DerInteger keySpec_;

        internal DerInteger Raw { get { return this.keySpec_; } }
        /// <summary>
        /// The cast does not check the range: an encoded 7 becomes (KeySpecTag)7, which no named
        /// member matches.
        /// </summary>
        public KeySpecTag Value { get { return (KeySpecTag)(this.keySpec_.Value).IntValue; } }

        public enum KeySpecTag
        {
            Both = 0, //AT_KEYEXCHANGE | AT_SIGNATURE
            KeyExchange = 1, //AT_KEYEXCHANGE
            Signature = 2, //AT_SIGNATURE
        }

        /// <summary>
        /// Any value other than the three named members throws ArgumentException.
        /// </summary>
        public override string ToString()
        {
            switch (this.Value)
            {
                case KeySpec.KeySpecTag.Both: return "AT_KEYEXCHANGE | AT_SIGNATURE";
                case KeySpec.KeySpecTag.KeyExchange: return "AT_KEYEXCHANGE";
                case KeySpec.KeySpecTag.Signature: return "AT_SIGNATURE";
                default: throw new System.ArgumentException(string.Format("Неизвестное значение перечислимого типа KeySpec.KeySpecTag: {0}.", this.Value));
            }
        }
        public override int GetHashCode()
        {
            return this.keySpec_.GetHashCode();
        }
        /// <summary>
        /// Returns false for null and for objects of other types; otherwise it compares the wrapped
        /// integers.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o == null || (o is KeySpec) == false)
            {
                return false;
            }
            return object.Equals(this.keySpec_, (o as KeySpec).keySpec_);
        }
	}
}
