/*
 * Extension helpers for server-side request forms. InjectRawCertificateRequestData fills a form's
 * RawRequestData with a DER certificate request assembled from its RequestData, optionally setting
 * the ETP client id in the DN and appending ETP trait EKUs. BuildProlongationRequestForm creates a
 * new pending form for renewing a certificate. Both return the form they filled or created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Asn1;
using EvmeDex.Asn1.X509;
using EvmeDex.Configuration;
using JetBrains.Annotations;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll.Server
{
  [PublicAPI]
  public static class RequestFormBuilder
  {
    [PublicAPI]
    public static RequestForm InjectRawCertificateRequestData([NotNull] this RequestForm requestForm)
    {
      // Passes a validity of 0 and no ETP data, so the DN and EKUs come unchanged from the request
      // data.
      return InjectRawCertificateRequestData(requestForm, 0, null, null);
    }

    [PublicAPI]
    public static RequestForm InjectRawCertificateRequestData([NotNull] this RequestForm requestForm,
      int certValidityMonthsCount, [CanBeNull] string etpClientId, EtpSubjectTraits? etpSubjectTraits)
    {
      if (requestForm == null)
        throw new ArgumentNullException("requestForm");
      // The same steps as EnrollmentDataBuilder.BuildRawCertificateRequestData, starting from the
      // data stored in the form.
      RawEnrollmentData enrollmentData = EnrollmentDataConversions.AssembleRawEnrollmentData(requestForm.RequestData);
      DistinguishedName dn = enrollmentData.Dn;
      if (!string.IsNullOrEmpty(etpClientId))
      {
        var dnBuilder = new DistinguishedNameBuilder(dn);
        dnBuilder.AppendOrReplace(KnownDnAttributes.UnstructuredName, etpClientId);
        dn = dnBuilder.ToDistinguishedName();
      }
      IEnumerable<Oid> ekus = enrollmentData.CertificateUsage.Ekus;
      if (etpSubjectTraits != null)
        ekus = ekus.Concat(EtpSubjectTraitsTranscripter.ToEkus(etpSubjectTraits.Value)).ToList();
      var rawCertRequest =
        CertificateRequestBuilder.AssembleRawCertificateRequestData(dn, enrollmentData.AlternativeNames,
          ekus, enrollmentData.CertificatePolicies,
          certValidityMonthsCount);
      // The given form is changed in place and returned, so calls can be chained.
      requestForm.RawRequestData = rawCertRequest.DerEncoding;
      return requestForm;
    }

    [NotNull]
    public static RequestForm BuildProlongationRequestForm([NotNull] string tokenId,
      CertificateRequestReason requestReason,
      [NotNull] CertificateRequest certRequest,
      [NotNull] Certificate certToRenew)
    {
      if (certRequest == null)
        throw new ArgumentNullException("certRequest");
      if (certToRenew == null)
        throw new ArgumentNullException("certToRenew");
      // The null checks of certRequest and certToRenew run before the token id check, so those
      // arguments are reported first.
      if (string.IsNullOrEmpty(tokenId))
        throw new ArgumentException("Идентификатор ключевого носителя не может быть пустым.", "tokenId");
      // Each call gets a fresh FormId. RequestData comes from certRequest, but RawRequestData is
      // built from the subject DN and extensions of the certificate being renewed, and that
      // certificate's DER encoding is kept in CertificateToRenew.
      var requestForm = new RequestForm
      {
        FormId = Guid.NewGuid(),
        TokenId = tokenId,
        FormState = RequestFormState.Pending,
        RequestReason = requestReason,
        RequestData = EnrollmentDataConversions.AssembleCertificateRequestData(certRequest),
        RawRequestData = new RawCertificateRequestData(certToRenew.Subject.Dn,
          certToRenew.Extensions).DerEncoding,
        CertificateToRenew = certToRenew.DerEncoding
      };
      return requestForm;
    }
  }
}
