/*
 * Lazily loads root and intermediate CA certificates from this assembly's embedded resources and
 * exposes them separately or combined. The first access to Root or Intermediate fills both lists
 * in one pass. All yields the roots first, then the intermediates.
 */
using System.Collections.Generic;
using System.Reflection;
using EvmeDex.Asn1;

namespace EvmeDex.Enroll
{
    public static class TrustedCaCertificates
    {
        public static IEnumerable<Certificate> All
        {
            get
            {
                // Enumeration is deferred, so loading happens when All is first enumerated, not
                // when the property is read.
                foreach (var cert in Root) yield return cert;
                foreach (var cert in Intermediate) yield return cert;
            }
        }

        public static IEnumerable<Certificate> Root
        {
            get
            {
                // A null list triggers LoadCertificates, which replaces both lists.
                if (RootCertificates_ == null) LoadCertificates();
                return RootCertificates_;
            }
        }

        public static IEnumerable<Certificate> Intermediate
        {
            get
            {
                if (IntermediateCertificates_ == null) LoadCertificates();
                return IntermediateCertificates_;
            }
        }

        private static void LoadCertificates()
        {
            RootCertificates_ = new List<Certificate>();
            IntermediateCertificates_ = new List<Certificate>();
            var resourceReader = new ResourceReader(Assembly.GetExecutingAssembly());
            // Only resource names matching this pattern are read, and the name decides the list:
            // one containing "ca_certificates.root" goes to the roots. A name containing neither
            // marker is skipped.
            foreach (var resourceName in resourceReader.GetResourceNames(@".*ca_certificates.*\.cer$"))
            {
                if (resourceName.Contains("ca_certificates.root"))
                    RootCertificates_.Add(PkiFactory.CreateCertificate(resourceReader.ReadResource(resourceName)));
                if (resourceName.Contains("ca_certificates.intermediate"))
                    IntermediateCertificates_.Add(PkiFactory.CreateCertificate(resourceReader.ReadResource(resourceName)));
            }
        }

        private static List<Certificate> RootCertificates_;
        private static List<Certificate> IntermediateCertificates_;
    }
}
