namespace EvmeDex.Asn1
{
    using Org.BouncyCastle.Asn1;

    /// <summary>
    /// Элемент otherName альтернативного имени, значением которого является строка
    /// (при кодировании - UTF8String под явным тегом [0]).
    /// </summary>
    public class StringOGN : OtherNameGN
    {
        private readonly string name_;

        internal StringOGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
            // Any ASN.1 string type is accepted when decoding; a non-string value makes the cast throw.
            name_ = ((IAsn1String) value_).GetString();
        }

        public StringOGN(Oid oid, string name) :
            this(new Org.BouncyCastle.Asn1.X509.GeneralName(Org.BouncyCastle.Asn1.X509.GeneralName.OtherName,
                new DerSequence(oid.Raw, new DerTaggedObject(true, 0, new DerUtf8String(name)))))
        {
        }

        /// <summary>
        /// Строковое значение элемента.
        /// </summary>
        public string Name
        {
            get { return name_; }
        }
    }
}
