/*
 * Registered-ID general name whose payload is an OID. The OID is converted once in the
 * constructor, and ToString shows its resolved name with the dotted value.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    public class RegisteredIdGN : GeneralName
    {

        internal RegisteredIdGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
            oid_ = new Oid(DerObjectIdentifier.GetInstance(bcName.Name));
        }

        public override string ToString()
        {
            return oid_.ToString(true);
        }

        private readonly Oid oid_;
    }
}
