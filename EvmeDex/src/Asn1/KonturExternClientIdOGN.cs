/*
 * Other-name general name carrying a string identifier under the fixed OID below. The internal
 * constructor wraps an already parsed name, and the public one passes OID and string to StringOGN.
 */
using Org.BouncyCastle.Asn1;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Идентификатор абонента ПП
    /// </summary>
    public class KonturExternClientIdOGN : StringOGN
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.1.1.1.1");

        internal KonturExternClientIdOGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
        }

        public KonturExternClientIdOGN(string id) :
            base(OID, id)
        {
        }
    }
}
