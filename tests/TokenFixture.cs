using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A key and certificate made by DorriTo, written again by openssl 3 with its defaults (PBES2,
    /// AES-256, a SHA-256 MAC), as the PKCS#12 that the device stand-ins take as their token through
    /// LANNETRO_TOKEN_PFX and LANNETRO_TOKEN_PIN.
    /// </summary>
    public class TokenFixture
    {
        public const string Pin = "1234";
        public string Pfx { get; }
        public X509Certificate2 Certificate { get; }
        public AsymmetricKeyParameter Key { get; }

        public TokenFixture()
        {
            var runner = new ProgramRunner();
            Pfx = Path.Combine(runner.Home, "token.pfx");
            var made = Path.Combine(runner.Home, "made.pfx");
            // All of this is one argument. Quote wraps it in double quotes, so DorriTo gets the
            // single-quoted parts inside one string.
            var code = runner.Run("DorriTo", new[] { $"'create-self' --log '{runner.Home}' --subject 'CN=Token User, O=Jalterio, C=TW' --output '{made}' --password '{Pin}'" }, out var output);
            Assert.True(code == 0, output);
            // Exportable is needed so the private key can be taken into a BouncyCastle key pair.
            Certificate = new X509Certificate2(made, Pin, X509KeyStorageFlags.Exportable);
            Key = DotNetUtilities.GetRsaKeyPair((RSA)Certificate.PrivateKey).Private;
            // The legacy provider is needed to read DorriTo's file. The unencrypted PEM piped out
            // is then written again with the default algorithms, under the same PIN.
            var export = Process.Start(new ProcessStartInfo("sh", $"-c \"openssl pkcs12 -legacy -in '{made}' -passin pass:{Pin} -nodes | openssl pkcs12 -export -out '{Pfx}' -passout pass:{Pin}\"") { UseShellExecute = false });
            export.WaitForExit();
            Assert.Equal(0, export.ExitCode);
        }

        public void Insert() => Set(Pfx, Pin);

        /// <summary>
        /// Static, because the token is process-wide state and not tied to one fixture.
        /// </summary>
        public static void Remove() => Set(null, null);

        private static void Set(string pfx, string pin)
        {
            Environment.SetEnvironmentVariable("LANNETRO_TOKEN_PFX", pfx);
            Environment.SetEnvironmentVariable("LANNETRO_TOKEN_PIN", pin);
        }
    }
}
