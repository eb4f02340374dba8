using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
// Test classes run in the order of their names: once a SOAP client has run in the test domain, Mono's
// System.Web answers ConfigurationManager.AppSettings from its own (empty) web configuration, so
// Console.StartTests, which reads the test's app settings, runs before Enroll.GatewayTests.
[assembly: TestCollectionOrderer("EvmeDex.Tests.ByNameOrderer", "EvmeDex.Tests")]

namespace EvmeDex.Tests
{
    using System;
    using System.IO;

    /// <summary>Points the stand-ins of stubs/ (and HOME, where Mono keeps its certificate stores) at a temporary folder.</summary>
    static class StubEnvironment
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "evmedex-tests-" + Guid.NewGuid().ToString("N"));

        static StubEnvironment()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("HOME", Root);
            // Mono reads HOME once; its folders (X509Store, settings) follow these at each call.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, ".local", "share"));
            Environment.SetEnvironmentVariable("RUTOKEN_STUB_DIR", Path.Combine(Root, "rutoken"));
            Environment.SetEnvironmentVariable("CAPI_STUB_DIR", Path.Combine(Root, "capi"));
        }

        public static string Init()
        {
            return Root;
        }
    }

    public class ByNameOrderer : ITestCollectionOrderer
    {
        public System.Collections.Generic.IEnumerable<ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<ITestCollection> testCollections)
        {
            return System.Linq.Enumerable.OrderBy(testCollections, c => c.DisplayName, StringComparer.Ordinal);
        }
    }
}
