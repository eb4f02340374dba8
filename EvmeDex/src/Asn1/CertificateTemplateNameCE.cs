/*
 * Decodes a Certificate Template Name extension whose value is a single string, and keeps that
 * string as the extension's text form.
 */
using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «CertificateTemplateName (Имя Шаблона Сертификата)».
    /// </summary>
    public class CertificateTemplateNameCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("1.3.6.1.4.1.311.20.2");

        private String name_;

        // Инициализирует данные из расширения.
        internal CertificateTemplateNameCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            try
            {
                var asn1_input = new Asn1InputStream(new MemoryStream(bcExtension.Value.GetOctets()));
                Asn1Object obj = asn1_input.ReadObject();
                // Only BMPString, UTF8String and IA5String encodings are accepted. A
                // PrintableString value, for example, throws the ArgumentException below, which
                // the catch then wraps in a general Exception with the parse message.
                if (obj is DerBmpString)
                {
                    name_ = DerBmpString.GetInstance(obj).GetString();
                }
                else if (obj is DerUtf8String)
                {
                    name_ = DerUtf8String.GetInstance(obj).GetString();
                }
                else if (obj is DerIA5String)
                {
                    name_ = DerIA5String.GetInstance(obj).GetString();
                }
                else
                {
                    throw new ArgumentException("Кодировка расширения Certificate Template Name не поддерживатеся.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения CertificateTemplateName.", ex);
            }
        }

        public override String ToString()
        {
            // Returns the decoded name unchanged.
            return name_;
        }
    }
}
