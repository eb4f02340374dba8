// Stand-in for the CA's request gateway: what the CA operator does behind it - adds request forms,
// issues certificates for posted requests (signed by the test CA's intermediate), rejects them, lists.
namespace EvmeDex.GatewayStub
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using EvmeDex.Asn1;
	using EvmeDex.Enroll;
	using EvmeDex.Enroll.Interfaces;
	using EvmeDex.Enroll.Server;

	using Org.BouncyCastle.Asn1;
	using Org.BouncyCastle.Asn1.Pkcs;
	using Org.BouncyCastle.Asn1.X509;
	using Org.BouncyCastle.Pkcs;
	using Org.BouncyCastle.X509;

	using AltNameTuple = EvmeDex.Enroll.Interfaces.Tuple<System.Security.Cryptography.Oid, string>;

	/// <summary>
	/// Действия оператора УЦ над формами шлюза.
	/// </summary>
	public class CaOperator
	{
		/// <summary>
		/// Подчиненный УЦ тестового УЦ проекта, которым подписываются выпускаемые сертификаты.
		/// </summary>
		public const int IssuingCaYear = 2010;

		private static readonly Dictionary<string, Action<SubjectName, string>> SubjectNameSetters_ =
			new Dictionary<string, Action<SubjectName, string>>
				{
					{ KnownDnAttributes.CommonName.Value, (n, v) => n.CommonName = v },
					{ KnownDnAttributes.Surname.Value, (n, v) => n.Fio = v },
					{ KnownDnAttributes.Inn.Value, (n, v) => n.Inn = v },
					{ KnownDnAttributes.Title.Value, (n, v) => n.Title = v },
					{ KnownDnAttributes.Organization.Value, (n, v) => n.Organization = v },
					{ KnownDnAttributes.OrganizationalUnit.Value, (n, v) => n.OrganizationalUnit = v },
					{ KnownDnAttributes.UnstructuredAddress.Value, (n, v) => n.PostalAddress = v },
					{ KnownDnAttributes.EmailAddress.Value, (n, v) => n.Email = v },
					{ KnownDnAttributes.Locality.Value, (n, v) => n.Locality = v },
					{ KnownDnAttributes.State.Value, (n, v) => n.State = v },
					{ KnownDnAttributes.Country.Value, (n, v) => n.Country = v },
					{ KnownDnAttributes.FssInsurantRegNumber.Value, (n, v) => n.FssInsurantRegNumber = v },
					{ KnownDnAttributes.FssSubdivisionCode.Value, (n, v) => n.FssSubdivisionCode = v }
				};

		private readonly FileGatewayDataSource dataSource_;

		public CaOperator(FileGatewayDataSource dataSource)
		{
			dataSource_ = dataSource;
		}

		/// <summary>
		/// Создает форму в состоянии New для ключевого носителя tokenId и области применения usageId
		/// (из certusages.xml). Имя субъекта - строка вида "CN=...,O=...,C=RU"; UnstructuredName
		/// становится альтернативным именем - идентификатором абонента, как при разборе сертификата.
		/// </summary>
		public RequestForm AddForm(string tokenId, string usageId, string subjectDn)
		{
			var subjectName = new SubjectName();
			var alternativeNames = new List<AltNameTuple>();
			var dn = new X509Name(subjectDn);
			var oids = dn.GetOidList();
			var values = dn.GetValueList();
			for (var i = 0; i < oids.Count; i++)
			{
				var oid = ((DerObjectIdentifier)oids[i]).Id;
				var value = (string)values[i];
				if (oid == KnownDnAttributes.UnstructuredName.Value)
				{
					alternativeNames.Add(new AltNameTuple(new System.Security.Cryptography.Oid(KonturExternClientIdOGN.OID.Value), value));
				}
				else if (SubjectNameSetters_.ContainsKey(oid))
				{
					SubjectNameSetters_[oid](subjectName, value);
				}
				else
				{
					throw new ArgumentException(string.Format("Атрибут {0} имени субъекта не поддерживается формой запроса.", oid));
				}
			}

			var form = new RequestForm
				{
					FormId = Guid.NewGuid(),
					TokenId = tokenId,
					FormState = RequestFormState.New,
					RequestReason = CertificateRequestReason.NewCertificate,
					RequestData = new CertificateRequestData
						{
							SubjectName = subjectName,
							AlternativeNames = alternativeNames.ToArray(),
							CertificateUsageTemplateId = usageId,
							SubjectSignatureQualification = SubjectSignatureQualification.None
						}
				}.InjectRawCertificateRequestData();

			dataSource_.AddRequestForm(form);
			return form;
		}

		/// <summary>
		/// Выпускает сертификат по отправленному запросу (форма в состоянии Pending): субъект, открытый ключ
		/// и запрошенные расширения берутся из PKCS#10, подпись - ключом подчиненного УЦ из caDir.
		/// </summary>
		public CaResponse Issue(Guid formId, int validityDays, string caDir)
		{
			var form = dataSource_.FindRequestForm(formId);
			if (form == null)
			{
				throw new ArgumentException("Форма запроса не найдена.");
			}
			if (form.FormState != RequestFormState.Pending)
			{
				throw new ArgumentException(string.Format("Форма запроса в состоянии {0}, а не Pending: запрос к УЦ по ней не отправлен или уже рассмотрен.", form.FormState));
			}

			var caRequest = dataSource_.FindCaRequest(formId);
			var request = new Pkcs10CertificationRequest(PkiFactory.CreateCertificateRequest(caRequest.CertificateRequest).DerEncoding);
			if (!request.Verify())
			{
				throw new ArgumentException("Подпись запроса на сертификат неверна.");
			}

			var requestInfo = request.GetCertificationRequestInfo();
			X509Extensions requestedExtensions = null;
			if (requestInfo.Attributes != null)
			{
				foreach (Asn1Encodable attributeObject in requestInfo.Attributes)
				{
					var attribute = AttributePkcs.GetInstance(attributeObject);
					if (attribute.AttrType.Id == CertificateExtensionsRA.OID_RSA.Value || attribute.AttrType.Id == CertificateExtensionsRA.OID_MS.Value)
					{
						requestedExtensions = X509Extensions.GetInstance(attribute.AttrValues[0]);
					}
				}
			}

			var issuerCertificate = new X509CertificateParser().ReadCertificate(
				TrustedCaCertificates.Intermediate.First(c => c.NotBefore.Year == IssuingCaYear).DerEncoding);
			var issuerKey = TestCa.ReadPrivateKey(System.IO.Path.Combine(caDir, string.Format("intermediate{0}.key.pem", IssuingCaYear)));

			var now = DateTime.UtcNow;
			var certificate = TestCa.Issue(
				requestInfo.Subject,
				requestInfo.SubjectPublicKeyInfo,
				issuerCertificate,
				issuerKey,
				now,
				now.AddDays(validityDays),
				null,
				requestedExtensions != null && requestedExtensions.GetExtension(X509Extensions.KeyUsage) != null
					? null
					: new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | KeyUsage.KeyEncipherment | KeyUsage.DataEncipherment),
				requestedExtensions);

			var caResponse = CaResponseBuilder.Build(form.FormId, PkiFactory.CreateCertificate(certificate.GetEncoded()));
			dataSource_.AddCaResponse(caResponse);
			return caResponse;
		}

		/// <summary>
		/// Отказывает в выпуске по форме в состоянии New или Pending.
		/// </summary>
		public CaResponse Reject(Guid formId, string rejectionReason)
		{
			var form = dataSource_.FindRequestForm(formId);
			if (form == null)
			{
				throw new ArgumentException("Форма запроса не найдена.");
			}
			if (form.FormState != RequestFormState.New && form.FormState != RequestFormState.Pending)
			{
				throw new ArgumentException(string.Format("Форма запроса в состоянии {0}, а не New или Pending.", form.FormState));
			}

			var caResponse = CaResponseBuilder.Build(formId, rejectionReason);
			dataSource_.AddCaResponse(caResponse);
			return caResponse;
		}

		public IEnumerable<string> List()
		{
			foreach (var form in dataSource_.GetAllRequestForms())
			{
				var caResponse = dataSource_.FindCaResponse(form.FormId);
				yield return string.Format(
					"{0} {1,-8} token={2} reason={3} usage={4} CN={5} request={6} response={7}",
					form.FormId,
					form.FormState,
					form.TokenId,
					form.RequestReason,
					form.RequestData == null ? null : form.RequestData.CertificateUsageTemplateId,
					form.RequestData == null || form.RequestData.SubjectName == null ? null : form.RequestData.SubjectName.CommonName,
					dataSource_.FindCaRequest(form.FormId) != null ? "yes" : "no",
					caResponse == null ? "none" : caResponse.Certificate != null ? "issued" : "rejected: " + caResponse.RejectionReason);
			}
		}
	}
}
