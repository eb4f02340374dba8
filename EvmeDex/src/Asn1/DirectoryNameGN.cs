/*
 * Wraps a general name whose payload is an X.509 name. The constructor converts it once into a
 * DistinguishedName, and both Dn and ToString expose that DistinguishedName.
 */
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    public class DirectoryNameGN : GeneralName
    {

        /// <summary>
        /// Синтаксис: RFC4514
        /// </summary>
        [NotNull]
        public DistinguishedName Dn { get; private set; }

        internal DirectoryNameGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
            Dn = new DistinguishedName(X509Name.GetInstance(bcName.Name));
        }

        public override string ToString()
        {
            return Dn.ToString();
        }
    }
}
