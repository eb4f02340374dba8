namespace EvmeDex.Enroll.Server
{
	using System;
	using System.Linq;

	using EvmeDex.Asn1;
	using EvmeDex.Enroll.Interfaces;

	public class GatewayRequestValidator : IGatewayRequestValidator
	{
		#region IGatewayRequestValidator Members

		/// <summary>
		/// The fast path is a byte match of the re-encoded request data against the stored raw
		/// data; only when that fails are the fields compared one by one.
		/// </summary>
		public void EnsureRequestDataEquality([NotNull] CaRequest caRequest, [NotNull] RequestForm requestForm)
		{
			if (caRequest == null)
			{
				throw new ArgumentNullException("caRequest");
			}
			if (caRequest.CertificateRequest == null)
			{
				throw new ArgumentException("Отсутствует запрос на сертификат");
			}

			// 1. Убедимся, что в запросе выставлена требуемая причина запроса

			if (requestForm.RequestReason != caRequest.RequestReason)
			{
				throw new ArgumentException("Причины запроса, указанные в форме и в запросе к УЦ, не совпадают.");
			}

			// 2. Убедимся, что обновляемые сертификаты совпадают

			if (!CertificatesAreEqual(caRequest.CertificateToRenew, requestForm.CertificateToRenew))
			{
				throw new ArgumentException("Обновляемые сертификаты, указанные в форме и в запросе к УЦ, не совпадают.");
			}

			// 3. Убедимся, что субъектные данные в форме запроса и в запросе на сертификат совпадают

			var request = PkiFactory.CreateCertificateRequest(caRequest.CertificateRequest);

			var requestData = new RawCertificateRequestData(request.Subject.Dn, request.CertificateExtensions);

			if (ByteArraysAreEqual(requestData.DerEncoding, requestForm.RawRequestData))
			{
				return;
			}

			var enrollmentData = EnrollmentDataConversions.AssembleRawEnrollmentData(requestForm.RequestData);

			// 3.1. Дополнительная проверка субъектных данных, так как они гарантированно должны были быть
			// валидированы средствами рабочей станции

			if (!SubjectDnsAreEqual(request.Subject.Dn, enrollmentData.Dn))
			{
				// Так как имена субъектов не совпадают, выбрасываем критическое исключение
				throw new ArgumentException("Имена субъектов, указанные в форме и в запросе на сертификат, не совпадают.");
			}

			// 3.2. Все прочие данные проверяем более тщательно, так как никаких гарантий
			// мы не имеем

			// 3.2.1. Проверяем ASN-реквизиты альтернативных имен

			var requestAltNames = AlternativeNamesExtractor.ExtractAlternativeNames(request);

			// ReSharper disable once PossibleNullReferenceException
			if (!AlternativeNamesAreEqual(requestAltNames, enrollmentData.AlternativeNames))
			{
				throw new ArgumentException("Наборы альтернативных имен субъектов, указанные в форме и в запросе на сертификат, не совпадают.");
			}

			// 3.2.2. Проверяем расширения сертификата, отвечающие за области использования открытого ключа

			var requestUsage = CertificateUsageExtractor.ExtractCertificateUsage(request);

			// ReSharper disable once PossibleNullReferenceException
			if (!CertificateUsagesAreEqual(requestUsage, enrollmentData.CertificateUsage))
			{
				throw new ArgumentException("Области применения сертификатов, указанные в форме и в запросе на сертификат, не совпадают.");
			}
		}

		/// <summary>
		/// Same steps as the form overload, but compares the renewal request against the
		/// certificate being renewed.
		/// </summary>
		public void EnsureRequestDataEquality([NotNull] CertificateRequest certRequest, [NotNull] Certificate certToRenew)
		{
			if (certRequest == null)
			{
				throw new ArgumentNullException("certRequest");
			}

			if (certToRenew == null)
			{
				throw new ArgumentNullException("certToRenew");
			}

			var certData = new RawCertificateRequestData(certToRenew.Subject.Dn, certToRenew.Extensions);
			var requestData = new RawCertificateRequestData(certRequest.Subject.Dn, certRequest.CertificateExtensions);

			if (ByteArraysAreEqual(requestData.DerEncoding, certData.DerEncoding))
			{
				return;
			}

			var enrollmentData = EnrollmentDataConversions.AssembleRawEnrollmentData(certToRenew);

			// 3.1. Дополнительная проверка субъектных данных, так как они гарантированно должны были быть
			// валидированы средствами рабочей станции

			if (!SubjectDnsAreEqual(certRequest.Subject.Dn, enrollmentData.Dn))
			{
				// Так как имена субъектов не совпадают, выбрасываем критическое исключение
				throw new ArgumentException("Имена субъектов, указанные в запросе на сертификат и в обновляемом сертификате, не совпадают.");
			}

			// 3.2. Все прочие данные проверяем более тщательно, так как никаких гарантий
			// мы не имеем

			// 3.2.1. Проверяем ASN-реквизиты альтернативных имен

			var requestAltNames = AlternativeNamesExtractor.ExtractAlternativeNames(certRequest);

			// ReSharper disable once PossibleNullReferenceException
			if (!AlternativeNamesAreEqual(requestAltNames, enrollmentData.AlternativeNames))
			{
				throw new ArgumentException("Наборы альтернативных имен субъектов, в запросе на сертификат и в обновляемом сертификате, не совпадают.");
			}

			// 3.2.2. Проверяем расширения сертификата, отвечающие за области использования открытого ключа

			var requestUsage = CertificateUsageExtractor.ExtractCertificateUsage(certRequest);

			// ReSharper disable once PossibleNullReferenceException
			if (!CertificateUsagesAreEqual(requestUsage, enrollmentData.CertificateUsage))
			{
				throw new ArgumentException("Области применения сертификатов, в запросе на сертификат и в обновляемом сертификате, не совпадают.");
			}
		}

		#endregion

		/// <summary>
		/// Compares by re-encoding through parsed certificates, so both inputs must parse or this
		/// throws.
		/// </summary>
		private static bool CertificatesAreEqual([CanBeNull] byte[] lhs, [CanBeNull] byte[] rhs)
		{
			var certsNotEqual = !ReferenceEquals(lhs, rhs);

			if (certsNotEqual && lhs != null && rhs != null)
			{
				var lhsCert = PkiFactory.CreateCertificate(lhs);
				var rhsCert = PkiFactory.CreateCertificate(rhs);

				certsNotEqual = !string.Equals(lhsCert.Base64Encoding, rhsCert.Base64Encoding);
			}

			return !certsNotEqual;
		}

		private static bool SubjectDnsAreEqual(DistinguishedName lhs, DistinguishedName rhs)
		{
			var diff = new DistinguishedName.Diff(lhs, rhs);
			return diff.IsEmpty;
		}

		private static bool AlternativeNamesAreEqual(AlternativeNames lhs, AlternativeNames rhs)
		{
			return AlternativeNames.AreEqual(lhs, rhs);
		}

		/// <summary>
		/// Only the EKU lists are compared; other usage fields may differ.
		/// </summary>
		private static bool CertificateUsagesAreEqual(CertificateUsage lhs, CertificateUsage rhs)
		{
			return CertificateUsage.AreEkusEqual(lhs.Ekus, rhs.Ekus);
		}

		private static bool ByteArraysAreEqual([CanBeNull] byte[] lhs, [CanBeNull] byte[] rhs)
		{
			if (ReferenceEquals(lhs, rhs))
			{
				return true;
			}

			if (lhs == null || rhs == null)
			{
				return false;
			}

			if (lhs.Length != rhs.Length)
			{
				return false;
			}

			// ReSharper disable AccessToModifiedClosure
			return !lhs.Where((t, i) => t != rhs[i]).Any();
			// ReSharper restore AccessToModifiedClosure
		}
	}
}
