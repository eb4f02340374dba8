/*
 * Maps ETP subject traits to EKU OIDs and renders them as readable text. Three tables tie OIDs to
 * a subject type, a competitor type and single permission flags. ToEkus searches them by value,
 * and Transcript joins the names of the resulting OIDs.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvmeDex.Enroll {
  using EtpSubjectTraits = Interfaces.EtpSubjectTraits;
  using EtpSubjectType = Interfaces.EtpSubjectType;
  using EtpCompetitorType = Interfaces.EtpCompetitorType;
  using EtpPermissions = Interfaces.EtpPermissions;

  public static class EtpSubjectTraitsTranscripter {
    public static readonly Dictionary<Oid, EtpSubjectType> SubjectTypes = new Dictionary<Oid, EtpSubjectType> {
      { KnownEtpSubjectTraits.Competitor, EtpSubjectType.Competitor }
    };

    public static readonly Dictionary<Oid, EtpCompetitorType> CompetitorTypes = new Dictionary<Oid, EtpCompetitorType> {
      { KnownEtpSubjectTraits.JuridicalPerson, EtpCompetitorType.JuridicalPerson },
      { KnownEtpSubjectTraits.NaturalPerson, EtpCompetitorType.NaturalPerson },
      { KnownEtpSubjectTraits.SoleProprietor, EtpCompetitorType.SoleProprietor }
    };

    public static readonly Dictionary<Oid, EtpPermissions> AtomicPermissions = new Dictionary<Oid, EtpPermissions> {
      { KnownEtpSubjectTraits.Administrator, EtpPermissions.Administrator },
      { KnownEtpSubjectTraits.AuthorizedOfficer, EtpPermissions.AuthorizedOfficer },
      { KnownEtpSubjectTraits.CertifyingOfficer, EtpPermissions.CertifyingOfficer },
    };

    /// <summary>
    /// This is a lazy iterator. It yields at most one OID each for subject type and competitor
    /// type, then one per permission whose bits overlap traits.Permissions, in dictionary order. A
    /// value missing from a table gives a default pair whose null key is skipped.
    /// </summary>
    static public IEnumerable<Oid> ToEkus(this EtpSubjectTraits traits) {
      Oid res;

      res = SubjectTypes.FirstOrDefault(kvp => kvp.Value.Equals(traits.SubjectType)).Key;
      if (res != null) yield return res;

      res = CompetitorTypes.FirstOrDefault(kvp => kvp.Value.Equals(traits.CompetitorType)).Key;
      if (res != null) yield return res;

      foreach (var kvp in AtomicPermissions.Where(kvp => (traits.Permissions & kvp.Value) != 0))
        yield return kvp.Key;
    }

    static public string Transcript(this EtpSubjectTraits traits) {
      // Each name is followed by ", " and the last two characters are cut, so names A and B give
      // "A, B"; with no OIDs the result is empty.
      var builder = ToEkus(traits).Aggregate(string.Empty, (acc, eku) => acc + eku.Name + ", ");
      return builder.Length > 0 ? builder.Substring(0, builder.Length - 2) : string.Empty;
    }
  }
}
