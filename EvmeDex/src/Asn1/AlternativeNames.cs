/*
 * Collects a certificate's alternative names: at most one RFC 822 name and a list of other names
 * kept unique by OID. Callers fill it through Rfc822Name and AddOtherName. ToGeneralNames then
 * flattens it into a BouncyCastle GeneralNames, and AreEqual compares two instances regardless of
 * the order in which other names were added.
 */
namespace EvmeDex.Asn1 {
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using Org.BouncyCastle.Asn1;
  using Org.BouncyCastle.Asn1.X509;

  public class AlternativeNames {
    private Rfc822GN rfc822Name_;
    private readonly List<OtherNameGN> otherNames_;

    /// <summary>
    /// Builds a new instance on every read, so changes made through one Empty result never show up
    /// in another.
    /// </summary>
    public static AlternativeNames Empty {
      get {
        return new AlternativeNames();
      }
    }

    public AlternativeNames() {
      rfc822Name_ = null;
      otherNames_ = new List<OtherNameGN>();
    }

    public Rfc822GN Rfc822Name {
      get { return rfc822Name_; }
      set { rfc822Name_ = value; }
    }

    public ReadOnlyCollection<OtherNameGN> OtherNames {
      get { return otherNames_.AsReadOnly(); }
    }

    public void AddOtherName(OtherNameGN otherName) {
      // A second name with the same OID is rejected with ArgumentException, and the list stays
      // unchanged.
      if (otherNames_.FindIndex(new OtherNameOidMatch(otherName.Oid).Matches) != -1) {
        throw new ArgumentException(string.Format("Имя с идентификатором {0} уже есть в списке.", otherName.Oid));
      }
      otherNames_.Add(otherName);
    }

    public void ClearOtherNames() {
      otherNames_.Clear();
    }

    /// <summary>
    /// Returns null when no other name has that OID.
    /// </summary>
    public OtherNameGN FindOtherName(Oid oid) {
      return otherNames_.Find(new OtherNameOidMatch(oid).Matches);
    }

    public GeneralNames ToGeneralNames() {
      var gns = new List<GeneralName>(otherNames_.Count);
      // The RFC 822 name, when set, always comes first, followed by the other names in the order
      // they were added.
      if (rfc822Name_ != null) {
        gns.Add(rfc822Name_);
      }
      foreach (var on in otherNames_) {
        gns.Add(on);
      }
      return new GeneralNames(gns);
    }

    public static bool AreEqual(AlternativeNames lhs, AlternativeNames rhs) {
      if (lhs.Rfc822Name == null && rhs.Rfc822Name != null) {
        return false;
      }
      if (lhs.Rfc822Name != null && rhs.Rfc822Name == null) {
        return false;
      }
      if (lhs.Rfc822Name != null && rhs.Rfc822Name != null && !string.Equals(lhs.Rfc822Name.Name, rhs.Rfc822Name.Name)) {
        return false;
      }
      // Only StringOGN entries take part: each becomes an (Oid, Name) pair sorted by Oid, so
      // insertion order is irrelevant and other kinds of other name are ignored.
      var lhsOtherNames = lhs.OtherNames.OfType<StringOGN>().Select(ogn => new { Oid = ogn.Oid, Name = ogn.Name }).OrderBy(p => p.Oid);
      var rhsOtherNames = rhs.OtherNames.OfType<StringOGN>().Select(ogn => new { Oid = ogn.Oid, Name = ogn.Name }).OrderBy(p => p.Oid);
      return lhsOtherNames.SequenceEqual(rhsOtherNames);
    }

    private class OtherNameOidMatch {
      private readonly Oid oid_;
      
      public OtherNameOidMatch(Oid oid) {
        oid_ = oid;
      }

      public bool Matches(OtherNameGN otherName) {
        return otherName.Oid.Equals(oid_);
      }
    }
  }
}
