/*
 * Parses an Authority Key Identifier extension and exposes its three optional parts: the key
 * identifier, the issuer names and the issuer serial number. Each part is a string, and the string
 * is empty when the part is absent. ToString joins whichever parts are present into one line and
 * falls back to "--нет--" when none are.
 */
using System;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «Идентификатор Ключа Издателя».
    /// </summary>
    public class AuthorityKeyIdentifierCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("2.5.29.35");
        
        private AuthorityKeyIdentifier id_;
        
        // Инициализирует данные из расширения.
        internal AuthorityKeyIdentifierCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            // Library parse failures are rethrown as a general Exception, with the original as the
            // inner exception.
            try
            {
                id_ = AuthorityKeyIdentifier.GetInstance(bcExtension);
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения AuthorityKeyIdentifier.", ex);
            }
        }

        /// <summary>
        /// Возвращает идентификатор Ключа в шестнадцатиричном представлении.
        /// </summary>
        public String KeyId 
        { 
            get
            {
                if (id_.GetKeyIdentifier() == null)
                {
                    return "";
                }
                else
                {
                    // Passes 0 as the second argument to Helpers.Hex.Encode, while ToString passes
                    // 4, so the two forms of the same identifier can differ.
                    return Helpers.Hex.Encode(id_.GetKeyIdentifier(), 0);
                }
            }
        }

        /// <summary>
        /// Возвращает альтернативные имена издателя сертификата.
        /// </summary>
        public String Name 
        {
            get
            {
                if (id_.AuthorityCertIssuer == null)
                {
                    return "";
                }
                else
                {
                    // GeneralNames here resolves to the type in this namespace, which takes
                    // precedence over the library type brought in by the using directive.
                    return new GeneralNames(id_.AuthorityCertIssuer).ToString();
                }
            }
        }

        /// <summary>
        /// Возвращает серийный номер сертификата в шестнадцатиричном представлении.
        /// </summary>
        public String SerialNumber 
        {
            get
            {
                if (id_.AuthorityCertSerialNumber == null)
                {
                    return "";
                }
                else
                {
                    // The serial number is printed in base 16 and upper-cased, so a serial of 255
                    // yields "FF" with no prefix.
                    return id_.AuthorityCertSerialNumber.ToString(16).ToUpper();
                }
            }
        }

        public override String ToString()
        {
            // Each present part is appended followed by "; ". The parts come out in a fixed order:
            // key identifier, issuer, serial number.
            var builder = new StringBuilder();

            // Идентификатор Ключа
            if (id_.GetKeyIdentifier() != null)
            {
                builder.Append("Идентификатор Ключа = ");
                builder.Append(Helpers.Hex.Encode(id_.GetKeyIdentifier(), 4));
                builder.Append("; ");
            }

            // Издатель
            if (id_.AuthorityCertIssuer != null)
            {
                builder.Append("Издатель Сертификата: ");
                builder.Append(new GeneralNames(id_.AuthorityCertIssuer).ToString());
                builder.Append("; ");
            }

            // Серийный Номер
            if (id_.AuthorityCertSerialNumber != null)
            {
                builder.Append("Серийный Номер Сертификата = ");
                builder.Append(id_.AuthorityCertSerialNumber.ToString(16).ToUpper());
                builder.Append("; ");
            }

            // Форматирование результата
            if (builder.Length > 0)
            {
                // Cuts off the trailing "; " of the last part. With only a serial of 255 present,
                // the result is "Серийный Номер Сертификата = FF".
                return builder.ToString(0, builder.Length - 2);
            }
            else
            {
                return "--нет--";
            }
        }
    }
}
