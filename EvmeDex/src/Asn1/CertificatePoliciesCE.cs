/*
 * Parses a Certificate Policies extension into a raw sequence of policy entries, each decoded on
 * demand. PolicyIdentifiers yields their OIDs lazily, and ToString renders every policy with its
 * qualifiers. A second constructor builds a non-critical extension from PolicyInformation objects
 * and parses it back through the first, so both paths share one parse.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace EvmeDex.Asn1
{
    /// <summary>
    /// Расширение «Certification Policies».
    /// </summary>
    public class CertificatePoliciesCE : CertificateExtension
    {
        public static readonly Oid OID = new Oid("2.5.29.32");

        private readonly Asn1Sequence policies_;

        // Инициализирует данные из расширения.
        internal CertificatePoliciesCE(X509Extension bcExtension) : base(OID, bcExtension)
        {
            try
            {
                // Reads only the first ASN.1 object from the octets. A read or conversion failure
                // is rethrown wrapped in a general Exception.
                var asn1_input = new Asn1InputStream(new MemoryStream(bcExtension.Value.GetOctets()));
                policies_ = Asn1Sequence.GetInstance(asn1_input.ReadObject());
            }
            catch (Exception ex)
            {
                throw new Exception("Возникла ошибка при разборе расширения CertificatePolicies.", ex);
            }
        }

        internal CertificatePoliciesCE(params PolicyInformation[] certPolicies) :
            this(new X509Extension(false, new DerOctetString(new DerSequence(certPolicies)))) { }

        /// <summary>
        /// Перечисление всех политик.
        /// </summary>
        public IEnumerable<Oid> PolicyIdentifiers
        {
            get
            {
                foreach (var policy in policies_)
                {
                    // Each policy is converted when the enumerator reaches it, so a malformed
                    // entry throws during enumeration, not at construction.
                    yield return Oid.GetInstance(PolicyInformation.GetInstance(policy).PolicyIdentifier);
                }
            }
        }

        public override String ToString()
        {
            if (policies_ == null)
            {
                return "--нет--";
            }

            var builder = new StringBuilder();
            // Output is numbered from 1: policy i is "[i] ...", and its qualifier j is "[i,j]
            // ...".
            for (int i = 0; i != policies_.Count; i++)
            {
                PolicyInformation s = PolicyInformation.GetInstance(policies_[i]);
                builder.Append("[" + (i + 1) + "] Политика Сертификата: ");
                builder.Append(Oid.GetInstance(s.PolicyIdentifier).ToString(true));
                builder.Append(Environment.NewLine);

                Asn1Sequence ps = s.PolicyQualifiers;
                if (ps != null)
                {
                    for (int j = 0; j != ps.Count; j++)
                    {
                        PolicyQualifierInfo pqi = PolicyQualifierInfo.GetInstance(ps[j]);
                        Oid pid = Oid.GetInstance(pqi.PolicyQualifierId);
                        builder.Append("[" + (i + 1) + "," + (j + 1) + "] Квалификатор Политики: ");
                        builder.Append(pid.ToString(true));
                        builder.Append(Environment.NewLine);

                        if (pid.Value == "1.3.6.1.5.5.7.2.1") // CPS
                        {
                            // The CPS qualifier is read as an IA5String URI and printed after "uri
                            // = ".
                            builder.Append("uri = ");
                            DerIA5String cps = DerIA5String.GetInstance(pqi.Qualifier);
                            builder.Append(cps.GetString());
                        }
                        else if (pid.Value == "1.3.6.1.5.5.7.2.2") // UNOTICE
                        {
                            // A user notice may carry a reference (an organization and notice
                            // numbers) and an explicit text, each printed only when present.
                            // Numbers 1 and 3 print as "Ссылки: Org[1,3];".
                            UserNotice un = UserNotice.GetInstance(pqi.Qualifier);
                            if (un.NoticeRef != null)
                            {
                                builder.Append("Ссылки: ");
                                builder.Append(un.NoticeRef.Organization.GetString());
                                builder.Append("[");
                                Asn1Sequence nos = new DerSequence(un.NoticeRef.GetNoticeNumbers());
                                for (int k = 0; k != nos.Count; k++)
                                {
                                    if (k != 0)
                                    {
                                        builder.Append(",");
                                    }
                                    DerInteger id = DerInteger.GetInstance(nos[k]);
                                    builder.Append(id.Value.ToString(10));
                                }
                                builder.Append("];");
                            }
                            if (un.ExplicitText != null)
                            {
                                builder.Append("Сообщение: ");
                                builder.Append(un.ExplicitText.GetString());
                                builder.Append(";");
                            }
                        }
                        else
                        {
                            // Qualifiers of any other type are printed as hex of their DER
                            // encoding.
                            builder.Append(Helpers.Hex.Encode(pqi.Qualifier.GetEncoded(), 4));
                        }
                        builder.Append(Environment.NewLine);
                    }
                    // A policy with qualifiers ends with an extra newline, which leaves a blank
                    // line before the next policy.
                    builder.Append(Environment.NewLine);
                }
            }

            if (builder.Length > 0)
            {
                // Only the last newline is removed. A single policy without qualifiers returns one
                // line, while text ending in a policy with qualifiers keeps one trailing newline.
                return builder.ToString(0, builder.Length - Environment.NewLine.Length);
            }
            else
            {
                // Reached when the sequence holds no policies.
                return "--нет--";
            }
        }
    }
}
