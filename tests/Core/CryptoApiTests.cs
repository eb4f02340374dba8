/*
 * Tests Config.DefaultCertificateEnrollment and the CryptoAPI wrappers end to end: key containers
 * and their listing, installation of user and CA certificates into the CryptoAPI stores and into
 * Mono's X509Store, OID registration, the stored proxy password, PIN errors and missing
 * containers. NewKey and Issue are the shared helpers, and ComTests also uses Issue. NewKey
 * creates a uniquely named current-user container and its request. Issue returns a certificate for
 * that request's public key, so installing it binds it to the container that made the request. The
 * constructor reinitialises the environment before every test, since xUnit builds a new instance
 * for each.
 */
namespace EvmeDex.Tests.Core
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using EvmeDex.Asn1;
    using EvmeDex.Configuration;
    using EvmeDex.Enroll;
    using EvmeDex.PInvoke.CryptoApi;
    using EvmeDex.Tests.Enroll;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Crypto.Operators;
    using Org.BouncyCastle.Math;
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;
    using Xunit;
    using Certificate = EvmeDex.Asn1.Certificate;
    using CertificateRequest = EvmeDex.Asn1.CertificateRequest;

    /// <summary>Key containers, certificate stores, OIDs and data protection through the CryptoAPI stand-in (stubs/capi).</summary>
    public class CryptoApiTests
    {
        public CryptoApiTests()
        {
            StubEnvironment.Init();
        }

        /// <summary>A new key container with a key pair and its request, made as the wizards make them.</summary>
        internal static KeyContainerDescriptor NewKey(out CertificateRequest request)
        {
            // The GUID suffix keeps each test's container apart from those made by other tests or
            // earlier runs.
            var container = new KeyContainerDescriptor(Config.DefaultCsp, KeysetType.CurrentUser, "test-" + Guid.NewGuid().ToString("N"));
            // Generating the request is the step that creates the key pair inside the container.
            // The request comes back through the out parameter.
            request = Config.DefaultCertificateEnrollment.GenerateRequest(
                EnrollTests.PortalClient("ivanov@kontur.services.example").BuildRawEnrollmentData(), container);
            return container;
        }

        /// <summary>A certificate for the key of a PKCS#10 request, signed by a throwaway CA.</summary>
        internal static Certificate Issue(byte[] request)
        {
            // Only the subject and the public key are taken from the request. Its signature and
            // requested extensions are neither checked nor copied.
            var info = new Pkcs10CertificationRequest(request).GetCertificationRequestInfo();
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            gen.SetIssuerDN(new X509Name("CN=Test CA"));
            gen.SetSubjectDN(info.Subject);
            // Validity runs from a day ago to a year ahead, so the certificate is already valid
            // when a test installs it.
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            gen.SetPublicKey(PublicKeyFactory.CreateKey(info.SubjectPublicKeyInfo));
            // A fresh CA key is made for each call and discarded after signing. No certificate
            // exists for "CN=Test CA", so only the key binding matters to the tests.
            var caKeys = TestPki.NewGostKeyPair();
            return PkiFactory.CreateCertificate(gen.Generate(new Asn1SignatureFactory(TestPki.GostSignature, caKeys.Private)).GetEncoded());
        }

        static bool InMonoStore(StoreName name, Certificate certificate)
        {
            // This is Mono's managed current-user store, not the CryptoAPI one. The tests check
            // both stores separately.
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // Certificates are matched on their full DER bytes, not on a thumbprint.
                return store.Certificates.Cast<X509Certificate2>().Any(c => c.GetRawCertData().SequenceEqual(certificate.DerEncoding));
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void CertificateFromFileIsInstalledIntoMyBoundToItsContainer()
        {
            CertificateRequest request;
            var container = NewKey(out request);
            var certificate = Issue(request.DerEncoding);

            // No container is named here. The enrollment must find the matching container itself,
            // which the next line checks.
            Config.DefaultCertificateEnrollment.InstallCertificate(certificate, false);

            Assert.Equal(certificate.DerEncoding, Config.DefaultCertificateEnrollment.ExtractCertificate(container).DerEncoding);
            // The personal list is searched by SHA-1 thumbprint.
            Assert.Contains(Config.DefaultCertificateEnrollment.GetPersonalCertificatesList(false), c => c.Sha1Thumbprint == certificate.Sha1Thumbprint);
            Assert.True(InMonoStore(StoreName.My, certificate));
            // The same certificate again: its container already holds it.
            Assert.Throws<CertificateEnrollmentException>(() => Config.DefaultCertificateEnrollment.InstallCertificate(certificate, false));
        }

        [Fact]
        public void KeyContainersAreListedWithTheCertificatesTheyHold()
        {
            CertificateRequest request;
            var container = NewKey(out request);
            var certificate = Issue(request.DerEncoding);

            // A longer name listed right after a shorter one must not overflow the name buffer.
            var longer = new KeyContainerDescriptor(Config.DefaultCsp, KeysetType.CurrentUser, container.ShortName + "-2");
            // This call creates the second, longer-named container; the request it returns is not
            // used.
            Config.DefaultCertificateEnrollment.GenerateRequest(EnrollTests.PortalClient("petrov@kontur.services.example").BuildRawEnrollmentData(), longer);

            var all = Config.DefaultCertificateEnrollment.GetKeyContainersList(Config.DefaultCsp, false);
            Assert.Contains(all, c => c.ShortName == longer.ShortName);
            var listed = all.Single(c => c.ShortName == container.ShortName);
            // A listed container's fully qualified name is expected to be the short name under the
            // \\.\REGISTRY\ prefix.
            Assert.Equal(@"\\.\REGISTRY\" + container.ShortName, listed.Fqcn);
            // A container without a certificate gives null here, not an exception.
            Assert.Null(Config.DefaultCertificateEnrollment.ExtractCertificate(listed));
            var other = PkiFactory.CreateCertificate(TestPki.NewCertificate(TestPki.NewGostKeyPair(), "CN=Other").GetEncoded());
            // The foreign certificate comes first in the list, so a method that simply took the
            // first candidate would fail this check.
            Assert.Equal(certificate.DerEncoding,
                Config.DefaultCertificateEnrollment.FindCertificateMatchingKeyContainer(listed, new[] { other, certificate }).DerEncoding);

            // This overload names the target container explicitly, unlike the call in the previous
            // test.
            Config.DefaultCertificateEnrollment.InstallCertificate(certificate, listed);
            Assert.Equal(certificate.DerEncoding, Config.DefaultCertificateEnrollment.ExtractCertificate(listed).DerEncoding);
            Assert.True(InMonoStore(StoreName.My, certificate));
        }

        [Fact]
        public void CaCertificatesAreInstalledIntoRootAndCa()
        {
            // First throws if no trusted root has a NotBefore year of 2010; the intermediates of
            // that year may be any number.
            var root = TrustedCaCertificates.Root.First(c => c.NotBefore.Year == 2010);
            var intermediates = TrustedCaCertificates.Intermediate.Where(c => c.NotBefore.Year == 2010).ToList();

            Config.DefaultCertificateEnrollment.InstallCaCertificates(root, intermediates, false);

            // The root is checked in the CryptoAPI Root store first, then in Mono's Root store.
            using (var store = CertificateStore.OpenSystemStore(CertificateStore.KnownNames.Root, CertificateStore.Location.CurrentUser, CertificateStore.AccessMode.ReadOnly))
                Assert.True(store.ContainsCertificate(root));
            Assert.True(InMonoStore(StoreName.Root, root));
            Assert.All(intermediates, c => Assert.True(InMonoStore(StoreName.CertificateAuthority, c)));
            // The root must go only to Root and must not be copied into the CA store with the
            // intermediates.
            Assert.False(InMonoStore(StoreName.CertificateAuthority, root));
        }

        [Fact]
        public void OidsAreRegisteredAndUnregistered()
        {
            OidRegistrar.RegisterOids();
            // A registered OID is found under the enhanced key usage category only; the same OID
            // under Policy gives null.
            var info = OidFacilities.Find(KnownEkus.KeClient, OidCategory.EnhancedKeyUsage);
            Assert.Equal(KnownEkus.KeClient.Name, info.Name);
            Assert.Null(OidFacilities.Find(KnownEkus.KeClient, OidCategory.Policy));

            OidRegistrar.UnregisterOids();
            // After unregistering, the lookup by category gives null again.
            Assert.Null(OidFacilities.Find(KnownEkus.KeClient, OidCategory.EnhancedKeyUsage));
        }

        [Fact]
        public void ProxyPasswordIsKeptProtected()
        {
            ISettingsProvider<WebProxySettings> proxy = EvmeDexConfigManager.Instance;
            ISettingsProvider<CertReqModeSettings> mode = EvmeDexConfigManager.Instance;
            // The random suffix makes the password unique to this run, so the check at the end
            // cannot match text left by an earlier run.
            var settings = new WebProxySettings { Mode = WebProxyMode.UserDefined, Host = "proxy.example.ru", Port = 3128, UserName = "ivanov", Password = "Пароль-" + Guid.NewGuid() };

            // As the settings editor saves them: the proxy, then the mode.
            proxy.UpdateSettings(settings);
            // The mode is set to one that differs from the current one: V3 becomes OfflineV3, and
            // anything else becomes V3. This saves the mode after the proxy, in the order the
            // settings editor uses, and the checks below must still hold after that second save.
            mode.UpdateSettings(new CertReqModeSettings { CertReqMode = mode.GetSettings().CertReqMode == CertReqMode.V3 ? CertReqMode.OfflineV3 : CertReqMode.V3 });

            Assert.Equal(settings, proxy.GetSettings());
            // Single requires exactly one user config file anywhere under the environment root;
            // none, or more than one, fails the test.
            var file = Directory.GetFiles(StubEnvironment.Root, "EvmeDex.config.user", SearchOption.AllDirectories).Single();
            // The plain password text must not appear in the saved file.
            Assert.DoesNotContain(settings.Password, File.ReadAllText(file));
        }

        [Fact]
        public void EnvironmentTextNamesTheProviderAndItsVersion()
        {
            // The exact provider name, type number and version text must appear in the environment
            // description.
            Assert.Contains("Crypto-Pro GOST R 34.10-2001 Cryptographic Service Provider (75), версия 3.6.", PkiEnvironment.GetEnvironmentInfo());
        }

        [Fact]
        public void WrongPinIsReportedWhenSigning()
        {
            CertificateRequest request;
            // CAPI_STUB_PIN is "1111" when the key is created and "2222" when signing, so the
            // signing call sees a PIN that does not match the key's PIN.
            Environment.SetEnvironmentVariable("CAPI_STUB_PIN", "1111");
            try
            {
                var container = NewKey(out request);
                Environment.SetEnvironmentVariable("CAPI_STUB_PIN", "2222");
                using (var context = new KeyContainerContext(container))
                using (var keyPair = KeyPair.AcquireKeyPair(context))
                    Assert.Throws<WrongPinCodeCryptoApiException>(() => SignatureFacilities.CreateSignature(new byte[] { 1, 2, 3 }, keyPair));
            }
            finally
            {
                // The variable is cleared even on failure, so other tests run with no PIN set.
                Environment.SetEnvironmentVariable("CAPI_STUB_PIN", null);
            }
        }

        [Fact]
        public void MissingContainerIsReported()
        {
            var missing = new KeyContainerDescriptor(Config.DefaultCsp, KeysetType.CurrentUser, "missing-" + Guid.NewGuid().ToString("N"));
            // Deleting a container that does not exist must throw exactly
            // KeyContainerDoesNotExistCryptoApiException.
            Assert.Throws<KeyContainerDoesNotExistCryptoApiException>(() => Config.DefaultCertificateEnrollment.DeleteKeyContainer(missing));
            // Assert.Throws checks the exact type, so here the base CryptoApiException itself is
            // expected, not a subclass.
            Assert.Throws<CryptoApiException>(() => Config.DefaultCertificateEnrollment.ExtractCertificate(missing));

            CertificateRequest request;
            var container = NewKey(out request);
            Config.DefaultCertificateEnrollment.DeleteKeyContainer(container);
            // After deletion, the container no longer appears when containers are listed.
            Assert.DoesNotContain(Config.DefaultCertificateEnrollment.GetKeyContainersList(Config.DefaultCsp, false), c => c.ShortName == container.ShortName);
        }

        [Fact]
        public void CertificateForAnotherKeyIsNotInstalled()
        {
            CertificateRequest request;
            var container = NewKey(out request);
            // This certificate is for a freshly generated key, so it matches no container.
            var foreign = PkiFactory.CreateCertificate(TestPki.NewCertificate(TestPki.NewGostKeyPair(), "CN=Other").GetEncoded());

            // Both overloads must reject it: the one that names the container here, and the one
            // that searches for a container on the next line.
            Assert.Throws<CertificateEnrollmentException>(() => Config.DefaultCertificateEnrollment.InstallCertificate(foreign, container));
            Assert.Throws<CertificateEnrollmentException>(() => Config.DefaultCertificateEnrollment.InstallCertificate(foreign, false));
            // A failed install must leave the container still without a certificate.
            Assert.Null(Config.DefaultCertificateEnrollment.ExtractCertificate(container));
            // A failed install must also leave Mono's My store without the certificate.
            Assert.False(InMonoStore(StoreName.My, foreign));
        }
    }
}
