/*
 * Parses a Key Usage extension into its integer bit mask. ToString prints the mask in hex followed
 * by the names of the recognised bits. A second constructor builds a critical extension from a
 * mask and parses it back through the first.
 */
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «Ключевого Использования».
    /// </summary>
    public class KeyUsageCE : CertificateExtension
    {
        public readonly static Oid OID = new Oid("2.5.29.15");

        /// <summary>
        /// Maps each bit flag to its display name and is filled once by the static constructor.
        /// ToString walks it in the dictionary's enumeration order.
        /// </summary>
        private readonly static System.Collections.Generic.Dictionary<int, String> KnownUsages =
            new System.Collections.Generic.Dictionary<int, String>(9);
        static KeyUsageCE()
        {
            KnownUsages.Add(Org.BouncyCastle.Asn1.X509.KeyUsage.DigitalSignature, "Цифровая Подпись");
            KnownUsages.Add(Org.BouncyCastle.Asn1.X509.KeyUsage.NonRepudiation, "Неотрекаемость");
            KnownUsages.Add(Org.BouncyCastle.Asn1.X509.KeyUsage.KeyEncipherment, "Шифрование Ключей");
            KnownUsages.Add(Org.BouncyCastle.Asn1.X509.KeyUsage.DataEncipherment, "Шифрование Данных");
            KnownUsages.Add(Org.BouncyCastle.Asn1.X509.KeyUsage.KeyAgreement, "Обмен Ключами");
            KnownUsages.Add(Org.BouncyCastle.Asn1.X509.KeyUsage.KeyCertSign, "Подписывание Сертификатов");
            KnownUsages.Add(Org.BouncyCastle.Asn1.X509.KeyUsage.CrlSign, "Подписывание Списков Отзыва (CRL)");
            KnownUsages.Add(Org.BouncyCastle.Asn1.X509.KeyUsage.EncipherOnly, "Только Шифрование");
            KnownUsages.Add(Org.BouncyCastle.Asn1.X509.KeyUsage.DecipherOnly, "Только Дешифрование");
        }

        private readonly int usage_;
        
        // Инициализирует данные из расширения.
        internal KeyUsageCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            try
            {
                // The mask uses the library's KeyUsage flag values, for example DigitalSignature
                // 0x80, KeyCertSign 0x04 and CrlSign 0x02.
                usage_ = Org.BouncyCastle.Asn1.X509.KeyUsage.GetInstance(bcExtension).IntValue;
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения KeyUsage.", ex);
            }
        }

        // Инициализация значением.
        internal KeyUsageCE(int keyUsage) : this
            (new X509Extension(true, new DerOctetString(new Org.BouncyCastle.Asn1.X509.KeyUsage(keyUsage)))) { }

        /// <summary>
        /// Маска использования из набора Org.BoncyCastle.Asn1.X509.KeyUsage.
        /// </summary>
        public int KeyUsage { get { return usage_; } }


        /// <summary>
        /// Печатает расширение в виде шестнадцатиричной маски и списка известных использований.
        /// </summary>
        public override String ToString()
        {
            // A mask of 0x86 matches those three flags. When the dictionary yields them in
            // insertion order, the text is "0x86: Цифровая Подпись, Подписывание Сертификатов,
            // Подписывание Списков Отзыва (CRL)".
            var builder = new System.Text.StringBuilder("0x" + usage_.ToString("X") + ":");
            foreach (var kv in KnownUsages)
            {
                if ((kv.Key & usage_) != 0)
                {
                    builder.Append(" ");
                    builder.Append(kv.Value);
                    builder.Append(",");
                }
            }

            // Removes the last character. That is the trailing comma when any bit matched, and
            // otherwise the colon, so a mask of 0 gives "0x0".
            return builder.ToString(0, builder.Length - 1);
        }
    }
}
