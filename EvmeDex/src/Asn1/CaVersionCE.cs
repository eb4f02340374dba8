/*
 * Reads a CA Version extension that holds a single INTEGER and formats it as "v<a>.<b>" from the
 * integer's bytes.
 */
using System;
using EvmeDex.Helpers;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «CaVersion (Версия Центра Сертификации)».
    /// </summary>
    public class CaVersionCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("1.3.6.1.4.1.311.21.1");

        private readonly DerInteger ver_;

        // Инициализирует данные из расширения.
        internal CaVersionCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            try
            {
                ver_ = DerInteger.GetInstance(Asn1Object.FromByteArray(bcExtension.Value.GetOctets()));
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения CaVersion.", ex);
            }
        }

        public override String ToString()
        {
            // ToByteArray gives the minimal big-endian two's-complement bytes. So 5 becomes the
            // single byte 05, and 0x020001 becomes the three bytes 02 00 01.
            var ver = ver_.Value.ToByteArray();
            if (ver.Length == 1)
            {
                // One byte, for example the value 5, prints "v5.0".
                return String.Format("v{0}.0", ver[0]);
            }
            else if (ver.Length == 3)
            {
                // Three bytes print the last byte first, so 0x020001 gives "v1.2".
                return String.Format("v{0}.{1}", ver[2], ver[0]);
            }
            else
            {
                // Any other length throws. This includes two-byte values such as 200, which
                // ToByteArray encodes as 00 C8.
                throw new NotImplementedException("Неизвестный формат представления расширения CaVersion.");
            }
        }
    }
}
