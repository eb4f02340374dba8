namespace EvmeDex.Tests.Com
{
    using EvmeDex.Com;
    using Xunit;

    public class ComTests
    {
        [Fact]
        public void ConfigurationDisablesListsAndClearsNamePolicies()
        {
            StubEnvironment.Init();
            var configuration = new Configuration();
            configuration.ClearDisabledNamePoliciesList();
            configuration.DisableNamePolicy("1.2.643.3.7.2.1.1.2.5.1");
            configuration.DisableNamePolicy("1.2.643.3.7.2.1.1.2.6");
            Assert.Equal("1.2.643.3.7.2.1.1.2.5.1,1.2.643.3.7.2.1.1.2.6", configuration.GetDisabledNamePoliciesList());
            configuration.ClearDisabledNamePoliciesList();
            Assert.Equal(string.Empty, configuration.GetDisabledNamePoliciesList());
        }

        [Fact]
        public void FormGeneratorMakesPrintableForms()
        {
            StubEnvironment.Init();
            var keys = TestPki.NewGostKeyPair();
            var request = System.Convert.ToBase64String(TestPki.NewRequest(keys, "CN=Иванов Иван,C=RU"));
            var certificate = System.Convert.ToBase64String(TestPki.NewCertificate(keys, "CN=Петров Пётр,C=RU").GetEncoded());

            var generator = new FormGenerator();
            Assert.Contains("Иванов Иван", generator.CreateRequestForm(request));
            Assert.Contains("Петров Пётр", generator.CreateCertificateForm(certificate));
            Assert.Throws<PkiComException>(() => generator.CreateRequestForm("AAAA"));
        }
    }
}
