/*
 * Parses an Authority Information Access extension into the library's AuthorityInformationAccess
 * object when it is constructed. It then renders the access descriptions as numbered text on
 * demand. A parse failure is thrown from the constructor, so building the whole list of extensions
 * fails too.
 */
using System;
using System.Text;
using EvmeDex.Helpers;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «Подразделения Получателя Информации».
    /// </summary>
    public class AuthorityInformationAccessCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("1.3.6.1.5.5.7.1.1");

        private AuthorityInformationAccess aia_;

        // Инициализирует данные из расширения.
        internal AuthorityInformationAccessCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            // Any library parse failure is rethrown as a general Exception, with the original kept
            // as the inner exception.
            try
            {
                aia_ = AuthorityInformationAccess.GetInstance(bcExtension);
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения AuthorityInformationAccess.", ex);
            }
        }

        public override String ToString()
        {
            if (aia_ == null)
            {
                return "--нет--";
            }

            // Each entry ends with "; " plus a newline. For one description the buffer is "[1]
            // Точка Доступа: Метод = M; Имя: N; " followed by the newline.
            AccessDescription[] ad_array = aia_.GetAccessDescriptions();
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < ad_array.Length; i++)
            {
                builder.Append("[" + (i + 1) + "] Точка Доступа: ");
                builder.Append("Метод = ");
                builder.Append(Oid.GetInstance(ad_array[i].AccessMethod).ToString(true));
                builder.Append("; ");
                builder.Append("Имя: ");
                builder.Append(GeneralName.CreateInstance(ad_array[i].AccessLocation).ToString());
                builder.Append("; ");
                builder.Append(Environment.NewLine);
            }

            if (builder.Length > 0)
            {
                // Drops the final "; " and the newline together, so the example above returns "[1]
                // Точка Доступа: Метод = M; Имя: N". Several entries stay separated by "; " and
                // line breaks.
                return builder.ToString(0, builder.Length - 2 - Environment.NewLine.Length);
            }
            else
            {
                // Reached when the extension holds no access descriptions.
                return "--нет--";
            }
        }
    }
}
