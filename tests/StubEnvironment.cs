using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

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
            Environment.SetEnvironmentVariable("RUTOKEN_STUB_DIR", Path.Combine(Root, "rutoken"));
            Environment.SetEnvironmentVariable("CAPI_STUB_DIR", Path.Combine(Root, "capi"));
        }

        public static string Init()
        {
            return Root;
        }
    }
}
