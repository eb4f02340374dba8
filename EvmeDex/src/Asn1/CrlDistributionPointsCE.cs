/*
 * Parses a CRL Distribution Points extension into the library's CrlDistPoint at construction, so
 * malformed content fails there. ToString is not overridden, so the text form is the base class's
 * hex of the raw value.
 */
using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «CRL Distribution Points».
    /// </summary>
    public class CrlDistributionPointsCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("2.5.29.31");

        private readonly CrlDistPoint cdp_;

        // Инициализирует данные из расширения.
        internal CrlDistributionPointsCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            try
            {
                var asn1_input = new Asn1InputStream(new MemoryStream(bcExtension.Value.GetOctets()));
                cdp_ = CrlDistPoint.GetInstance(asn1_input.ReadObject());
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения CrlDistributionPoints.", ex);
            }
        }
    }
}
