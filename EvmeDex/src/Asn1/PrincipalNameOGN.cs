/*
 * User principal name stored as a string other-name under the fixed OID below. The internal
 * constructor wraps a parsed name, and the public one passes this OID and the UPN to StringOGN.
 */
using Org.BouncyCastle.Asn1;

namespace EvmeDex.Asn1
{

    /// <summary>
    /// UPN, описанный в [MS-WCCE], раздел 2.2.2.7.7.3
    /// </summary>
    public class PrincipalNameOGN : StringOGN
    {
        public static readonly Oid OID = new Oid("1.3.6.1.4.1.311.20.2.3");

        internal PrincipalNameOGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
        }

        public PrincipalNameOGN(string upn) :
            base(OID, upn)
        {
        }
    }
}
