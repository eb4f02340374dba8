// Does what a script on a web page does with the COM classes of 004 (there is no COM here,
// so the classes are created directly): reads the configuration, makes a request on a key
// container of the GOST provider, shows its printable form and lists the token readers.
namespace ComClient
{
    using System;
    using EvmeDex.Com;

    static class Program
    {
        static void Main(string[] args)
        {
            var configuration = new Configuration();
            Console.WriteLine("EvmeDex.Com v{0}", configuration.Version);
            Console.WriteLine("Disabled name policies: '{0}'", configuration.GetDisabledNamePoliciesList());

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
                ContainerName = args.Length > 0 ? args[0] : "ComClient-" + Guid.NewGuid().ToString("N").Substring(0, 8),
            };
            data.AddAlternativeName("1.3.6.1.4.1.311.20.2.3", "ivanov@kontur.services.example");

            var request = new CertificateEnrollment().GenerateRequest(data);
            Console.WriteLine("Request (container {0}):{1}{2}", data.ContainerName, Environment.NewLine, request);
            Console.WriteLine("Printable form: {0} characters of HTML", new FormGenerator().CreateRequestForm(request).Length);

            foreach (TokenReader reader in new TokenReaderEnumerator().GetAvailableTokenReaders(false))
                Console.WriteLine("Token reader: {0}, token connected: {1}", reader.Name, reader.IsTokenConnected);
        }
    }
}
