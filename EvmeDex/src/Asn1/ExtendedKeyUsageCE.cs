/*
 * Parses an Extended Key Usage extension into a list of OIDs. The list can be searched, read
 * through a read-only view, or printed comma-separated.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «ExtendedKeyUsage».
    /// </summary>
    public class ExtendedKeyUsageCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("2.5.29.37");

        private readonly System.Collections.Generic.List<Oid> usages_;

        // Инициализирует данные из расширения.
        internal ExtendedKeyUsageCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            try
            {
                var eku = ExtendedKeyUsage.GetInstance(bcExtension);
                usages_ = new System.Collections.Generic.List<Oid>(eku.Count);
                // Every element of the sequence must be an OID. Any other element fails the cast
                // and is rethrown wrapped in a general Exception.
                foreach (DerObjectIdentifier oid in (Asn1Sequence)eku.ToAsn1Object())
                {
                    usages_.Add(Oid.GetInstance(oid));
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения ExtendedKeyUsage.", ex);
            }
        }

        /// <summary>
        /// Builds a non-critical extension from a sequence of usages and parses it back through the
        /// constructor above.
        /// </summary>
        internal ExtendedKeyUsageCE(DerSequence usages) :
            this(new X509Extension(false, new DerOctetString(ExtendedKeyUsage.GetInstance(usages)))) { }

        /// <summary>
        /// Осуществляет поиск указанного EKU в расширении.
        /// </summary>
        /// <returns>True если usage содержится в расширении, иначе false.</returns>
        public Boolean HasUsage(Oid usage)
        {
            // Membership is decided by the Oid type's Equals, through List.Contains.
            return usages_.Contains(usage);
        }


        /// <summary>
        /// Возвращает список EKU объектов.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Oid> Usages { get { return usages_.AsReadOnly(); } }


        public override String ToString()
        {
            var builder = new StringBuilder();
            foreach (var usage in usages_)
            {
                builder.Append(" ");
                builder.Append(usage.ToString(true));
                builder.Append(",");
            }

            if (builder.Length > 0)
            {
                // Each usage is appended as " X,", so for A and B the buffer is " A, B,". Taking
                // from index 1 with the length minus 2 drops the leading space and the trailing
                // comma, giving "A, B".
                return builder.ToString(1, builder.Length - 2);
            }
            else
            {
                return "--нет--";
            }
        }
    }
}
