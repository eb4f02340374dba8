/*
 * Drives one request form from the gateway through its steps. GenerateCaRequest builds a request
 * from the form's own raw data, PostCaRequest sends it, GetCaResponse fetches the answer and
 * ArchiveRequestForm closes the form. Unlike renewal, the form id and token come from the form
 * itself. The form's state is read from the snapshot taken at construction and is not refreshed
 * here; only caRequest_, CaResponse and JustArchived change. Every gateway call uses a new proxy
 * from the factory.
 */
namespace EvmeDex.Enroll.Client
{
    using System;

    using EvmeDex.Enroll.Interfaces;

    public class RequestFormController
    {
        private readonly IGatewayProxyFactory gatewayProxyFactory_;

        /// <summary>
        /// Null until GenerateCaRequest succeeds, and a second generation is refused once it is
        /// set.
        /// </summary>
        private CaRequest caRequest_;

        public ImmutableRequestForm RequestForm { get; private set; }

        public ImmutableCaRequest CaRequest { get; private set; }

        public ImmutableCaResponse CaResponse { get; private set; }

        /// <summary>
        /// Позволяет уведомить клиента о подавлении данной формы.
        /// 
        /// Сопутствующий этому сценарию нюанс: мы не будем обновлять форму после ArchiveRequestForm() вплоть до перезапуска клиента, 
        /// поэтому имеет смысл позволить обновлять flag'и, регулирующие операцию отправки формы на сервер, в рамках конкретного контроллера.
        /// </summary>
        public bool JustArchived { get; private set; }

        public RequestFormController([NotNull] IGatewayProxyFactory gatewayProxyFactory, [NotNull] ImmutableRequestForm form)
        {
            if (gatewayProxyFactory == null)
            {
                throw new ArgumentNullException("gatewayProxyFactory");
            }

            if (form == null)
            {
                throw new ArgumentNullException("form");
            }

            this.gatewayProxyFactory_ = gatewayProxyFactory;
            RequestForm = form;
            JustArchived = false;
        }

        public void GenerateCaRequest(ICertificateEnrollment enrollment, PInvoke.CryptoApi.KeyContainerDescriptor keyContainer, string secretPhrase)
        {
            if (enrollment == null)
            {
                throw new ArgumentNullException("enrollment");
            }

            if (keyContainer == null)
            {
                throw new ArgumentNullException("keyContainer");
            }

            // Only forms in the New state accept a request.
            if (RequestForm.FormState != RequestFormState.New)
            {
                throw new InvalidOperationException("Запрос на сертификат для этой формы уже был отправлен ранее.");
            }

            if (caRequest_ != null)
            {
                throw new InvalidOperationException("Запрос на сертификат для этой формы уже был сгенерирован.");
            }

            // Generates the request from the form's decoded raw data with the given key container;
            // there is no signing step, unlike renewal. If generation throws, caRequest_ stays
            // null.
            var certReq = enrollment.GenerateRequest(RequestForm.RawCertificateRequestData, keyContainer);

            // Copies the form id and reason from the form. The renewal certificate's encoding is
            // included when the form has one, and null otherwise.
            caRequest_ = new CaRequest
            {
                CertificateRequest = certReq.DerEncoding,
                CertificateToRenew = RequestForm.CertificateToRenew != null ? RequestForm.CertificateToRenew.DerEncoding : null,
                FormId = RequestForm.FormId,
                RequestReason = RequestForm.RequestReason,
                SecretPhrase = secretPhrase
            };

            CaRequest = new ImmutableCaRequest(caRequest_);
        }

        public void PostCaRequest()
        {
            if (RequestForm.FormState != RequestFormState.New)
            {
                throw new InvalidOperationException("Запрос на сертификат для этой формы уже был отправлен ранее.");
            }

            if (caRequest_ == null)
            {
                throw new InvalidOperationException("Запрос на сертификат еще не был сгенерирован.");
            }

            var proxy = gatewayProxyFactory_.GetGatewayProxy();
            proxy.PostCaRequest(RequestForm.TokenId, caRequest_);
        }

        /// <summary>
        /// There is no stage check, so this can run at any time. A null answer clears a previously
        /// held CaResponse.
        /// </summary>
        public void GetCaResponse()
        {
            var proxy = gatewayProxyFactory_.GetGatewayProxy();
            var caResponse = proxy.GetCaResponse(RequestForm.TokenId, RequestForm.FormId);

            CaResponse = caResponse != null ? new ImmutableCaResponse(caResponse) : null;
        }

        /// <summary>
        /// Forms in any state other than Examined need a response fetched first.
        /// </summary>
        public void ArchiveRequestForm()
        {
            // Заявка со статусом RequestFormState.Examined может не содержать CaResponse.
            if (CaResponse == null && RequestForm.FormState != RequestFormState.Examined)
            {
                throw new InvalidOperationException("Ответ УЦ на запрос еще не был получен.");
            }

            var proxy = gatewayProxyFactory_.GetGatewayProxy();
            proxy.ArchiveRequestForm(RequestForm.TokenId, RequestForm.FormId);

            // Set only after the gateway call returns without an exception. A failed archive
            // leaves it false.
            JustArchived = true;
        }
    }
}
