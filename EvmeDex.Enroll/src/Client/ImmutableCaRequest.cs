/*
 * Wraps a CaRequest for reading. Its DER-encoded certificate request and optional certificate to
 * renew are parsed once in the constructor, so later reads return the same parsed objects.
 */
using System;

using EvmeDex.Asn1;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll.Client
{
    public class ImmutableCaRequest
    {
        private readonly CaRequest request_;

        private readonly CertificateRequest certRequest_;

        private readonly Certificate certToRenew_;

        public ImmutableCaRequest([NotNull] CaRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // The certificate request is required. The certificate to renew may be null, and then
            // CertificateToRenew stays null.
            if (request.CertificateRequest == null)
            {
                throw new ArgumentException("request.CertificateRequest == null.", "request");
            }

            // The original request is kept, and its FormId, reason and secret phrase are read from
            // it on each access. Later changes to that object show through those properties, but
            // not through the already parsed certificates.
            request_ = request;
            certRequest_ = PkiFactory.CreateCertificateRequest(request.CertificateRequest);

            if (request.CertificateToRenew != null)
            {
                certToRenew_ = PkiFactory.CreateCertificate(request.CertificateToRenew);
            }
        }

        public Guid FormId
        {
            get
            {
                return request_.FormId;
            }
        }

        public CertificateRequestReason RequestReason
        {
            get
            {
                return request_.RequestReason;
            }
        }

        public CertificateRequest CertificateRequest
        {
            get
            {
                return certRequest_;
            }
        }

        public Certificate CertificateToRenew
        {
            get
            {
                return certToRenew_;
            }
        }

        public string SecretPhrase
        {
            get
            {
                return request_.SecretPhrase;
            }
        }
    }
}
