/*
 * E-mail general name: the public constructor encodes the address as an IA5String under the
 * rfc822Name tag, and the internal one reads it back through the base ToString. ToString adds a
 * label before the address.
 */
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;

namespace EvmeDex.Asn1
{
    public class Rfc822GN : AsciiStringGN
    {

        public Rfc822GN(string name) :
            base(new Org.BouncyCastle.Asn1.X509.GeneralName(new DerIA5String(name), Org.BouncyCastle.Asn1.X509.GeneralName.Rfc822Name))
        {
            name_ = name;
        }

        internal Rfc822GN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
            name_ = base.ToString();
        }

        public string Name => name_;

        public override string ToString()
        {
            return "Адрес электронной почты = " + Name;
        }

        readonly string name_;
    }
}
