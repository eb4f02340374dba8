namespace EvmeDex.Asn1
{
    using Org.BouncyCastle.Asn1;

    using EvmeDex.Helpers;

    /// <summary>
    /// Битовая строка ASN.1 (BIT STRING).
    /// </summary>
    public class BitString
    {
        internal DerBitString Raw { get; private set; }

        internal BitString(DerBitString bcBitString)
        {
            Raw = bcBitString;
        }

        public BitString(byte[] bytes)
            : this(new DerBitString(bytes))
        {
        }

        /// <summary>
        /// unusedBits - число неиспользуемых битов в последнем байте (0..7).
        /// </summary>
        public BitString(byte[] bytes, int unusedBits)
            : this(new DerBitString(bytes, unusedBits))
        {
        }

        /// <summary>
        /// Содержимое битовой строки (без байта числа неиспользуемых битов).
        /// </summary>
        public byte[] Bytes
        {
            get { return Raw.GetBytes(); }
        }

        /// <summary>
        /// Число неиспользуемых битов в последнем байте.
        /// </summary>
        public int UnusedBits
        {
            get { return Raw.PadBits; }
        }

        /// <summary>
        /// Содержимое в шестнадцатеричном виде блоками по 4 символа.
        /// </summary>
        public override string ToString()
        {
            return Hex.Encode(Bytes, 4);
        }
    }
}
