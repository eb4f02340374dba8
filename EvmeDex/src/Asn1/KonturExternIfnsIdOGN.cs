/*
 * String-valued other-name under the fixed OID below. One constructor wraps a parsed BouncyCastle
 * name, and the other gives StringOGN this OID together with a caller's identifier.
 */
using Org.BouncyCastle.Asn1;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Идентификатор участника взаимодействия в рамках ППУ ИФНС
    /// </summary>
    public class KonturExternIfnsIdOGN : StringOGN
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.1.1.3.1");

        internal KonturExternIfnsIdOGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
        }

        public KonturExternIfnsIdOGN(string id) :
            base(OID, id)
        {
        }
    }
}
