/*
 * Derives subject-name and key rules from a usage template's EKUs, each rule being a ContainAnyOf
 * test against a fixed set of KnownEkus entries. Some rules build on others:
 * UnstructuredNameIsProhibited negates UnstructuredNameIsAllowed, and CommonNameShouldContainFio
 * holds whenever the FNS or ETP rule holds. EnrollmentDataConversions reads these rules to fill in
 * and adjust the subject name.
 */
using System.Collections.Generic;

namespace EvmeDex.Enroll {
  public static class CertificateUsageTraits {
    public static bool UnstructuredNameIsAllowed([NotNull] this IEnumerable<Oid> ekus) {
      return ekus.ContainAnyOf(KnownEkus.KeClient, KnownEkus.Fst, KnownEkus.Etp, KnownEkus.RostovProcurement, KnownEkus.StavropolProcurement, KnownEkus.KrasnodarProcurement);
    }

    public static bool UnstructuredNameIsProhibited([NotNull] this CertificateUsage certificateUsage) {
      return !certificateUsage.Ekus.UnstructuredNameIsAllowed();
    }

    public static bool FnsRequirementsSupportIsNeeded([NotNull] this CertificateUsage certificateUsage) {
      return certificateUsage.Ekus.ContainAnyOf(KnownEkus.KeClient, KnownEkus.FnsB2GWorkflow, KnownEkus.GovAgencyInfoSystem);
    }

    public static bool EtpRequirementsSupportIsNeeded([NotNull] this CertificateUsage certificateUsage) {
      return certificateUsage.Ekus.ContainAnyOf(KnownEkus.Etp);
    }

    public static bool CommonNameShouldContainFio([NotNull] this CertificateUsage certificateUsage) {
      // KeClient satisfies the FNS rule, so a KeClient usage also gets the FIO as common name,
      // while still being allowed an unstructured name.
      return certificateUsage.FnsRequirementsSupportIsNeeded() || certificateUsage.EtpRequirementsSupportIsNeeded()
          || certificateUsage.Ekus.ContainAnyOf(KnownEkus.EnhancedClassInfoSystem, KnownEkus.SberbankAst);
    }

    public static bool PrivateKeyShouldNotBeExportable([NotNull] this CertificateUsage certificateUsage) {
      return certificateUsage.Ekus.ContainAnyOf(KnownEkus.KonturNormativ);
    }
  }
}
