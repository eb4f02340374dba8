/*
 * Parses a Basic Constraints extension. It exposes whether the subject is a certification
 * authority and its path length limit, and gives a one-line text form of both.
 */
using System;
using System.Text;
using EvmeDex.Helpers;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «Основные Ограничения».
    /// </summary>
    public class BasicConstraintsCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("2.5.29.19");

        private BasicConstraints constraints_;

        // Инициализирует данные из расширения.
        internal BasicConstraintsCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            // A library parse failure is rethrown as a general Exception wrapping the original.
            try
            {
                constraints_ = BasicConstraints.GetInstance(bcExtension);
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения BasicConstraints.", ex);
            }
        }

        /// <summary>
        /// Возвращает признак Центра Сертификации (ЦС).
        /// </summary>
        public Boolean IsCertificationAuthority { get { return constraints_.IsCA(); } }


        /// <summary>
        /// Возвращает ограничения на длину цепочки подчиненных сертификатов.
        /// </summary>
        public Int32 PathLengthConstraint
        {
            get
            {
                // An absent path length constraint is reported as -1, so callers can tell "no
                // limit" apart from a limit of 0.
                var v = constraints_.PathLenConstraint;
                return v == null ? -1 : v.IntValue;
            }
        }

        public override String ToString ()
        {
            if (constraints_ == null)
            {
                return "--нет--";
            }

            var builder = new StringBuilder();
            builder.Append("Тип Субъекта=");
            builder.Append(constraints_.IsCA() ? "ЦС" : "Не ЦС");
            builder.Append(", ");
            builder.Append("Ограничение на Длину Цепочки Сертификатов=");
            // An absent constraint prints "--нет--" instead of a number. A CA with a limit of 0
            // gives "Тип Субъекта=ЦС, Ограничение на Длину Цепочки Сертификатов=0".
            builder.Append(constraints_.PathLenConstraint == null ?
                    "--нет--" : constraints_.PathLenConstraint.ToString(10));
            return builder.ToString ();
        }
	}
}
