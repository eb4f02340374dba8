/*
 * Drives the renewal of an existing certificate through the gateway in a fixed order.
 * GenerateCaRequest builds and signs a request from the old certificate, and
 * PostProlongationRequest sends it and stores the form id the gateway returns. GetCaResponse then
 * fetches the answer for that id, and ArchiveRequestForm closes the form once an answer is held.
 * An empty FormId and a null caRequest_ mark the stages not yet reached, and each method checks
 * them to refuse calls made out of order. Every gateway call uses a new proxy from the factory.
 */
namespace EvmeDex.Enroll.Client
{
    using System;

    using EvmeDex.Asn1;
    using EvmeDex.Enroll.Interfaces;

    public class ProlongationRequestController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ProlongationRequestController));

        private readonly IGatewayProxyFactory gatewayProxyFactory_;

        private readonly string tokenId_;

        /// <summary>
        /// The raw request sent to the gateway. Non-null means a request has been generated;
        /// CaRequest is its parsed view.
        /// </summary>
        private CaRequest caRequest_;

        public Guid FormId { get; private set; }

        public Certificate CertificateToRenew { get; private set; }

        public ImmutableCaRequest CaRequest { get; private set; }

        public ImmutableCaResponse CaResponse { get; private set; }

        public ProlongationRequestController([NotNull] IGatewayProxyFactory gatewayProxyFactory, [NotNull] string tokenId, [NotNull] Certificate certificateToRenew)
        {
            if (gatewayProxyFactory == null)
            {
                throw new ArgumentNullException("gatewayProxyFactory");
            }

            // An empty token id is refused as well, still with ArgumentNullException.
            if (string.IsNullOrEmpty(tokenId))
            {
                throw new ArgumentNullException("tokenId");
            }

            if (certificateToRenew == null)
            {
                throw new ArgumentNullException("certificateToRenew");
            }

            // Guid.Empty means not yet posted. The id returned by the gateway replaces it.
            this.FormId = Guid.Empty;

            this.gatewayProxyFactory_ = gatewayProxyFactory;
            this.tokenId_ = tokenId;
            this.CertificateToRenew = certificateToRenew;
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

            if (!this.FormId.Equals(Guid.Empty))
            {
                throw new InvalidOperationException("Запрос на обновление сертификата уже был отправлен ранее.");
            }

            if (caRequest_ != null)
            {
                throw new InvalidOperationException("Запрос на сертификат уже был сгенерирован.");
            }

            // The new request copies the subject name and extensions of the certificate being
            // renewed, so it asks for the same subject data.
            var certRequestData = new RawCertificateRequestData(this.CertificateToRenew.Subject.Dn, this.CertificateToRenew.Extensions);
            var certRequest = enrollment.GenerateRequest(certRequestData, keyContainer);

            CmsMessage signedCertRequest;
            try
            {
                // The request is signed with the certificate being renewed, using the machine
                // store when the key container does. The request sent carries the signed message's
                // encoding, an empty FormId and the Prolongation reason.
                signedCertRequest = enrollment.SignRequest(certRequest, CertificateToRenew, keyContainer.UseLocalMachineStore);

                caRequest_ = new CaRequest
                {
                    CertificateRequest = signedCertRequest.DerEncoding,
                    CertificateToRenew = CertificateToRenew.DerEncoding,
                    FormId = Guid.Empty,
                    RequestReason = CertificateRequestReason.Prolongation,
                    SecretPhrase = secretPhrase
                };
            }
            catch (Exception e)
            {
                // Any signing failure deletes the newly generated key container before rethrowing.
                // caRequest_ stays null, so GenerateCaRequest can be called again.
                Log.Info("Не удалось подписать запрос на обновление.", e);

                // Если пользователь не будет подписывать, PIN будет неизвестен.
                enrollment.DeleteKeyContainer(keyContainer);

                throw;
            }

            // The parsed view is built only after signing has succeeded.
            this.CaRequest = new ImmutableCaRequest(caRequest_);
        }

        public void PostProlongationRequest()
        {
            if (!FormId.Equals(Guid.Empty))
            {
                throw new InvalidOperationException("Запрос на обновление сертификата уже был отправлен ранее.");
            }

            if (caRequest_ == null)
            {
                throw new InvalidOperationException("Запрос на сертификат еще не был сгенерирован.");
            }

            var proxy = this.gatewayProxyFactory_.GetGatewayProxy();
            // FormId is set only when the gateway call returns. If the call throws, the request
            // stays unposted and posting can be tried again.
            this.FormId = proxy.PostProlongationRequest(this.tokenId_, caRequest_);
        }

        public void GetCaResponse()
        {
            if (this.FormId.Equals(Guid.Empty))
            {
                throw new InvalidOperationException("Запрос на обновление сертификата еще не был отправлен.");
            }

            var proxy = this.gatewayProxyFactory_.GetGatewayProxy();
            var caResponse = proxy.GetCaResponse(this.tokenId_, this.FormId);
            // A null answer leaves CaResponse null, and ArchiveRequestForm then refuses to run.
            this.CaResponse = caResponse != null ? new ImmutableCaResponse(caResponse) : null;
        }

        /// <summary>
        /// A held response implies a non-empty FormId, because GetCaResponse requires one before it
        /// can set CaResponse.
        /// </summary>
        public void ArchiveRequestForm()
        {
            if (CaResponse == null)
            {
                throw new InvalidOperationException("Ответ УЦ на запрос еще не был получен.");
            }

            var proxy = this.gatewayProxyFactory_.GetGatewayProxy();
            proxy.ArchiveRequestForm(this.tokenId_, this.FormId);
        }
    }
}
