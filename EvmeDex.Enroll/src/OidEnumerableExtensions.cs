using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Enroll {
  public static class OidEnumerableExtensions {
    /// <summary>
    /// True, если среди <paramref name="oids"/> есть хотя бы один из <paramref name="candidates"/>.
    /// </summary>
    public static bool ContainAnyOf([NotNull] this IEnumerable<Oid> oids, [NotNull] params Oid[] candidates) {
      return oids.Any(candidates.Contains);
    }
  }
}
