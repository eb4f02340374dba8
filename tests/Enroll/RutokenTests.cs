/*
 * Tests how the token stub detects readers, initializes tokens and blocks a token after wrong
 * PINs. The stub models readers and tokens as folders under the shared stub root. Each test gets
 * its own reader folder with a random suffix, and a token subfolder inside it marks a token as
 * connected.
 */
namespace EvmeDex.Tests.Enroll
{
    using System.IO;
    using System.Linq;
    using EvmeDex.Enroll;
    using Xunit;

    public class RutokenTests
    {
        readonly string reader_;

        public RutokenTests()
        {
            // xUnit creates a new instance for each test, so every test starts with a fresh, empty
            // reader folder that has no token.
            reader_ = Path.Combine(StubEnvironment.Init(), "rutoken", "readers", "Rutoken lite " + System.Guid.NewGuid().ToString("N").Substring(0, 6));
            Directory.CreateDirectory(reader_);
        }

        TokenReader Reader(bool withConnectedTokenOnly = false)
        {
            // The enumerator names the reader after its folder, wrapped in a fixed prefix and
            // parentheses. SingleOrDefault returns null when the reader is not listed, for example
            // when only readers with a token are requested and there is none.
            var name = "Rutoken (" + Path.GetFileName(reader_) + ")";
            return TokenReaderEnumerator.Enumerate(withConnectedTokenOnly).SingleOrDefault(r => r.Name == name);
        }

        [Fact]
        public void ReaderIsListedWithAndWithoutToken()
        {
            Assert.NotNull(Reader());
            Assert.Null(Reader(true));
            Assert.False(Reader().IsTokenConnected());
            // Reading the id when no token is connected throws instead of returning an empty id.
            Assert.Throws<TokenIsNotConnectedException>(() => Reader().ReadTokenId());

            Directory.CreateDirectory(Path.Combine(reader_, "token"));
            Assert.NotNull(Reader(true));
        }

        [Fact]
        public void TokenIsInitializedWithItsPinAndItsIdReadBack()
        {
            Directory.CreateDirectory(Path.Combine(reader_, "token"));
            var reader = Reader();
            Assert.False(reader.IsTokenInitialized());
            // A connected token that has not been initialized reads back an empty id.
            Assert.Equal(string.Empty, reader.ReadTokenId());

            var id = reader.InitializeToken(Config.DefaultRutokenUserPinCode);
            Assert.True(TokenIdGenerator.IsTokenIdValid(id));
            Assert.True(reader.IsTokenInitialized());
            // A fresh lookup returns the same id, so the id persists beyond the reader object that
            // wrote it.
            Assert.Equal(id, Reader().ReadTokenId());
        }

        [Fact]
        public void WrongPinIsRefusedUntilTheTokenIsBlocked()
        {
            Directory.CreateDirectory(Path.Combine(reader_, "token"));
            var reader = Reader();
            // Ten wrong PINs in a row are each refused. After that even the correct PIN is refused
            // as blocked, and the token stays uninitialized.
            for (var i = 0; i < 10; i++)
                Assert.Throws<WrongPinCodeException>(() => reader.InitializeToken("00000000"));
            Assert.Throws<TokenIsBlockedException>(() => reader.InitializeToken(Config.DefaultRutokenUserPinCode));
            Assert.False(reader.IsTokenInitialized());
        }
    }
}
