using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using EvmeDex.Asn1;


namespace EvmeDex.Enroll
{
    public class CertificateChain
    {
        private readonly System.Collections.Generic.List<Certificate> chain_;
        private readonly int chainLength_;
        private readonly string chainStatus_;


        public static CertificateChain Build(Certificate certificate, bool disableCrlCheck)
        {
            // The chain is built here rather than by X509Chain, whose engine under Mono cannot
            // decode GOST keys. Each issuer is looked up by name among the bundled CA certificates
            // and the system's Root and CA stores, and its signature on the certificate below is
            // checked. The root must be in a Root store to be trusted. Validity is judged at the
            // current UTC time. Revocation is not checked: no CRLs are fetched (disableCrlCheck
            // changes nothing).
            var roots = ReadStores(StoreName.Root);
            var candidates = TrustedCaCertificates.All.Concat(ReadStores(StoreName.CertificateAuthority)).Concat(roots).ToList();
            var chain = new System.Collections.Generic.List<Certificate> { certificate };
            var status = new System.Collections.Generic.List<X509ChainStatusFlags>();
            var current = certificate;
            while (!DistinguishedName.Compare(current.Issuer.Dn, current.Subject.Dn).IsEmpty) {
                var issuer = candidates.FirstOrDefault(c => DistinguishedName.Compare(c.Subject.Dn, current.Issuer.Dn).IsEmpty
                    && Helpers.Signaturer.VerifySignature(current, c.PublicKey));
                if (issuer == null || chain.Contains(issuer)) {
                    status.Add(X509ChainStatusFlags.PartialChain);
                    break;
                }
                chain.Add(issuer);
                current = issuer;
            }
            if (status.Count == 0 && !Helpers.Signaturer.VerifySignature(current, current.PublicKey))
                status.Add(X509ChainStatusFlags.NotSignatureValid);
            if (status.Count == 0 && !roots.Any(r => r.Sha1Thumbprint == current.Sha1Thumbprint))
                status.Add(X509ChainStatusFlags.UntrustedRoot);
            if (chain.Any(c => DateTime.UtcNow < c.NotBefore.ToUniversalTime() || DateTime.UtcNow > c.NotAfter.ToUniversalTime()))
                status.Add(X509ChainStatusFlags.NotTimeValid);

            // The build result is kept even when it is not valid. The constructor rejects only chains
            // with fewer than two elements.
            return new CertificateChain(chain, status.Count == 0, string.Join(", ", status.Select(f => f.ToString()).ToArray()));
        }

        private static System.Collections.Generic.List<Certificate> ReadStores(StoreName storeName)
        {
            var certificates = new System.Collections.Generic.List<Certificate>();
            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine }) {
                var store = new X509Store(storeName, location);
                store.Open(OpenFlags.ReadOnly);
                certificates.AddRange(store.Certificates.Cast<X509Certificate2>().Select(c => PkiFactory.CreateCertificate(c.RawData)));
                store.Close();
            }
            return certificates;
        }

        private CertificateChain(System.Collections.Generic.List<Certificate> chain, bool isEndEntityCertificateValid, string chainStatus)
        {
            if (chain == null) {
                throw new ArgumentNullException("chain");
            }

            // With at least two elements, the root index and the intermediate count below can
            // never be negative.
            if (chain.Count < 2) {
                throw new ArgumentException("Корректная цепочка сертификатов должна содержать по крайней мере два сертификата.", "chain");
            }

            chain_ = chain;
            chainLength_ = chain_.Count;
            chainStatus_ = chainStatus;
            IsEndEntityCertificateValid = isEndEntityCertificateValid;
        }

        public string ChainStatus {
            get {
                // Lists the status flags of the whole chain, separated by commas. It is empty when
                // no problems were found.
                return chainStatus_;
            }
        }

        public bool IsEndEntityCertificateValid { get; private set; }
        public Certificate EndEntityCertificate { get { return chain_[0]; } }
        public Certificate RootCaCertificate { get { return chain_[chainLength_ - 1]; } }
        public System.Collections.Generic.IEnumerable<Certificate> IntermediateCaCertificates {
            get {
                // For a chain of 4 elements, the end entity is skipped, 4 - 2 = 2 intermediates
                // are taken, and the root is left out.
                return CaChainElements.Take(chainLength_ - 2);
            }
        }

        public System.Collections.Generic.IEnumerable<Certificate> CaCertificates {
            get {
                return CaChainElements;
            }
        }

        private System.Collections.Generic.IEnumerable<Certificate> CaChainElements {
            get {
                return chain_.Skip(1);
            }
        }
    }
}
