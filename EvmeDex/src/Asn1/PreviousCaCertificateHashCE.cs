using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение 
    /// Некоторые АИ выдают файлы сертификатов 1.3.6.1.4.1.311.21.2 – OID расширения PreviousCaCertificateHash.
    /// Оно содержит хеш предыдущего сертификата, выданного центром сертификации. 
    /// Наличие такого расширения значит, что был выполнен rekey ключевой пары центра сертификации, но необходимо использовать старый сертификат для выпуска КСОК для работы пользователей, имевших сертификаты, выданные данным центром сертификации до rekey ключевой пары.
    /// </summary>
    public class PreviousCaCertificateHashCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("1.3.6.1.4.1.311.21.2");

        // Инициализирует данные из расширения.
        internal PreviousCaCertificateHashCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            try
            {
                // The hash is expected as a DER OCTET STRING inside the extension value.
                hash_ = Asn1OctetString.GetInstance(Asn1Object.FromByteArray(bcExtension.Value.GetOctets()));
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения PreviousCaCertificateHash.", ex);
            }
        }


        /// <summary>
        /// Assigned only in the constructor, which throws if parsing fails.
        /// </summary>
        private readonly Asn1OctetString hash_;


        public override String ToString()
        {
            return Helpers.Hex.Encode(this.hash_.GetOctets(), 4);
        }
    }
}
