/*
 * Works out which name policies apply to a certificate request and checks the request against
 * them. Every resolver starts with a fixed universal set of policies, and the XML-configured
 * constructor adds policy sets keyed by extended key usage. Resolve copies the universal set,
 * merges in the set for each matching EKU, and then removes policies according to EKU traits and
 * configuration. The ResolveAndVerify overloads turn a request into enrollment data and run the
 * resulting set over it. All policy instances come from the static KnownNamePolicies table, so the
 * same policy object is shared by every set that contains it.
 */
using EvmeDex.Asn1;
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace EvmeDex.Enroll
{
    public class NamePolicyResolver
    {
        /// <summary>
        /// Policies applied to every request whatever its EKUs. Resolve clones this set before
        /// changing anything, so it stays as built in the constructor.
        /// </summary>
        private readonly NamePolicySet universalPolicy_;
        /// <summary>
        /// Extra policy sets per EKU OID, filled only from configuration. EKUs with no entry add
        /// nothing.
        /// </summary>
        private readonly Dictionary<Oid, NamePolicySet> ekuPolicies_;

        /// <summary>
        /// Builds the universal set from KnownNamePolicies. The static dictionary is initialized
        /// before any instance constructor runs, so the indexer lookups succeed.
        /// </summary>
        private NamePolicyResolver()
        {
            universalPolicy_ = NamePolicySet.Empty;
            universalPolicy_.Add(KnownNamePolicies[X520RecommendationNP.OID]);
            universalPolicy_.Add(KnownNamePolicies[Rfc3280NP.OID]);
            universalPolicy_.Add(KnownNamePolicies[CryptoProUcSoftwareNP.OID]);
            universalPolicy_.Add(KnownNamePolicies[CommonUcNP.OID]);
            universalPolicy_.Add(KnownNamePolicies[UnstructuredNameProhibitionNP.OID]);

            // The extra locality policy joins the universal set only when the configured CA
            // identifier equals this exact, case-sensitive string.
            if (Config.CaId.Equals("kontur"))
            {
                universalPolicy_.Add(KnownNamePolicies[UcTelnoVikNP.OID]);
            }

            ekuPolicies_ = new Dictionary<Oid, NamePolicySet>();
        }

        /// <summary>
        /// Chains to the private constructor first, so the universal set is always present before
        /// the configured EKU sets are added.
        /// </summary>
        internal NamePolicyResolver(IXPathNavigable source)
            : this()
        {
            XPathNavigator navigator = source.CreateNavigator();
            // Only policyset elements that carry an eku attribute are read. Elements without one
            // are ignored.
            XPathNodeIterator ekuPolicySetIterator = navigator.Select("/config/namepolicies/policyset[@eku]");

            while (ekuPolicySetIterator.MoveNext())
            {
                // If two policyset elements name the same EKU, the later one replaces the earlier
                // one when it is stored below.
                Oid eku = new Oid(ekuPolicySetIterator.Current.GetAttribute("eku", String.Empty));
                NamePolicySet policySet = NamePolicySet.Empty;

                XPathNodeIterator ekuPolicyIterator = ekuPolicySetIterator.Current.Select("namepolicy[@oid]");

                while (ekuPolicyIterator.MoveNext())
                {
                    Oid policyId = new Oid(ekuPolicyIterator.Current.GetAttribute("oid", String.Empty));
                    NamePolicy policy;

                    // An OID missing from KnownNamePolicies aborts the whole load with
                    // ArgumentException, so a bad config file yields no resolver at all rather
                    // than a partial one.
                    if (KnownNamePolicies.TryGetValue(policyId, out policy))
                    {
                        policySet.Add(policy);
                    }
                    else
                    {
                        // Защита от опечаток в конфигурационном файле.
                        throw new ArgumentException("Попытка подключить неизвестную политику имен.");
                    }
                }

                // A policyset with no namepolicy children is not stored, so Resolve treats that
                // EKU as having no extra policies.
                if (policySet.Count > 0)
                {
                    ekuPolicies_[eku] = policySet;
                }
            }
        }

        /// <summary>
        /// Produces a fresh set each call, so callers may change the result without affecting the
        /// resolver. Example: with EKUs {A, B} where only A is configured, the result is the
        /// universal set plus A's policies, minus any removals below.
        /// </summary>
        public NamePolicySet Resolve(IEnumerable<Oid> ekus)
        {
            // When checks are switched off in configuration, an empty set is returned, and its
            // Verify always reports success with no violations.
            if (Config.DisableNamePoliciesCheck)
            {
                return NamePolicySet.Empty;
            }

            // Cloning keeps the shared universal set from losing policies through the Remove calls
            // below.
            NamePolicySet result = universalPolicy_.Clone();

            foreach (Oid eku in ekus)
            {
                NamePolicySet ekuPolicySet;

                if (ekuPolicies_.TryGetValue(eku, out ekuPolicySet))
                {
                    // Merge returns a new set. Policies are keyed by Id, so a policy already in
                    // the universal set is not duplicated.
                    result = NamePolicySet.Merge(result, ekuPolicySet);
                }
            }

            // Removes the unstructured-name ban after merging, so it is lifted even if an EKU set
            // also contains that policy.
            if (CertificateUsageTraits.UnstructuredNameIsAllowed(ekus))
            {
                result.Remove(UnstructuredNameProhibitionNP.OID);
            }

            // Configured removals run last, so they win over both the universal and the
            // EKU-specific sets.
            foreach (Oid policyId in Config.DisabledNamePolicies)
            {
                result.Remove(policyId);
            }

            return result;
        }

        /// <summary>
        /// Resolves from the request's own EKUs, then verifies DN, alternative names and the whole
        /// enrollment data in one pass.
        /// </summary>
        public NamePolicyResult ResolveAndVerify([NotNull] RawEnrollmentData enrollmentData)
        {
            return Resolve(enrollmentData.CertificateUsage.Ekus).Verify(enrollmentData);
        }

        public NamePolicyResult ResolveAndVerify([NotNull] CertificateRequest certificateRequest)
        {
            return ResolveAndVerify(EnrollmentDataExtractor.ExtractEnrollmentData(certificateRequest));
        }

        public NamePolicyResult ResolveAndVerify([NotNull] RawCertificateRequestData certificateRequestData)
        {
            return ResolveAndVerify(EnrollmentDataExtractor.ExtractEnrollmentData(certificateRequestData));
        }

        /// <summary>
        /// Registry of every policy the resolver can use, keyed by each policy's OID. Configuration
        /// can only refer to policies listed here.
        /// </summary>
        private static readonly Dictionary<Oid, NamePolicy> KnownNamePolicies = new Dictionary<Oid, NamePolicy>
        {
            { X520RecommendationNP.OID, new X520RecommendationNP() },
            { Rfc3280NP.OID, new Rfc3280NP() },
            { CryptoProUcSoftwareNP.OID, new CryptoProUcSoftwareNP() },
            { UcTelnoVikNP.OID, new UcTelnoVikNP() },
            { CommonUcNP.OID, new CommonUcNP() },
            { UnstructuredNameProhibitionNP.OID, new UnstructuredNameProhibitionNP() },
            { ServerCertNP.OID, new ServerCertNP() },
            { EmailProtectionCertNP.OID, new EmailProtectionCertNP() },
            { SmartCardLogonCertNP.OID, new SmartCardLogonCertNP() },
            { KonturExternCertNP.OID, new KonturExternCertNP() },
            { KonturExternClientCertNP.OID, new KonturExternClientCertNP() },
            { KonturExternSosCertNP.OID, new KonturExternSosCertNP() },
            { KonturExternIfnsCertNP.OID, new KonturExternIfnsCertNP() },
            { KonturExternOpfrCertNP.OID, new KonturExternOpfrCertNP() },
            { KonturExternStatCertNP.OID, new KonturExternStatCertNP() },
            { KonturExternMonitoringCertNP.OID, new KonturExternMonitoringCertNP() },
            { KonturExternRtnCertNP.OID, new KonturExternRtnCertNP() },
            { FstCertNP.OID, new FstCertNP() },
            { TrustPortalClientCertNP.OID, new TrustPortalClientCertNP() },
            { TrustPortalServiceCertNP.OID, new TrustPortalServiceCertNP() },
            { FnsRequirementsNP.OID, new FnsRequirementsNP() },
            { FssCertNP.OID, new FssCertNP() },
            { EtpRequirementsNP.OID, new EtpRequirementsNP() }
        };
    }
}
