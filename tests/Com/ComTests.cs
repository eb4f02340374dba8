/*
 * Tests the COM-facing classes: Configuration's list of disabled name policies, FormGenerator's
 * error on bad input, and CertificateEnrollment from request generation to certificate
 * installation. The tests that touch settings or keys call StubEnvironment.Init first. The
 * enrollment test signs its generated PKCS#10 request with CryptoApiTests.Issue, installs the
 * result through the COM class, then reads it back through Config.DefaultCertificateEnrollment, so
 * both layers must agree on the same key container.
 */
namespace EvmeDex.Tests.Com
{
    using EvmeDex.Com;
    using EvmeDex.PInvoke.CryptoApi;
    using Xunit;
    using Config = EvmeDex.Enroll.Config;

    public class ComTests
    {
        [Fact]
        public void ConfigurationDisablesListsAndClearsNamePolicies()
        {
            StubEnvironment.Init();
            var configuration = new Configuration();
            // Clearing first means the expected list holds exactly the two OIDs added below,
            // whatever an earlier test stored.
            configuration.ClearDisabledNamePoliciesList();
            configuration.DisableNamePolicy("1.2.643.3.7.2.1.1.2.5.1");
            configuration.DisableNamePolicy("1.2.643.3.7.2.1.1.2.6");
            // The list comes back comma-joined with no spaces, in the order the policies were
            // disabled.
            Assert.Equal("1.2.643.3.7.2.1.1.2.5.1,1.2.643.3.7.2.1.1.2.6", configuration.GetDisabledNamePoliciesList());
            configuration.ClearDisabledNamePoliciesList();
            Assert.Equal(string.Empty, configuration.GetDisabledNamePoliciesList());
        }

        [Fact]
        public void FormGeneratorReportsABadRequestAsItsOwnException()
        {
            // xUnit's Assert.Throws demands this exact type, so a bad request that surfaces as any
            // other exception, even a subclass, fails the test.
            Assert.Throws<PkiComException>(() => new FormGenerator().CreateRequestForm("AAAA"));
        }

        [Fact]
        public void GeneratedRequestIsSignedAndItsCertificateInstalls()
        {
            StubEnvironment.Init();
            // The container name gets a fresh GUID on every run, so the test never finds a
            // container left over from an earlier run.
            var data = new CertificateRequestData
            {
                CertificateUsageTemplateId = "pdu-client",
                CommonName = "Иванов Иван Иванович",
                Fio = "Иванов Иван Иванович",
                Email = "ivanov@example.ru",
                Locality = "Екатеринбург",
                State = "66 Свердловская область",
                Country = "RU",
                CryptoProvider = "CryptoPro2001",
                ContainerName = "com-" + System.Guid.NewGuid().ToString("N"),
            };
            data.AddAlternativeName("1.3.6.1.4.1.311.20.2.3", "ivanov@kontur.services.example");

            var enrollment = new CertificateEnrollment();
            // The generated request is parsed by PkiFactory and taken as DER, so BouncyCastle can
            // check the request's self-signature on the next line.
            var request = Asn1.PkiFactory.CreateCertificateRequest(enrollment.GenerateRequest(data)).DerEncoding;
            Assert.True(new Org.BouncyCastle.Pkcs.Pkcs10CertificationRequest(request).Verify());

            var certificate = Core.CryptoApiTests.Issue(request);
            enrollment.InstallCertificate(certificate.Base64Encoding, false);
            // A descriptor built from the same container name proves the COM install bound the
            // certificate to the container that made the request.
            Assert.Equal(certificate.DerEncoding, Config.DefaultCertificateEnrollment.ExtractCertificate(new KeyContainerDescriptor(Config.DefaultCsp, data.ContainerName, false)).DerEncoding);
            // Installing the same certificate a second time must fail, again as exactly
            // PkiComException.
            Assert.Throws<PkiComException>(() => enrollment.InstallCertificate(certificate.Base64Encoding, false));
        }
    }
}
