/*
 * Serves certificate enrollment calls from key tokens, on top of a pluggable data source. Each
 * public call formats a log entry and runs its Impl method through InvokeMethodImpl, which times
 * the call, logs failures and rewraps them. Request forms are bound to a token identifier: a CA
 * request is accepted only for a New form, and archiving only for an Examined one. Renewal
 * requests skip the form stage: the gateway checks the old certificate and the signed request
 * itself, builds the form and stores both together.
 */
namespace EvmeDex.Enroll.Server
{
	using System;
	using System.Diagnostics;

	using EvmeDex.Asn1;
	using EvmeDex.Enroll.Interfaces;

	using log4net;

	public class ProtoGateway : ICertificateEnrollmentGateway
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ProtoGateway));

		[NotNull]
		private readonly IGatewayDataSource dataSource_;

		[NotNull]
		private readonly IGatewayRequestValidator requestValidator_ = new GatewayRequestValidator();

		public ProtoGateway([NotNull] IGatewayDataSource dataSource)
		{
			if (dataSource == null)
			{
				throw new ArgumentNullException("dataSource");
			}

			dataSource_ = dataSource;

			Log.InfoFormat("Шлюз использует источник данных {0}.", dataSource_);
		}

		#region ICertificateEnrollmentGateway Members

		public RequestForm[] GetRequestForms(string tokenId, RequestFormState formState)
		{
			var callLogEntry = this.FormatGetRequestFormsCallLogEntry(tokenId, formState);
			return InvokeMethodImpl(callLogEntry, () => GetRequestFormsImpl(tokenId, formState));
		}

		public void PostCaRequest(string tokenId, CaRequest caRequest)
		{
			var callLogEntry = this.FormatPostCaRequestCallLogEntry(tokenId, caRequest);
			// Void operations reuse the generic wrapper, with object as the result type and a null
			// return.
			InvokeMethodImpl<object>(
				callLogEntry,
				() =>
					{
						PostCaRequestImpl(caRequest, tokenId);
						return null;
					});
		}

		public CaResponse GetCaResponse(string tokenId, Guid formId)
		{
			var callLogEntry = this.FormatGetCaResponseCallLogEntry(tokenId, formId);
			return InvokeMethodImpl(callLogEntry, () => GetCaResponseImpl(formId, tokenId));
		}

		public void ArchiveRequestForm(string tokenId, Guid formId)
		{
			var callLogEntry = this.FormatArchiveRequestFormCallLogEntry(tokenId, formId);
			InvokeMethodImpl<object>(
				callLogEntry,
				() =>
					{
						ArchiveRequestFormImpl(formId, tokenId);
						return null;
					});
		}

		public Guid PostProlongationRequest(string tokenId, CaRequest caRequest)
		{
			var callLogEntry = this.FormatPostProlongationRequestCallLogEntry(tokenId, caRequest);
			return InvokeMethodImpl(callLogEntry, () => PostProlongationRequestImpl(tokenId, caRequest));
		}

		#endregion

		#region Impl

		/// <summary>
		/// Every exception, including the ArgumentExceptions raised by validation, reaches the
		/// caller as a plain Exception whose message embeds the original's full text; the original
		/// is kept as InnerException. Elapsed time is logged in finally, so failed calls are timed
		/// too.
		/// </summary>
		private static TResult InvokeMethodImpl<TResult>(string methodCallLogEntry, Func<TResult> methodImpl)
		{
			var watch = Stopwatch.StartNew();

			try
			{
				return methodImpl();
			}
			catch (Exception e)
			{
				Log.Error(string.Format("При обработке запроса {0} произошла ошибка.", methodCallLogEntry), e);
				throw new Exception(string.Format("При обработке запроса на шлюзе произошла ошибка. {0}", e), e);
			}
			finally
			{
				Log.InfoFormat("Время обработки запроса {0}: {1}.", methodCallLogEntry, watch.FormatElapsedTime());
			}
		}

		private RequestForm[] GetRequestFormsImpl(string tokenId, RequestFormState formState)
		{
			return dataSource_.GetRequestForms(tokenId, formState);
		}

		private void PostCaRequestImpl(CaRequest caRequest, string tokenId)
		{
			if (caRequest == null)
			{
				throw new ArgumentNullException("caRequest");
			}

			var requestForm = dataSource_.FindRequestForm(caRequest.FormId);

			if (requestForm == null)
			{
				throw new ArgumentException("Форма, соответствующая переданному запросу на сертификат, не найдена.");
			}

			// String Equals is ordinal and case-sensitive; a form owned by another token is
			// refused before its state is examined.
			if (!requestForm.TokenId.Equals(tokenId))
			{
				throw new ArgumentException("Форма, соответствующая переданному запросу на сертификат, привязана" + " к другому ключевому носителю.");
			}

			if (requestForm.FormState != RequestFormState.New)
			{
				throw new ArgumentException("Форма, соответствующая переданному запросу на сертификат, не" + " находится в состоянии New.");
			}

			// Validation runs before storing, so a mismatch throws and nothing is added to the
			// data source.
			requestValidator_.EnsureRequestDataEquality(caRequest, requestForm);

			dataSource_.AddCaRequest(caRequest);
		}

		private CaResponse GetCaResponseImpl(Guid formId, string tokenId)
		{
			var requestForm = dataSource_.FindRequestForm(formId);

			if (requestForm == null)
			{
				throw new ArgumentException("Форма запроса не найдена.");
			}

			if (!requestForm.TokenId.Equals(tokenId))
			{
				throw new ArgumentException("Форма запроса привязана к другому ключевому носителю.");
			}

			// No state check here: a response is looked up for a form in any state, once the token
			// matches.
			return dataSource_.FindCaResponse(formId);
		}

		private void ArchiveRequestFormImpl(Guid formId, string tokenId)
		{
			var requestForm = dataSource_.FindRequestForm(formId);

			if (requestForm == null)
			{
				throw new ArgumentException("Форма запроса не найдена.");
			}

			if (!requestForm.TokenId.Equals(tokenId))
			{
				throw new ArgumentException("Форма запроса привязана к другому ключевому носителю.");
			}

			// Archiving is allowed only from Examined; any other state is refused.
			if (requestForm.FormState != RequestFormState.Examined)
			{
				throw new ArgumentException("Форма запроса не находится в состоянии Examined.");
			}

			dataSource_.ArchiveRequestForm(formId);
		}

		private Guid PostProlongationRequestImpl(string tokenId, CaRequest caRequest)
		{
			if (string.IsNullOrEmpty(tokenId))
			{
				throw new ArgumentException("Идентификатор ключевого носителя не может быть пустым.", "tokenId");
			}

			if (caRequest == null)
			{
				throw new ArgumentNullException("caRequest");
			}

			if (caRequest.CertificateRequest == null)
			{
				throw new ArgumentException("В запросе отсутствует запрос на сертификат");
			}

			if (caRequest.CertificateToRenew == null)
			{
				throw new ArgumentException("В запросе отсутствует обновляемый сертификат");
			}

			// Both byte arrays are parsed first, so a malformed certificate or request fails
			// before any validation.
			var certToRenew = PkiFactory.CreateCertificate(caRequest.CertificateToRenew);
			var request = PkiFactory.CreateCertificateRequest(caRequest.CertificateRequest);

			// Провалидируем входные данные

			var validator = new ReneweeCertificateValidator(certToRenew, false);

			// The date check needs no chain; the next three checks build one chain once and share
			// it.
			if (!validator.IsExpirationDateValid)
			{
				throw new ArgumentException("Срок действия обновляемого сертификата или уже истек или истекает не скоро.");
			}

			if (!validator.IsCertificateValid)
			{
				throw new ArgumentException(string.Format("Обновляемый сертификат недействителен ({0}).", validator.CertificateChainStatus));
			}

			if (!validator.IsCertificateIssuedByTrustedCa)
			{
				throw new ArgumentException("Обновляемый сертификат выдан УЦ, не входящим в сеть доверенных УЦ ЗАО Примертех.");
			}

			if (!validator.IsCertificateUsageTemplateKnown)
			{
				throw new ArgumentException("Шаблон области применения обновляемого сертификата не опознан.");
			}

			var requestValidator = new CertificateRequestValidator(caRequest.CertificateRequest);

			// Refuses a request whose signature does not verify against the certificate being
			// renewed.
			if (!requestValidator.IsSignedBy(certToRenew))
			{
				throw new ArgumentException("Запрос на сертификат подписан сертификатом, отличным от обновляемого.");
			}

			// Then the request's subject name, alternative names and key usages must match those
			// of the old certificate.
			requestValidator_.EnsureRequestDataEquality(request, certToRenew);

			var requestReason = caRequest.RequestReason;

			switch (requestReason)
			{
				case CertificateRequestReason.Prolongation:
				case CertificateRequestReason.UserInfoAlteration:

					// A renewal creates its own form, so the caller must leave FormId empty; any
					// other value is refused.
					if (!caRequest.FormId.Equals(Guid.Empty))
					{
						throw new ArgumentException("Идентификатор формы запроса в запросе на сертификат должен быть нулевым GUID'ом.");
					}

					var requestForm = RequestFormBuilder.BuildProlongationRequestForm(tokenId, requestReason, request, certToRenew);
					// The new form's id is written into the request before saving, so the stored
					// request points to its form. The same id is returned to the caller for later
					// calls such as GetCaResponse.
					caRequest.FormId = requestForm.FormId;

					dataSource_.AddProlongationRequest(requestForm, caRequest);

					return requestForm.FormId;
			}

			// Every reason other than the two cases above ends here.
			throw new ArgumentException(
				"Причина запроса к УЦ отличается от Prolongation (Обновление сертификата по истечении срока действия) и от UserInfoAlteration (Изменение реквизитов пользователя / абонента).");
		}

		#endregion
	}
}
