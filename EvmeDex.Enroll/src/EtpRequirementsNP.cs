/*
 * A naming policy for ETP certificates with two checks. The DN check requires the UnstructuredName
 * to be a valid ETP client id and five attributes to be present, plus title and organization when
 * the id is a juridical-person id. The enrollment-data check requires the ETP subject traits
 * derived from the EKUs to be fully specified. Each failing rule is added to the NamePolicyResult
 * and checking continues, so one call can report several violations. The alternative-names
 * overload is not overridden and stays a no-op.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using JetBrains.Annotations;
using EvmeDex.Asn1;
using EvmeDex.Asn1.X509;
using EvmeDex.Configuration;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll
{
  /// <summary>
  /// Реализует правила использования ЭТП в задаче ВТС.
  /// </summary>
  [UsedImplicitly]
  internal sealed class EtpRequirementsNP : NamePolicy
  {
    /// <summary>
    /// The policy identifier handed to the NamePolicy base constructor.
    /// </summary>
    public static readonly Oid OID = new Oid("1.2.643.3.7.2.1.1.2.9");

    [NotNull]
    private static readonly EtpClientIdFormatNPR ClientIdFormatReq = new EtpClientIdFormatNPR();

    [NotNull]
    private static readonly EtpSubjectTraitsNPR SubjectTraitsReq = new EtpSubjectTraitsNPR();

    /// <summary>
    /// Shared by every instance and never modified: Verify extends it through Concat, which builds
    /// a new sequence.
    /// </summary>
    [NotNull, ItemNotNull]
    private static readonly IEnumerable<DnAttributePresenceNPR> DnAttributePresenceReqs =
      new List<DnAttributePresenceNPR>()
      {
        new RequiredDnAttributeNPR(KnownDnAttributes.Locality),
        new RequiredDnAttributeNPR(KnownDnAttributes.State),
        new RequiredDnAttributeNPR(KnownDnAttributes.Country),
        new RequiredDnAttributeNPR(KnownDnAttributes.EmailAddress),
        new RequiredDnAttributeNPR(KnownDnAttributes.UnstructuredName),
      };

    /// <summary>
    /// Инициализирует экземпляр класса <see cref="EtpRequirementsNP"/>.
    /// </summary>
    public EtpRequirementsNP()
      : base(OID)
    {
    }

    /// <summary>
    /// Проверяет заявку на выпуск сертификата на соответствие условиям, описанным в правиле именования.
    /// </summary>
    public override void Verify(DistinguishedName dn, NamePolicyResult pr)
    {
      string id = dn[KnownDnAttributes.UnstructuredName];
      // A bad format is reported together with the offending value, and the presence checks below
      // still run.
      if (!ClientIdFormatReq.Satisfied(id))
        pr.AddPolicyViolation(this, ClientIdFormatReq, KnownDnAttributes.UnstructuredName, id);
      IEnumerable<DnAttributePresenceNPR> present = DnAttributePresenceReqs;
      // Для юридических лиц необходимо указание должности и организации.
      if (EtpClientIdFormatNPR.IsJuridicalPersonValidId(id))
      {
        present = present.Concat(new []
        {
          new RequiredDnAttributeNPR(KnownDnAttributes.Title),
          new RequiredDnAttributeNPR(KnownDnAttributes.Organization)
        });
      }
      // Presence violations carry the attribute id and a null value, since what is wrong is the
      // missing attribute itself.
      foreach (DnAttributePresenceNPR rule in present.Where(req => !req.Satisfied(dn)))
        pr.AddPolicyViolation(this, rule, rule.DnAttributeId, null);
    }

    /// <summary>
    /// Проверяет запрос на выпуск сертификата на соответствие условиям, описанным в правиле именования.
    /// </summary>
    public override void Verify(RawEnrollmentData enrollmentData, NamePolicyResult pr)
    {
      // The traits are rebuilt from the EKUs. A violation is filed under the EKU extension OID,
      // with the traits transcribed as the offending value.
      EtpSubjectTraits subjectTraits = EtpSubjectTraitsExtractor.Extract(enrollmentData.CertificateUsage.Ekus);
      if (!SubjectTraitsReq.Satisfied(subjectTraits))
        pr.AddPolicyViolation(this, SubjectTraitsReq, ExtendedKeyUsageCE.OID, EtpSubjectTraitsTranscripter.Transcript(subjectTraits));
    }
  }
}
