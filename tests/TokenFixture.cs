using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A PKCS#12 made by DorriTo that the device stand-ins take as their token, through
    /// LANNETRO_TOKEN_PFX and LANNETRO_TOKEN_PIN.
    /// </summary>
    public class TokenFixture
    {
        public const string Pin = "1234";
        public string Pfx { get; }
        public X509Certificate2 Certificate { get; }

        public TokenFixture()
        {
            var runner = new ProgramRunner();
            Pfx = Path.Combine(runner.Home, "token.pfx");
            var code = runner.Run("DorriTo", new[] { $"'create-self' --log '{runner.Home}' --subject 'CN=Token User, O=Jalterio, C=TW' --output '{Pfx}' --password '{Pin}'" }, out var output);
            Assert.True(code == 0, output);
            Certificate = new X509Certificate2(Pfx, Pin);
        }

        public void Insert() => Set(Pfx, Pin);

        public static void Remove() => Set(null, null);

        private static void Set(string pfx, string pin)
        {
            Environment.SetEnvironmentVariable("LANNETRO_TOKEN_PFX", pfx);
            Environment.SetEnvironmentVariable("LANNETRO_TOKEN_PIN", pin);
        }
    }
}
