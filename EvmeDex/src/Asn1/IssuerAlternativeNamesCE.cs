/*
 * Parses an Issuer Alternative Names extension and wraps the library's GeneralNames in the
 * GeneralNames type of this namespace. Both the property and ToString expose that wrapped value.
 */
using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «Issuer Alternatvie Names».
    /// </summary>
    public class IssuerAlternativeNamesCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("2.5.29.18");

        private GeneralNames names_;

        // Инициализирует данные из расширения.
        internal IssuerAlternativeNamesCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            try
            {
                // Only the first ASN.1 object in the octets is read. Parse failures are rethrown
                // as a general Exception with the original inside.
                var asn1_input = new Asn1InputStream(new MemoryStream(bcExtension.Value.GetOctets()));
                names_ = new GeneralNames(Org.BouncyCastle.Asn1.X509.GeneralNames.GetInstance(asn1_input.ReadObject()));
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения IssuerAlternativeNames.", ex);
            }
        }

        public GeneralNames GeneralNames { get { return names_; } }

        public override String ToString()
        {
            return names_.ToString();
        }
    }
}
