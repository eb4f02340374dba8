/*
 * Wraps a CaResponse for reading. The issued certificate and each trust-chain entry are parsed
 * once in the constructor, while the form id and rejection reason are read from the wrapped
 * response on each access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using EvmeDex.Asn1;
using EvmeDex.Enroll.Interfaces;

namespace EvmeDex.Enroll.Client
{
    public class ImmutableCaResponse
    {
        private readonly CaResponse response_;

        private readonly Certificate certificate_;

        private readonly List<Certificate> trustChain_ = new List<Certificate>();

        public ImmutableCaResponse([NotNull] CaResponse response)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            this.response_ = response;
            // A missing certificate leaves Certificate null, so readers must check it before use.
            if (response_.Certificate != null)
            {
                certificate_ = PkiFactory.CreateCertificate(response_.Certificate);
            }

            // A null trust chain gives an empty collection rather than null. Entries keep the
            // order the response lists them in.
            if (response.TrustChain != null)
            {
                this.trustChain_.AddRange(response.TrustChain.Select(c => PkiFactory.CreateCertificate(c)));
            }
        }

        public Guid FormId
        {
            get
            {
                return response_.FormId;
            }
        }

        public Certificate Certificate
        {
            get
            {
                return certificate_;
            }
        }

        public ReadOnlyCollection<Certificate> TrustChain
        {
            get
            {
                // A read-only view over the internal list, which is filled only by the
                // constructor.
                return trustChain_.AsReadOnly();
            }
        }

        public string RejectionReason
        {
            get
            {
                return response_.RejectionReason;
            }
        }
    }
}
