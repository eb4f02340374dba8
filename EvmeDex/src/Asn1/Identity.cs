/*
 * Wraps an X.509 name as a DistinguishedName that is converted once in the constructor, and prints
 * it in the DistinguishedName default style.
 */
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    public class Identity
    {

        [NotNull]
        public DistinguishedName Dn => dn_;

        internal Identity(X509Name bcName)
        {
            dn_ = new DistinguishedName(bcName);
        }

        readonly DistinguishedName dn_;

        public override string ToString()
        {
            return dn_.ToString();
        }
    }
}
