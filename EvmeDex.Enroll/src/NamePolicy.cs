/*
 * Base for naming policies identified by an OID. The three Verify overloads do nothing by default,
 * so a subclass overrides only the checks it needs and records failures in the NamePolicyResult it
 * is given.
 */
using EvmeDex.Asn1;
using EvmeDex.Asn1.X509;
using EvmeDex.Configuration;
using JetBrains.Annotations;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll
{
  internal abstract class NamePolicy
  {
    protected NamePolicy(Oid policyId)
    {
      Id = policyId;
    }

    [UsedImplicitly]
    public Oid Id { get; private set; }

    [UsedImplicitly]
    public virtual void Verify([NotNull] DistinguishedName dn, [NotNull] NamePolicyResult pr)
    {
    }

    [UsedImplicitly]
    public virtual void Verify([NotNull] AlternativeNames altNames, [NotNull] NamePolicyResult pr)
    {
    }

    [UsedImplicitly]
    public virtual void Verify([NotNull] RawEnrollmentData enrollmentData, [NotNull] NamePolicyResult pr)
    {
    }
  }
}
