/*
 * Checks DN attributes against fixed limits: the country attribute's format, the maximum length
 * for listed attributes and the ASN.1 string type for a few of them. The country check always
 * runs, while the length and type checks apply only to attributes present in the DN that have an
 * entry in the tables. Its limits are stricter than those in X520RecommendationNP; for example,
 * Surname is capped at 40 here and at 64 there.
 */
using EvmeDex.Asn1;
using System.Collections.Generic;

namespace EvmeDex.Enroll
{
    internal sealed class Rfc3280NP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.1.2");

        public Rfc3280NP()
            : base(OID)
        { }

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            // Runs even when Country is absent, in which case the indexer's result is handed to
            // the format requirement.
            string country = dn[KnownDnAttributes.Country];

            if (!CountryDnAttrReq.Satisfied(country))
            {
                pr.AddPolicyViolation(
                    this,
                    CountryDnAttrReq,
                    KnownDnAttributes.Country,
                    country);
            }

            MaxStringLengthNPR maxLengthReq;
            Asn1StringTypeNPR stringTypeReq;

            // A single attribute can produce two violations, one for length and one for string
            // type. Example: a 3-character Country value that cannot be encoded as PrintableString
            // fails both the 2-character limit and the type check.
            foreach (KeyValuePair<Oid, string> item in dn.Attributes)
            {
                // TryGetValue sets the out variable to null when the attribute has no entry, and
                // the null check below then skips it.
                MaxLengthPolicyReqs.TryGetValue(item.Key, out maxLengthReq);

                if (maxLengthReq != null && !maxLengthReq.Satisfied(item.Value))
                {
                    pr.AddPolicyViolation(
                        this,
                        maxLengthReq,
                        item.Key,
                        item.Value);
                }

                StringTypePolicyReqs.TryGetValue(item.Key, out stringTypeReq);

                if (stringTypeReq != null && !stringTypeReq.Satisfied(item.Value))
                {
                    pr.AddPolicyViolation(
                        this,
                        stringTypeReq,
                        item.Key,
                        item.Value);
                }
            }
        }

        private static readonly CountryDnAttrFormatNPR CountryDnAttrReq =
            new CountryDnAttrFormatNPR();

        /// <summary>
        /// Maximum lengths by attribute OID. Example: a GivenName of 17 characters exceeds the 16
        /// allowed here and is reported with its value.
        /// </summary>
        private static readonly Dictionary<Oid, MaxStringLengthNPR> MaxLengthPolicyReqs =
            new Dictionary<Oid, MaxStringLengthNPR>(14)
        {
            { KnownDnAttributes.CommonName, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.Surname, new MaxStringLengthNPR(40) },
            { KnownDnAttributes.GivenName, new MaxStringLengthNPR(16) },
            { KnownDnAttributes.Initials, new MaxStringLengthNPR(5) },
            { KnownDnAttributes.GenerationQualifier, new MaxStringLengthNPR(3) },
            { KnownDnAttributes.DeviceSerialNumber, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.Pseudonym, new MaxStringLengthNPR(128) },
            { KnownDnAttributes.Country, new MaxStringLengthNPR(2) },
            { KnownDnAttributes.Locality, new MaxStringLengthNPR(128) },
            { KnownDnAttributes.State, new MaxStringLengthNPR(128) },
            { KnownDnAttributes.Organization, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.OrganizationalUnit, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.Title, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.EmailAddress, new MaxStringLengthNPR(128) }
        };

        /// <summary>
        /// Email address and domain component must be IA5, while country, device serial number and
        /// domain name qualifier must be Printable.
        /// </summary>
        private static readonly Dictionary<Oid, Asn1StringTypeNPR> StringTypePolicyReqs =
            new Dictionary<Oid, Asn1StringTypeNPR>(5)
        {
            { KnownDnAttributes.Country, new Asn1StringTypeNPR(Asn1StringType.Printable) },
            { KnownDnAttributes.DeviceSerialNumber, new Asn1StringTypeNPR(Asn1StringType.Printable) },
            { KnownDnAttributes.DomainNameQualifier, new Asn1StringTypeNPR(Asn1StringType.Printable) },
            { KnownDnAttributes.EmailAddress, new Asn1StringTypeNPR(Asn1StringType.Ia5) },
            { KnownDnAttributes.DomainComponent, new Asn1StringTypeNPR(Asn1StringType.Ia5) },
        };
    }
}
