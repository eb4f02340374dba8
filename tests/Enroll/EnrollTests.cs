/*
 * Tests for enrollment data building, predefined certificate usages, name policies, printable
 * forms, file type detection and INN/OGRN checksums. Each test starts from PortalClient, a builder
 * for the pdu-client usage, and changes single fields to reach the case it checks. The constructor
 * first points the stub environment at a temporary folder.
 */
namespace EvmeDex.Tests.Enroll
{
    using System.Linq;
    using EvmeDex.Asn1;
    using EvmeDex.Enroll;
    using EvmeDex.Enroll.Interfaces;
    using Xunit;

    public class EnrollTests
    {
        public EnrollTests()
        {
            // Touching StubEnvironment runs its static constructor once, setting the environment
            // variables before any enrollment code reads them; later instances just get the same
            // root back.
            StubEnvironment.Init();
        }

        /// <summary>
        /// The user id becomes the principal-name other name; passing null leaves it out, as the
        /// IFNS test needs.
        /// </summary>
        internal static EnrollmentDataBuilder PortalClient(string userId)
        {
            return new EnrollmentDataBuilder
            {
                CertificateUsageTemplateId = "pdu-client",
                TrustPortalUserId = userId,
                SubjectName = new SubjectName
                {
                    CommonName = "Иванов Иван Иванович",
                    Fio = "Иванов Иван Иванович",
                    Email = "ivanov@example.ru",
                    Locality = "Екатеринбург",
                    State = "66 Свердловская область",
                    Country = "RU",
                },
            };
        }

        [Fact]
        public void RequestDataIsBuiltFromTheUsageAndTheSubjectName()
        {
            var builder = PortalClient("ivanov@kontur.services.example");
            var requestData = builder.BuildCertificateRequestData();
            // The pdu-client request carries a single alternative name, a pair whose first element
            // is the principal-name OID.
            Assert.Equal(PrincipalNameOGN.OID.Value, requestData.AlternativeNames.Single().First.Value);

            var raw = builder.BuildRawEnrollmentData();
            // The Fio value is expected to land in the Surname DN attribute.
            Assert.Equal("Иванов Иван Иванович", raw.Dn[KnownDnAttributes.Surname]);
            Assert.Equal(Config.PredefinedCertUsages["pdu-client"].Ekus, raw.CertificateUsage.Ekus);
            Assert.Equal("ivanov@kontur.services.example", ((StringOGN) raw.AlternativeNames.FindOtherName(PrincipalNameOGN.OID)).Name);

            builder.CertificateUsageTemplateId = "no-such-usage";
            // An unknown usage template id is rejected when raw data is built, with
            // ArgumentException.
            Assert.Throws<System.ArgumentException>(() => builder.BuildRawEnrollmentData());
        }

        [Fact]
        public void PredefinedUsagesCarryTheirEkus()
        {
            var usages = Config.PredefinedCertUsages;
            foreach (var id in new[] { "ke-client", "pdu-client", "ke-pdu-client", "ke-ifns", "ke-opfr", "ke-stat", "ke-rtn", "ke-monitoring" })
                Assert.NotEmpty(usages[id].Name);
            Assert.Contains(KnownEkus.KeClient, usages["ke-pdu-client"].Ekus);
            Assert.Contains(KnownEkus.TrustPortalClient, usages["ke-pdu-client"].Ekus);
            // The combined ke-pdu-client usage holds both EKUs, while pdu-client alone must not
            // include KeClient.
            Assert.DoesNotContain(KnownEkus.KeClient, usages["pdu-client"].Ekus);
        }

        [Fact]
        public void NamePoliciesAcceptGoodDataAndReportViolations()
        {
            var good = GlobalNamePolicyResolver.Instance.ResolveAndVerify(PortalClient("ivanov@kontur.services.example").BuildRawEnrollmentData());
            Assert.True(good.Succeeded, good.ErrorMessage);

            var builder = PortalClient("ivanov@kontur.services.example");
            builder.SubjectName.Country = "RUS";
            var bad = GlobalNamePolicyResolver.Instance.ResolveAndVerify(builder.BuildRawEnrollmentData());
            Assert.False(bad.Succeeded);
            // A three-letter country code fails the policy, and the message quotes the field by
            // its display name.
            Assert.Contains("'Страна'", bad.ErrorMessage);
        }

        [Fact]
        public void AlternativeNamePoliciesReportAMissingOrMalformedId()
        {
            var ifns = PortalClient(null);
            ifns.CertificateUsageTemplateId = "ke-ifns";
            ifns.SubjectName.CommonName = "IFNS_6658";
            ifns.SubjectName.Organization = "ИФНС России по Ленинскому району г. Екатеринбурга";
            var missing = GlobalNamePolicyResolver.Instance.ResolveAndVerify(ifns.BuildRawEnrollmentData());
            // With no IFNS id the error names the missing other name by its OID.
            Assert.Contains(KonturExternIfnsIdOGN.OID.ToString(true), missing.ErrorMessage);
            ifns.KonturExternIfnsId = "66";
            // A two-digit id fails with a message quoting the expected XXXX pattern; four digits
            // pass.
            Assert.Contains("'XXXX'", GlobalNamePolicyResolver.Instance.ResolveAndVerify(ifns.BuildRawEnrollmentData()).ErrorMessage);
            ifns.KonturExternIfnsId = "6658";
            var good = GlobalNamePolicyResolver.Instance.ResolveAndVerify(ifns.BuildRawEnrollmentData());
            Assert.True(good.Succeeded, good.ErrorMessage);

            var smartCardLogon = GlobalNamePolicyResolver.Instance.Resolve(new[] { KnownEkus.SmartCardLogon });
            Assert.False(smartCardLogon.Verify(new AlternativeNames()).Succeeded);
            var upn = new AlternativeNames();
            upn.AddOtherName(new PrincipalNameOGN("Иванов"));
            // Smart card logon needs a principal name: an empty set fails, a bare name fails, and
            // one in e-mail form passes.
            Assert.False(smartCardLogon.Verify(upn).Succeeded);
            upn = new AlternativeNames();
            upn.AddOtherName(new PrincipalNameOGN("ivanov@example.ru"));
            Assert.True(smartCardLogon.Verify(upn).Succeeded);
        }

        [Fact]
        public void PrintableFormsShowTheDataAndTheSecretPhrase()
        {
            var keys = TestPki.NewGostKeyPair();
            var request = PkiFactory.CreateCertificateRequest(TestPki.NewRequest(keys, "CN=Иванов Иван,C=RU"));
            var form = PkiFormGenerator.CreateForm(request, "кодовое слово");
            Assert.Contains("Иванов Иван", form);
            Assert.Contains("кодовое слово", form);
            Assert.Contains(Config.CaName, form);
            // The secret phrase appears only when passed in; the overload without it must not
            // print it.
            Assert.DoesNotContain("кодовое слово", PkiFormGenerator.CreateForm(request));

            var certificate = PkiFactory.CreateCertificate(TestPki.NewCertificate(keys, "CN=Петров Пётр,C=RU").GetEncoded());
            Assert.Contains("Петров Пётр", PkiFormGenerator.CreateForm(certificate));
        }

        [Fact]
        public void FileTypesAreTakenFromTheExtension()
        {
            // The type follows the extension case-insensitively, and an unlisted one such as .html
            // gives Unknown.
            Assert.Equal(PkiFileTypeTag.Certificate, PkiFileParser.DetermineFileType("a.CER"));
            Assert.Equal(PkiFileTypeTag.Certificate, PkiFileParser.DetermineFileType("a.crt"));
            Assert.Equal(PkiFileTypeTag.CertificateRequest, PkiFileParser.DetermineFileType("a.p10"));
            Assert.Equal(PkiFileTypeTag.Unknown, PkiFileParser.DetermineFileType("a.html"));
        }

        [Fact]
        public void InnAndOgrnChecksumsAreChecked()
        {
            Assert.True(ChecksumHelpers.IsInnChecksumValid("7707083893"));
            Assert.True(ChecksumHelpers.IsInnChecksumValid("500100732259"));
            Assert.False(ChecksumHelpers.IsInnChecksumValid("7707083894"));
            Assert.False(ChecksumHelpers.IsInnChecksumValid("500100732258"));
            // Eight digits match neither accepted INN length, so the check fails before any
            // checksum is computed.
            Assert.False(ChecksumHelpers.IsInnChecksumValid("77070838"));
            Assert.True(ChecksumHelpers.IsOgrnChecksumValid("1027700132195"));
            Assert.False(ChecksumHelpers.IsOgrnChecksumValid("1027700132196"));
        }
    }
}
