/*
 * Name policy that limits the length of DN attribute values. A static table maps eleven attribute
 * OIDs to MaxStringLengthNPR limits. Verify walks every attribute the DN holds and looks up its
 * limit. It records one violation per attribute whose value is null or too long. Attributes with
 * no table entry are not checked.
 */
using System.Collections.Generic;
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    /// <summary>
    /// Доверенный центр сертификации (на основе СПО CryptoPro UC).
    /// </summary>
    internal sealed class CryptoProUcSoftwareNP : NamePolicy
    {
        private static readonly Dictionary<Oid, MaxStringLengthNPR> PolicyReqs;
        
        public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.1.3");

        /// <summary>
        /// The static constructor fills the table once, before the type is first used.
        /// Dictionary.Add throws on a repeated OID, so adding a second limit for the same attribute
        /// would make the type fail to initialise.
        /// </summary>
        static CryptoProUcSoftwareNP()
        {
            PolicyReqs = new Dictionary<Oid, MaxStringLengthNPR>(11);
            PolicyReqs.Add(KnownDnAttributes.Surname,               new MaxStringLengthNPR(40   ));
            PolicyReqs.Add(KnownDnAttributes.Title,                 new MaxStringLengthNPR(64   ));
            PolicyReqs.Add(KnownDnAttributes.UnstructuredName,      new MaxStringLengthNPR(1024 ));
            PolicyReqs.Add(KnownDnAttributes.UnstructuredAddress,   new MaxStringLengthNPR(1024 ));
            PolicyReqs.Add(KnownDnAttributes.CommonName,            new MaxStringLengthNPR(64   ));
            PolicyReqs.Add(KnownDnAttributes.OrganizationalUnit,    new MaxStringLengthNPR(64   ));
            PolicyReqs.Add(KnownDnAttributes.Organization,          new MaxStringLengthNPR(64   ));
            PolicyReqs.Add(KnownDnAttributes.Locality,              new MaxStringLengthNPR(128  ));
            PolicyReqs.Add(KnownDnAttributes.State,                 new MaxStringLengthNPR(128  ));
            PolicyReqs.Add(KnownDnAttributes.Country,               new MaxStringLengthNPR(2    ));
            PolicyReqs.Add(KnownDnAttributes.EmailAddress,          new MaxStringLengthNPR(128  ));
        }

        public CryptoProUcSoftwareNP()
            : base(OID)
        {}

        public override void Verify(DistinguishedName dn, NamePolicyResult pr)
        {
            foreach (KeyValuePair<Oid, string> kv in dn.Attributes)
            {
                MaxStringLengthNPR req;
                // If the OID has no entry, TryGetValue leaves req null, and the null test below
                // skips the attribute.
                PolicyReqs.TryGetValue(kv.Key, out req);
                // Worked case: a Country value of three characters exceeds the limit of 2 and is
                // reported with that value. A two-character value passes.
                if (req != null && !req.Satisfied(kv.Value))
                    pr.AddPolicyViolation(this, req, kv.Key, kv.Value);
            }
        }
    }
}
