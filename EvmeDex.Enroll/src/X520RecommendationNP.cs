/*
 * Checks DN attributes against looser limits than Rfc3280NP: country format, maximum lengths that
 * are mostly 64 or 128 characters, and Printable string type for three attributes. As in
 * Rfc3280NP, the country check always runs, and the length and type checks cover only attributes
 * present in the DN that have a table entry.
 */
using EvmeDex.Asn1;
using System.Collections.Generic;

namespace EvmeDex.Enroll
{
    internal sealed class X520RecommendationNP : NamePolicy
    {
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.1.1");

        private static readonly CountryDnAttrFormatNPR CountryDnAttrReq =
            new CountryDnAttrFormatNPR();

        /// <summary>
        /// Unlike Rfc3280NP, this table limits StreetAddress but not EmailAddress. Example: a
        /// 50-character Surname passes here yet fails Rfc3280NP's 40-character limit.
        /// </summary>
        private static readonly Dictionary<Oid, MaxStringLengthNPR> MaxLengthPolicyReqs =
            new Dictionary<Oid, MaxStringLengthNPR>(14)
        {
            { KnownDnAttributes.CommonName, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.Surname, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.GivenName, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.Initials, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.GenerationQualifier, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.DeviceSerialNumber, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.Pseudonym, new MaxStringLengthNPR(128) },
            { KnownDnAttributes.Country, new MaxStringLengthNPR(2) },
            { KnownDnAttributes.Locality, new MaxStringLengthNPR(128) },
            { KnownDnAttributes.State, new MaxStringLengthNPR(128) },
            { KnownDnAttributes.StreetAddress, new MaxStringLengthNPR(128) },
            { KnownDnAttributes.Organization, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.OrganizationalUnit, new MaxStringLengthNPR(64) },
            { KnownDnAttributes.Title, new MaxStringLengthNPR(64) }
        };

        /// <summary>
        /// No IA5 rules here, so email and domain-component encoding is left to Rfc3280NP when both
        /// policies are in the set.
        /// </summary>
        private static readonly Dictionary<Oid, Asn1StringTypeNPR> StringTypePolicyReqs =
            new Dictionary<Oid, Asn1StringTypeNPR>(3)
        {
            { KnownDnAttributes.Country, new Asn1StringTypeNPR(Asn1StringType.Printable) },
            { KnownDnAttributes.DeviceSerialNumber, new Asn1StringTypeNPR(Asn1StringType.Printable) },
            { KnownDnAttributes.DomainNameQualifier, new Asn1StringTypeNPR(Asn1StringType.Printable) }
        };

        public X520RecommendationNP()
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

            // Attributes without an entry in either table are skipped, because TryGetValue leaves
            // the out variable null for them.
            foreach (KeyValuePair<Oid, string> item in dn.Attributes)
            {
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
    }
}
