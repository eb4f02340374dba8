/*
 * Converts certificates and certificate requests to and from the flat CertificateRequestData form,
 * and turns that form into RawEnrollmentData with the usage template's rules applied. Certificates
 * and requests are first flattened by AssembleCertificateRequestData from their subject DN and
 * subject alternative names extension, then rebuilt by AssembleRawEnrollmentDataImpl, so every
 * path goes through the same checks and rules. The rebuild looks up the usage template in Config,
 * copies subject fields into a DN builder, turns alternative names into typed general names, fills
 * FNS defaults, adjusts common and unstructured names and derives policy OIDs from the signature
 * qualification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Asn1;
using EvmeDex.Enroll.Interfaces;
using AltNameTuple = EvmeDex.Enroll.Interfaces.Tuple<System.Security.Cryptography.Oid, string>;

namespace EvmeDex.Enroll {
  public static class EnrollmentDataConversions {
    public static RawEnrollmentData AssembleRawEnrollmentData(
        [NotNull] this CertificateRequestData requestData) {
      return AssembleRawEnrollmentDataImpl(requestData);
    }

    /// <summary>
    /// Because of the round trip through CertificateRequestData, the certificate's own policies
    /// extension is not copied; policies are recomputed from the usage template and the signature
    /// qualification.
    /// </summary>
    public static RawEnrollmentData AssembleRawEnrollmentData(
        [NotNull] this Certificate certificate) {
      return AssembleRawEnrollmentData(certificate.AssembleCertificateRequestData());
    }

    public static RawEnrollmentData AssembleRawEnrollmentData(
        [NotNull] this CertificateRequest certRequest) {
      return AssembleRawEnrollmentData(certRequest.AssembleCertificateRequestData());
    }

    private static RawEnrollmentData AssembleRawEnrollmentDataImpl(
        [NotNull] CertificateRequestData requestData) {
      if (requestData == null)
        throw new ArgumentNullException("requestData");
      if (requestData.AlternativeNames == null)
        throw new ArgumentException("requestData.AlternativeNames == null.");

      CertificateUsage certificateUsage;
      // An id missing from Config.PredefinedCertUsages leaves certificateUsage null, which is
      // reported as an unknown template.
      Config.PredefinedCertUsages.TryGetValue(requestData.CertificateUsageTemplateId, out certificateUsage);
      if (certificateUsage == null)
        throw new ArgumentException("Указан неизвестный шаблон области применения сертификата.");

      // Each attribute is set once here; the later AppendOrReplace calls below overwrite these
      // values rather than adding second ones.
      var distNameBuilder = new DistinguishedNameBuilder();
      distNameBuilder.AppendOrReplace(KnownDnAttributes.CommonName, requestData.SubjectName.CommonName);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.Surname, requestData.SubjectName.Fio);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.Inn, requestData.SubjectName.Inn);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.Title, requestData.SubjectName.Title);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.Organization, requestData.SubjectName.Organization);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.OrganizationalUnit, requestData.SubjectName.OrganizationalUnit);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.UnstructuredAddress, requestData.SubjectName.PostalAddress);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.EmailAddress, requestData.SubjectName.Email);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.Locality, requestData.SubjectName.Locality);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.State, requestData.SubjectName.State);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.Country, requestData.SubjectName.Country);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.FssInsurantRegNumber, requestData.SubjectName.FssInsurantRegNumber);
      distNameBuilder.AppendOrReplace(KnownDnAttributes.FssSubdivisionCode, requestData.SubjectName.FssSubdivisionCode);

      // Holds the last client id alternative name seen in the loop and stays empty when there is
      // none, which the INN fallback below relies on.
      string innkppValue = string.Empty;

      var alternativeNames = new AlternativeNames();
      foreach (var altName in requestData.AlternativeNames) {
        // Names are matched by OID string value; an email OID becomes the RFC 822 name, and a
        // later one overwrites an earlier one.
        if (altName.First.Value.Equals(KnownDnAttributes.EmailAddress.Value)) {
          alternativeNames.Rfc822Name = new Rfc822GN(altName.Second);
        } else {
          var oid = new Oid(altName.First.Value);
          Type otherNameType;
          // Any other OID must map to a registered other-name type; otherwise the whole conversion
          // fails.
          if (!GeneralName.KnownOtherNames.TryGetValue(oid, out otherNameType))
            throw new ArgumentException(string.Format("Неизвестный тип Альтернативного Имени: {0}.", oid));

          // The type is built by reflection through a constructor taking one string, so every
          // registered other-name type must provide one.
          var ctor = otherNameType.GetConstructor(new[] { typeof(String) });
          var otherName = (OtherNameGN)ctor.Invoke(new object[] { altName.Second });
          alternativeNames.AddOtherName(otherName);

          // A client id alternative name is mirrored into the DN's UnstructuredName, undoing the
          // reverse mapping done in AssembleCertificateRequestData.
          var kci = otherName as KonturExternClientIdOGN;
          if (kci != null) {
            innkppValue = kci.Name;
            distNameBuilder.AppendOrReplace(KnownDnAttributes.UnstructuredName, innkppValue);
          }
        }
      }

      // This snapshot is used only for the emptiness checks below; the final DN is built again at
      // the end so it includes the later changes.
      var dn = distNameBuilder.ToDistinguishedName();

      // With the EmailProtection EKU, the DN email becomes the RFC 822 name, unless an explicit
      // email alternative name was given.
      bool needPersonalEmail = certificateUsage.Ekus.ContainAnyOf(KnownEkus.EmailProtection);
      if (needPersonalEmail && alternativeNames.Rfc822Name == null && !string.IsNullOrEmpty(requestData.SubjectName.Email))
        alternativeNames.Rfc822Name = new Rfc822GN(requestData.SubjectName.Email);

      // For FNS usages each of these attributes that is empty or missing is set to "0", so the DN
      // always contains them. The snapshot checks still match the builder, because nothing changes
      // it between the snapshot and here.
      if (certificateUsage.FnsRequirementsSupportIsNeeded()) {
        if (string.IsNullOrEmpty(dn[KnownDnAttributes.Organization]))
          distNameBuilder.AppendOrReplace(KnownDnAttributes.Organization, "0");

        if (string.IsNullOrEmpty(dn[KnownDnAttributes.OrganizationalUnit]))
          distNameBuilder.AppendOrReplace(KnownDnAttributes.OrganizationalUnit, "0");

        if (string.IsNullOrEmpty(dn[KnownDnAttributes.Locality]))
          distNameBuilder.AppendOrReplace(KnownDnAttributes.Locality, "0");

        if (string.IsNullOrEmpty(dn[KnownDnAttributes.State]))
          distNameBuilder.AppendOrReplace(KnownDnAttributes.State, "0");

        if (string.IsNullOrEmpty(dn[KnownDnAttributes.Title]))
          distNameBuilder.AppendOrReplace(KnownDnAttributes.Title, "0");

        if (string.IsNullOrEmpty(dn[KnownDnAttributes.EmailAddress]))
          distNameBuilder.AppendOrReplace(KnownDnAttributes.EmailAddress, "0");

        // The INN falls back to the part of the client id before the first hyphen if
        // CertificateOwnerInnFormatNPR accepts it, else to "0". For a client id "A-B", A is
        // checked; with no client id, splitting the empty string yields one empty part.
        if (string.IsNullOrEmpty(dn[KnownDnAttributes.Inn])) {
          var innValue = "0";
          var innkpp = innkppValue.Split('-');
          if (innkpp.Length > 0 && new CertificateOwnerInnFormatNPR().Satisfied(innkpp[0]))
            innValue = innkpp[0];
          distNameBuilder.AppendOrReplace(KnownDnAttributes.Inn, innValue);
        }
      }

      // This runs after the DN attributes were copied, so for these usages a non-empty FIO
      // replaces the common name given in the request.
      if (certificateUsage.CommonNameShouldContainFio() && !string.IsNullOrEmpty(requestData.SubjectName.Fio))
          distNameBuilder.AppendOrReplace(KnownDnAttributes.CommonName, requestData.SubjectName.Fio);

      // Coming after the alternative-name loop, this overrides any UnstructuredName set from a
      // client id.
      if (certificateUsage.UnstructuredNameIsProhibited())
        distNameBuilder.AppendOrReplace(KnownDnAttributes.UnstructuredName, string.Empty);

      var certificatePolicies = PrepareCertificatePoliciesList(certificateUsage, requestData.SubjectSignatureQualification);

      return new RawEnrollmentData(certificateUsage, distNameBuilder.ToDistinguishedName(), alternativeNames, certificatePolicies);
    }

    /// <summary>
    /// Policies are produced only for FNS usages when Config.CaSducFnsPassportId is positive;
    /// otherwise the list is empty. Each qualification flag is tested by bitwise AND, so several
    /// policies can be added, in the fixed order 1 to 6. Example: an id of 5 gives typeFns "1005",
    /// the template "1.2.643.3.131.1005.0.3.{0}.1", and Executive adds
    /// "1.2.643.3.131.1005.0.3.1.1".
    /// </summary>
    public static IEnumerable<Oid> PrepareCertificatePoliciesList(CertificateUsage certUsage, SubjectSignatureQualification signatureQualification) {
      var policyList = new List<Oid>();
      if (certUsage.FnsRequirementsSupportIsNeeded() && Config.CaSducFnsPassportId > 0) {
        var typeFns = (1000 + Config.CaSducFnsPassportId).ToString();
        // The doubled braces leave a literal {0} in the template for the second Format call.
        var policyTemplate = string.Format("1.2.643.3.131.{0}.0.3.{{0}}.1", typeFns);
        if (0 != (signatureQualification & SubjectSignatureQualification.Executive))
          policyList.Add(new Oid(string.Format(policyTemplate, "1")));
        if (0 != (signatureQualification & SubjectSignatureQualification.ChiefAccountant))
          policyList.Add(new Oid(string.Format(policyTemplate, "2")));
        if (0 != (signatureQualification & SubjectSignatureQualification.ExecutiveAndChiefAccountant))
          policyList.Add(new Oid(string.Format(policyTemplate, "3")));
        if (0 != (signatureQualification & SubjectSignatureQualification.AuthorizedRepresentative))
          policyList.Add(new Oid(string.Format(policyTemplate, "4")));
        if (0 != (signatureQualification & SubjectSignatureQualification.SoleProprietor))
          policyList.Add(new Oid(string.Format(policyTemplate, "5")));
        if (0 != (signatureQualification & SubjectSignatureQualification.ResponsibleExecutor))
          policyList.Add(new Oid(string.Format(policyTemplate, "6")));
      }
      return policyList;
    }

    public static CertificateRequestData AssembleCertificateRequestData(
        [NotNull] this Certificate certificate) {
      return AssembleCertificateRequestData(certificate.Subject.Dn, certificate.Extensions);
    }

    public static CertificateRequestData AssembleCertificateRequestData(
        [NotNull] this CertificateRequest certRequest) {
      return AssembleCertificateRequestData(certRequest.Subject.Dn, certRequest.CertificateExtensions);
    }

    private static CertificateRequestData AssembleCertificateRequestData(
        [NotNull] DistinguishedName dn, [CanBeNull] CertificateExtensions certExtensions) {
      // Only RFC 822 names and string other names are carried over; other general name kinds in
      // the extension are dropped.
      var altNames = new List<AltNameTuple>();
      SubjectAlternativeNamesCE subAltNamesExt = null;
      if (certExtensions != null)
        subAltNamesExt = (SubjectAlternativeNamesCE)certExtensions.Find(SubjectAlternativeNamesCE.OID);
      if (subAltNamesExt != null) {
        foreach (var genName in subAltNamesExt.GeneralNames) {
          if (genName is Rfc822GN)
            altNames.Add(new AltNameTuple(new System.Security.Cryptography.Oid(KnownDnAttributes.EmailAddress.Value), ((Rfc822GN)genName).Name));
          else if (genName is StringOGN) {
            var otherName = (StringOGN)genName;
            altNames.Add(new AltNameTuple(new System.Security.Cryptography.Oid(otherName.Oid.Value), otherName.Name));
          }
        }
      }

      // A DN UnstructuredName becomes a client id alternative name unless one already exists, so
      // AssembleRawEnrollmentDataImpl can write it back into the DN.
      var ukpValue = dn[KnownDnAttributes.UnstructuredName];
      if (!string.IsNullOrEmpty(ukpValue)) {
        if (!altNames.Exists(t => t.First.Value.Equals(KonturExternClientIdOGN.OID.Value)))
          altNames.Add(new AltNameTuple(new System.Security.Cryptography.Oid(KonturExternClientIdOGN.OID.Value), ukpValue));
      }

      return new CertificateRequestData {
        SubjectName = new SubjectName {
          CommonName = dn[KnownDnAttributes.CommonName],
          Fio = dn[KnownDnAttributes.Surname],
          Inn = dn[KnownDnAttributes.Inn],
          Title = dn[KnownDnAttributes.Title],
          Organization = dn[KnownDnAttributes.Organization],
          OrganizationalUnit = dn[KnownDnAttributes.OrganizationalUnit],
          PostalAddress = dn[KnownDnAttributes.UnstructuredAddress],
          Email = dn[KnownDnAttributes.EmailAddress],
          Locality = dn[KnownDnAttributes.Locality],
          State = dn[KnownDnAttributes.State],
          Country = dn[KnownDnAttributes.Country],
          FssInsurantRegNumber = dn[KnownDnAttributes.FssInsurantRegNumber],
          FssSubdivisionCode = dn[KnownDnAttributes.FssSubdivisionCode]
        },
        AlternativeNames = altNames.ToArray(),
        CertificateUsageTemplateId = certExtensions.ExtractCertificateUsage().Id,
        SubjectSignatureQualification = certExtensions.ExtractSubjectSignatureQualification()
      };
    }
  }
}
