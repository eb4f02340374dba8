using Org.BouncyCastle.Asn1;

namespace EvmeDex.Asn1
{

    /// <summary>
    /// Идентификатор услуги Интернет-порталов доверительных услуг (см. [TP])
    /// Объектный идентификатор является строкой вида urn:oid:1.2.643.3.7.3.4.2.1.1
    /// </summary>
    public class TrustPortalServiceIdOGN : StringOGN
    {
        /// <summary>
        /// Identifier of this other name; decoding and encoding come from StringOGN.
        /// </summary>
        public static readonly Oid OID = new Oid("1.2.643.3.7.3.4.2.1.1");

        internal TrustPortalServiceIdOGN(Org.BouncyCastle.Asn1.X509.GeneralName bcName) :
            base(bcName)
        {
        }

        public TrustPortalServiceIdOGN(string id) :
            base(OID, id)
        {
        }
    }
}
