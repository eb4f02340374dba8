/*
 * Collects the subject name, service identifiers and ETP data through its properties and builds
 * enrollment data from them in three layers. BuildCertificateRequestData packs the subject name,
 * template id, qualification and every non-empty service id into a CertificateRequestData.
 * BuildRawEnrollmentData passes that to EnrollmentDataConversions. BuildRawCertificateRequestData
 * then sets the ETP client id in the DN, adds EKUs for the ETP traits, and returns the DER
 * encoding of the assembled request. Nothing is cached, so each call reflects the property values
 * at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvmeDex.Asn1;
using EvmeDex.Enroll.Interfaces;
using EvmeDex.PInvoke.CryptoApi;
using JetBrains.Annotations;
using CryptoOid = System.Security.Cryptography.Oid;

namespace EvmeDex.Enroll
{
	public class EnrollmentDataBuilder : IEnrollmentDataBuilder
	{
		#region IEnrollmentDataBuilder members

		public SubjectName SubjectName { get; set; }
		public string TrustPortalUserId { get; set; }
		public string KonturExternClientId { get; set; }
		public string KonturExternIfnsId { get; set; }
		public string KonturExternOpfrId { get; set; }
		public string KonturExternStatId { get; set; }
		public string KonturExternRtnId { get; set; }
		/// <summary>
		/// Read only by BuildRawCertificateRequestData; the CertificateRequestData from
		/// BuildCertificateRequestData never contains it.
		/// </summary>
		public string EtpClientId { get; set; }
		public SubjectSignatureQualification SubjectSignatureQualification { get; set; }
		/// <summary>
		/// Null means no EKUs beyond those of the usage template are added.
		/// </summary>
		public EtpSubjectTraits? EtpSubjectTraits { get; set; }
		public string CertificateUsageTemplateId { get; set; }
		/// <summary>
		/// Passed unchanged as the last argument of
		/// CertificateRequestBuilder.AssembleRawCertificateRequestData.
		/// </summary>
		public int CertificateValidityDuration { get; set; }

		#endregion

		/// <summary>
		/// Runs the same steps as RequestFormBuilder.InjectRawCertificateRequestData, but starts
		/// from this builder's properties instead of a stored request form.
		/// </summary>
		public byte[] BuildRawCertificateRequestData()
		{
			var enrollmentData = BuildRawEnrollmentData();
			DistinguishedName dn = enrollmentData.Dn;
			// A non-empty EtpClientId replaces an existing UnstructuredName attribute or appends
			// one. Only the local dn changes; enrollmentData keeps its own DN.
			if (!string.IsNullOrEmpty(EtpClientId))
			{
				var dnBuilder = new DistinguishedNameBuilder(dn);
				dnBuilder.AppendOrReplace(KnownDnAttributes.UnstructuredName, EtpClientId);
				dn = dnBuilder.ToDistinguishedName();
			}
			IEnumerable<Oid> ekus = enrollmentData.CertificateUsage.Ekus;
			// Trait EKUs are appended after the template EKUs. ToList evaluates the concatenation
			// once, before the sequence is handed on.
			if (EtpSubjectTraits != null)
				ekus = ekus.Concat(EtpSubjectTraitsTranscripter.ToEkus(EtpSubjectTraits.Value)).ToList();
			RawCertificateRequestData rawCertRequest =
				CertificateRequestBuilder.AssembleRawCertificateRequestData(dn,
					enrollmentData.AlternativeNames,
					ekus,
					enrollmentData.CertificatePolicies,
					CertificateValidityDuration);
			return rawCertRequest.DerEncoding;
		}

		[NotNull]
		public CertificateRequestData BuildCertificateRequestData()
		{
			// Each identifier that is null or empty is skipped, so with none set AlternativeNames
			// is an empty array, not null. The entries keep the order of the checks below.
			var altNames = new List<Interfaces.Tuple<CryptoOid, string>>();
			// Заполнение дополнительного имени субъекта ИД УЦ пользователя.
			if (!string.IsNullOrEmpty(TrustPortalUserId))
				altNames.Add(new Interfaces.Tuple<CryptoOid, string>(new CryptoOid(PrincipalNameOGN.OID.Value), TrustPortalUserId));
			// Заполнение дополнительного имени субъекта кодов подключения к внешним сервисам ФНС и СФ ПФР.
			if (!string.IsNullOrEmpty(KonturExternClientId))
				altNames.Add(new Interfaces.Tuple<CryptoOid, string>(new CryptoOid(KonturExternClientIdOGN.OID.Value), KonturExternClientId));
			if (!string.IsNullOrEmpty(KonturExternIfnsId))
				altNames.Add(new Interfaces.Tuple<CryptoOid, string>(new CryptoOid(KonturExternIfnsIdOGN.OID.Value), KonturExternIfnsId));
			if (!string.IsNullOrEmpty(KonturExternOpfrId))
				altNames.Add(new Interfaces.Tuple<CryptoOid, string>(new CryptoOid(KonturExternOpfrIdOGN.OID.Value), KonturExternOpfrId));
			if (!string.IsNullOrEmpty(KonturExternStatId))
				altNames.Add(new Interfaces.Tuple<CryptoOid, string>(new CryptoOid(KonturExternStatIdOGN.OID.Value), KonturExternStatId));
			if (!string.IsNullOrEmpty(KonturExternRtnId))
				altNames.Add(new Interfaces.Tuple<CryptoOid, string>(new CryptoOid(KonturExternRtnIdOGN.OID.Value), KonturExternRtnId));
			// Заполнение пакета атрибутов запроса.
			var enrollmentData = new CertificateRequestData
			{
				SubjectName = SubjectName,
				CertificateUsageTemplateId = CertificateUsageTemplateId,
				AlternativeNames = altNames.ToArray(),
				SubjectSignatureQualification = SubjectSignatureQualification
			};
			return enrollmentData;
		}

		[NotNull]
		public RawEnrollmentData BuildRawEnrollmentData()
		{
			CertificateRequestData enrollmentData = BuildCertificateRequestData();
			// Проверка корректности пакета атрибутов запроса и финализация компонентов данных.
			return EnrollmentDataConversions.AssembleRawEnrollmentData(enrollmentData);
		}
	}
}
