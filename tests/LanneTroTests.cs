using System;
using LanneTro;
using Xunit;

namespace Tests
{
    public class LanneTroTests : IClassFixture<TokenFixture>, IDisposable
    {
        private readonly TokenFixture _token;

        public LanneTroTests(TokenFixture token)
        {
            _token = token;
            // Every test starts with the token present, and Dispose removes it again, because the
            // fixture is shared across the tests of this class.
            _token.Insert();
        }

        public void Dispose() => TokenFixture.Remove();

        [Fact]
        public void TestCaseSignsThroughTheSecureMicroSD()
        {
            var runner = new ProgramRunner();
            Environment.SetEnvironmentVariable("LANNETRO_TOKEN_PFX", null);
            // The exit code is 0 in both runs, so the outcome is read from the output only.
            Assert.Equal(0, runner.Run("LanneTro", new string[0], out var withoutToken));
            Assert.Contains("Failed to login", withoutToken);

            Environment.SetEnvironmentVariable("LANNETRO_TOKEN_PFX", _token.Pfx);
            Assert.Equal(0, runner.Run("LanneTro", new string[0], out var withToken));
            // With the token, the run is expected to print nothing at all.
            Assert.Equal("", withToken.Trim());
        }

        [Fact]
        public void TheTokenLogsInWithItsPinOnly()
        {
            var p11 = new JalterioPKCS11Class();
            Assert.Equal(0, p11.Initialize("token.so"));
            // Leading zeros are stripped on both sides because the two serial strings may be
            // padded differently.
            Assert.Equal(_token.Certificate.SerialNumber.TrimStart('0'), p11.CurrentSmartCardSn.TrimStart('0'));
            Assert.Equal(0, p11.OpenSession());
            // "0000" is not TokenFixture.Pin ("1234"), so this login is refused.
            Assert.Equal(0xA0, p11.Login("0000"));
            // Signing without a successful login gives an empty result, and the code is left in
            // GetLastRV.
            Assert.Equal("", p11.EncodeP7SignedDataByTokenHex(1, 7, "00"));
            Assert.Equal(0x101, p11.GetLastRV());
            Assert.Equal(0, p11.LoginEx("title", "PINCODE"));

            TokenFixture.Remove();
            Assert.Equal(0xE0, new JalterioPKCS11Class().Initialize("token.so"));
            // With no slot, no token of that serial is selected.
            var eToken = new JalterioETokenClass();
            Assert.Equal(0xE0, eToken.Initialize("etoken.so"));
            Assert.Equal(3, eToken.SetPresentSlot(p11.CurrentSmartCardSn));
        }
    }
}
