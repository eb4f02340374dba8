/*
 * String identifier stored as an other-name under the fixed OID below. The internal constructor
 * wraps a parsed name, and the public one hands StringOGN this OID and the identifier.
 */
using Org.BouncyCastle.Asn1;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Идентификатор абонента - старого учатника ОГКС
    /// </summary>
    public class KonturExternStatIdOGN : StringOGN
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.1.1.5.1");

        internal KonturExternStatIdOGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
        }

        public KonturExternStatIdOGN(string id) :
            base(OID, id)
        {
        }
    }
}
