/*
 * Wraps a request attribute whose single value is a three-element sequence: a key spec integer, a
 * BMP string name and a bit string. The value constructor encodes that sequence under OID and goes
 * through the parsing constructor, so both routes fill the same three fields. The properties
 * return those fields or their text.
 */
using System;
using Org.BouncyCastle.Asn1.Pkcs;

namespace EvmeDex.Asn1
{
	public class EnrollmentCspRA : RequestAttribute
	{
		internal EnrollmentCspRA(AttributePkcs bcAttribute)
			: base(bcAttribute)
        {
            if ((bcAttribute.AttrValues).Count != 1) throw new ArgumentException("Поддерживаются только атрибуты с единственным значением.");
            var o = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(bcAttribute.AttrValues[0]);
            // The elements are taken by position: key spec, then name, then bit string.
            if (o.Count != 3) throw new ArgumentException("Требуется ASN.1-последовательность из 3-х элементов.");
            this.keySpec_ = new EvmeDex.Asn1.KeySpec(Org.BouncyCastle.Asn1.DerInteger.GetInstance(o[0]));
            this.cspName_ = Org.BouncyCastle.Asn1.DerBmpString.GetInstance(o[1]);
            // The bit string is kept wrapped in the project's BitString type, which is the type
            // CspEnrollmentSignature returns.
            this.cspSig_ = new EvmeDex.Asn1.BitString(Org.BouncyCastle.Asn1.DerBitString.GetInstance(o[2]));
        }

        /// <summary>
        /// The signature bytes are turned into a DER bit string through BitString.Raw before
        /// encoding.
        /// </summary>
        internal EnrollmentCspRA(KeySpec keySpec, string cspName, byte[] cspEnrollmentSignature)
            : this(RequestAttribute.Encode(OID.Raw,
                                           new Org.BouncyCastle.Asn1.DerSequence(new Org.BouncyCastle.Asn1.Asn1Encodable[]
                                               {
                                                   keySpec.Raw, new Org.BouncyCastle.Asn1.DerBmpString(cspName), (new EvmeDex.Asn1.BitString(cspEnrollmentSignature)).Raw
                                               })))
        { }

        /// <summary>
        ///   Несущий Объект Идентификатора Объекта (OID).
        /// </summary>
        public static readonly Oid OID = new Oid("1.3.6.1.4.1.311.13.2.2"); //OID of CspInformation

        /// <summary>
        /// These three fields are set only by the parsing constructor.
        /// </summary>
        private EvmeDex.Asn1.KeySpec keySpec_;
        private Org.BouncyCastle.Asn1.DerBmpString cspName_;
        private EvmeDex.Asn1.BitString cspSig_;

        /// <summary>
        ///   Спецификация ключа
        /// </summary>
        public EvmeDex.Asn1.KeySpec KeySpec { get { return this.keySpec_; } }
        /// <summary>
        ///   Название
        /// </summary>
        public string CspName { get { return this.cspName_.GetString(); } }
        /// <summary>
        ///   Подпись
        /// </summary>
		public EvmeDex.Asn1.BitString CspEnrollmentSignature { get { return this.cspSig_; } }

        /// <summary>
        /// KeySpec.ToString throws for integers other than 0, 1 and 2, so such an attribute parses
        /// but fails here when printed.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("Спецификация Ключа: ").Append(this.KeySpec.ToString()).Append(System.Environment.NewLine);
            sb.Append("Название: ").Append(this.CspName).Append(System.Environment.NewLine);
            sb.Append("Подпись: ").Append(this.CspEnrollmentSignature.ToString());
            return sb.ToString();
        }
	}
}
