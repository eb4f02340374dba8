/*
 * Describes a certificate usage template: an id, a display name and the extended key usage OIDs it
 * grants.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvmeDex.Enroll {
  public class CertificateUsage {
    public string Id { get; private set; }
    public string Name { get; private set; }

    public CertificateUsage(string id, string name, [NotNull] IEnumerable<Oid> ekus) {
      Id = id;
      Name = name;
      // The copy keeps later changes to the caller's sequence out of this instance; a null
      // sequence makes the List constructor throw.
      this.ekus_ = new List<Oid>(ekus);
    }

    public ReadOnlyCollection<Oid> Ekus {
      get { return ekus_.AsReadOnly(); }
    }

    private readonly List<Oid> ekus_;

    public static readonly CertificateUsage Empty = new CertificateUsage(string.Empty, string.Empty, new List<Oid>());

    /// <summary>
    /// Lists are equal when they are both null or the same reference, or when they have equal
    /// counts and each contains every item of the other. Order is ignored, so [a, a, b] and [a, b,
    /// b] compare equal.
    /// </summary>
    public static bool AreEkusEqual(IList<Oid> lhs, IList<Oid> rhs) {
      if (Equals(lhs, rhs))
        return true;

      if (lhs == null || rhs == null)
        return false;

      if (lhs.Count != rhs.Count)
        return false;

      foreach (var eku in lhs) {
        if (!rhs.Contains(eku))
          return false;
      }

      foreach (var eku in rhs) {
        if (!lhs.Contains(eku))
          return false;
      }

      return true;
    }
  }
}
