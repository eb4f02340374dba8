/*
 * Requirements that naming policies test values against, each supplying an ErrorMessage for
 * reports: a regular-expression match, the ETP client id format, and completeness of ETP subject
 * traits. A client id is accepted in two forms: 12 digits forming a valid INN, or a 10-digit INN,
 * 9 digits and a 13-digit OGRN separated by slashes, with both checksums valid.
 */
using System.Text.RegularExpressions;
using EvmeDex.Configuration;
using EvmeDex.Enroll.Interfaces;
using JetBrains.Annotations;

namespace EvmeDex.Enroll
{
  [PublicAPI]
  public abstract class NamePolicyRequirement
  {
    [NotNull]
    [UsedImplicitly]
    public abstract string ErrorMessage { get; }
  }

  [PublicAPI]
  public abstract class RegexpMatchNPR : NamePolicyRequirement
  {
    [NotNull]
    private readonly string regexp_;

    protected RegexpMatchNPR(string regexp)
    {
      regexp_ = regexp;
    }

    public bool Satisfied(string data)
    {
      // Null fails instead of throwing. Regex.IsMatch searches anywhere in the string, so the
      // pattern must carry its own anchors to demand a full match.
      return data != null && Regex.IsMatch(data, regexp_);
    }

    [NotNull]
    public override string ErrorMessage
    {
      get { return string.Format("Строка должна удовлетворять регулярному выражению '{0}'.", regexp_); }
    }
  }

  [PublicAPI]
  public sealed class EtpClientIdFormatNPR : NamePolicyRequirement
  {
    public static bool IsSoleProprietorValidId(string data)
    {
      // The anchored 12-digit pattern makes IsInnChecksumValid take its twelve-digit branch.
      return (data != null && Regex.IsMatch(data, "^\\d{12}$") && ChecksumHelpers.IsInnChecksumValid(data));
    }

    public static bool IsJuridicalPersonValidId(string data)
    {
      if (string.IsNullOrEmpty(data))
        return false;
      // The middle nine-digit group is matched but has no checksum check. Example:
      // 1234567894/123456789/0000000000231 passes, since INN 1234567894 has control digit 4 and
      // OGRN 0000000000231 has control digit 1.
      var match = Regex.Match(data, "^(?<Inn>\\d{10})/\\d{9}/(?<Ogrn>\\d{13})$");
      if (!match.Success)
        return false;
      if (!ChecksumHelpers.IsInnChecksumValid(match.Groups["Inn"].Value))
        return false;
      if (!ChecksumHelpers.IsOgrnChecksumValid(match.Groups["Ogrn"].Value))
        return false;
      return true;
    }

    public bool Satisfied(string data)
    {
      return IsSoleProprietorValidId(data) || IsJuridicalPersonValidId(data);
    }

    [NotNull]
    public override string ErrorMessage
    {
      get { return "Неструктурированное имя должно быть указано в формате 'ИНН_ФЛ', либо 'ИНН_ЮЛ/КПП/ОГРН'."; }
    }
  }

  [PublicAPI]
  internal sealed class EtpSubjectTraitsNPR : NamePolicyRequirement
  {
    public bool Satisfied(EtpSubjectTraits subjectTraits)
    {
      // Subject type, competitor type and permissions must all be set; any one left at its empty
      // value fails.
      if (subjectTraits.SubjectType == EtpSubjectType.NotSpecified)
        return false;
      if (subjectTraits.CompetitorType == EtpCompetitorType.NotSpecified)
        return false;
      if (subjectTraits.Permissions == EtpPermissions.None)
        return false;
      return true;
    }

    [NotNull]
    public override string ErrorMessage
    {
      get { return "Указаны некорректные области использования сертификата."; }
    }
  }
}
