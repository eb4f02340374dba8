using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using EvmeDex.Asn1;


namespace EvmeDex.Enroll
{
    public class CertificateChain
    {
        private readonly X509Chain chain_;
        private readonly int chainLength_;


        public static CertificateChain Build(Certificate certificate, bool disableCrlCheck)
        {
            // Revocation is checked for every element except the root. With disableCrlCheck it is
            // not checked at all. Validity is judged at the current UTC time.
            var chainPolicy = new X509ChainPolicy {
                RevocationFlag = X509RevocationFlag.ExcludeRoot,
                RevocationMode = disableCrlCheck ? X509RevocationMode.NoCheck : X509RevocationMode.Online,
                VerificationFlags = X509VerificationFlags.NoFlag,
                VerificationTime = DateTime.UtcNow
            };

            // The bundled CA certificates are given to the chain engine as extra intermediates.
            // They are not trusted roots, so the root must still be trusted by the system.
            chainPolicy.ExtraStore.AddRange(
                TrustedCaCertificates.All
                .Select(c => new X509Certificate2(c.DerEncoding))
                .ToArray());

            // X509Chain(false) builds in the current-user context, not the machine context.
            var chain = new X509Chain(false) {
                ChainPolicy = chainPolicy
            };

            // The build result is kept even when it is false. The constructor rejects only chains
            // with fewer than two elements.
            bool isValid = chain.Build(new X509Certificate2(certificate.DerEncoding));
            return new CertificateChain(chain, isValid);
        }

        private CertificateChain(X509Chain chain, bool isEndEntityCertificateValid)
        {
            if (chain == null) {
                throw new ArgumentNullException("chain");
            }

            // With at least two elements, the root index and the intermediate count below can
            // never be negative.
            if (chain.ChainElements.Count < 2) {
                throw new ArgumentException("Корректная цепочка сертификатов должна содержать по крайней мере два сертификата.", "chain");
            }

            chain_ = chain;
            chainLength_ = chain_.ChainElements.Count;
            IsEndEntityCertificateValid = isEndEntityCertificateValid;
        }

        public string ChainStatus {
            get {
                // Lists the status flags of the whole chain, separated by commas. It is empty when
                // the engine reported no problems.
                return string.Join(", ", chain_.ChainStatus.Select(cs => cs.Status.ToString()).ToArray());
            }
        }

        public bool IsEndEntityCertificateValid { get; private set; }
        public Certificate EndEntityCertificate { get { return ExtractCertificate(chain_.ChainElements[0]); } }
        public Certificate RootCaCertificate { get { return ExtractCertificate(chain_.ChainElements[chainLength_ - 1]); } }
        public System.Collections.Generic.IEnumerable<Certificate> IntermediateCaCertificates {
            get {
                // For a chain of 4 elements, the end entity is skipped, 4 - 2 = 2 intermediates
                // are taken, and the root is left out.
                return CaChainElements.Take(chainLength_ - 2).Select(ce => ExtractCertificate(ce));
            }
        }

        public System.Collections.Generic.IEnumerable<Certificate> CaCertificates {
            get {
                return CaChainElements.Select(ce => ExtractCertificate(ce));
            }
        }

        private System.Collections.Generic.IEnumerable<X509ChainElement> CaChainElements {
            get {
                return chain_.ChainElements.Cast<X509ChainElement>().Skip(1);
            }
        }

        private static Certificate ExtractCertificate(X509ChainElement chainElement)
        {
            return PkiFactory.CreateCertificate(chainElement.Certificate.RawData);
        }
    }
}
