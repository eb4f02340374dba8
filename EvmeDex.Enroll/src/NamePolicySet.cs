/*
 * Holds a set of name policies keyed by policy OID and runs all of them over request data. Because
 * entries are keyed by Id, adding a policy with an Id already present replaces the old entry
 * instead of duplicating it. The resolver builds sets through Empty, Add, Merge, Clone and Remove,
 * and the Verify overloads collect every policy's findings into one new NamePolicyResult.
 */
using EvmeDex.Asn1;
using System.Collections.Generic;

namespace EvmeDex.Enroll
{
    public class NamePolicySet
    {
        /// <summary>
        /// Returns a new instance on every access, so callers can safely fill the result without
        /// touching any other set.
        /// </summary>
        internal static NamePolicySet Empty
        {
            get
            {
                return new NamePolicySet();
            }
        }

        /// <summary>
        /// Adds lhs first and rhs second, so for a shared Id the policy from rhs is kept. Neither
        /// input is modified.
        /// </summary>
        internal static NamePolicySet Merge(NamePolicySet lhs, NamePolicySet rhs)
        {
            NamePolicySet result = new NamePolicySet();
            result.Add(lhs);
            result.Add(rhs);
            return result;
        }

        private NamePolicySet()
        {
            policies_ = new Dictionary<Oid, NamePolicy>();
        }

        /// <summary>
        /// Copies only the dictionary entries. The policy objects themselves are shared with the
        /// original.
        /// </summary>
        internal NamePolicySet Clone()
        {
            return Merge(Empty, this);
        }

        internal int Count
        {
            get
            {
                return policies_.Count;
            }
        }

        internal void Clear()
        {
            policies_.Clear();
        }

        internal void Add(NamePolicy policy)
        {
            policies_[policy.Id] = policy;
        }

        internal void Add(NamePolicySet policies)
        {
            foreach (KeyValuePair<Oid, NamePolicy> pair in policies.policies_)
            {
                Add(pair.Value);
            }
        }

        /// <summary>
        /// Removing an Id that is not present does nothing.
        /// </summary>
        internal void Remove(Oid policyId)
        {
            policies_.Remove(policyId);
        }

        public NamePolicyResult Verify([NotNull] DistinguishedName dn)
        {
            return Verify(dn, null);
        }

        public NamePolicyResult Verify([NotNull] AlternativeNames altNames)
        {
            return Verify(null, altNames);
        }

        /// <summary>
        /// A null argument skips that kind of check for every policy. With both null, the result
        /// reports success.
        /// </summary>
        public NamePolicyResult Verify([CanBeNull] DistinguishedName dn, [CanBeNull] AlternativeNames altNames)
        {
            NamePolicyResult pr = new NamePolicyResult();

            // Violations are added in the dictionary's enumeration order, which sets the order of
            // lines in the report.
            foreach (KeyValuePair<Oid, NamePolicy> pair in policies_)
            {
                if (dn != null)
                {
                    pair.Value.Verify(dn, pr);
                }
                if (altNames != null)
                {
                    pair.Value.Verify(altNames, pr);
                }
            }

            return pr;
        }

        /// <summary>
        /// Each policy checks the DN, then the alternative names, then the whole enrollment data.
        /// Dn and AlternativeNames are passed as they are, without the null checks made in the
        /// overload above.
        /// </summary>
        public NamePolicyResult Verify([NotNull] RawEnrollmentData enrollmentData)
        {
            NamePolicyResult result = new NamePolicyResult();

            foreach (KeyValuePair<Oid, NamePolicy> keyValuePair in policies_)
            {
                keyValuePair.Value.Verify(enrollmentData.Dn, result);
                keyValuePair.Value.Verify(enrollmentData.AlternativeNames, result);
                keyValuePair.Value.Verify(enrollmentData, result);
            }

            return result;
        }

        private readonly Dictionary<Oid, NamePolicy> policies_;
    }
}
