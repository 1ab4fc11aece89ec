using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Xunit;

namespace Tests
{
    public class DorriToTests
    {
        private readonly ProgramRunner _runner = new ProgramRunner();
        private string Log => Path.Combine(_runner.Home, "log");
        private string File(string name) => Path.Combine(_runner.Home, name);
        private string RootStore => Path.Combine(_runner.ApplicationData, ".mono", "certs", "Trust");

        /// <summary>
        /// Each string is one command with single-quoted arguments, and all of them run in order in
        /// one process.
        /// </summary>
        private int DorriTo(params string[] commands) => _runner.Run("DorriTo", commands, out _);

        private static Org.BouncyCastle.X509.X509Certificate Read(string pfx, string password) =>
            DotNetUtilities.FromX509Certificate(new X509Certificate2(pfx, password));

        [Fact]
        public void CreatesACaThenAServerCertificateItSigns()
        {
            Assert.Equal(0, DorriTo(
                $"'create-ca' --log '{Log}' --subject 'CN=Local CA, O=Jalterio, C=TW' --output '{File("ca.pfx")}' --password 'ca pw'",
                $"'create-issue' --log '{Log}' --ca '{File("ca.pfx")}' --capw 'ca pw' --subject 'CN=127.0.0.1, O=Jalterio, C=TW' --output '{File("ssl.pfx")}' --password 'ssl'"));

            var ca = Read(File("ca.pfx"), "ca pw");
            var ssl = Read(File("ssl.pfx"), "ssl");
            // GetBasicConstraints gives -1 for a certificate that is not a CA and the path length,
            // 0 or more, for a CA.
            Assert.True(ca.GetBasicConstraints() >= 0);
            Assert.Equal(-1, ssl.GetBasicConstraints());
            Assert.Equal(ca.SubjectDN, ssl.IssuerDN);
            // Verify throws if the signature does not match, so it needs no assertion.
            ssl.Verify(ca.GetPublicKey());
            Assert.True(new X509Certificate2(File("ssl.pfx"), "ssl").HasPrivateKey);
        }

        [Fact]
        public void CreatesASelfSignedServerCertificateNamingItsHost()
        {
            Assert.Equal(0, DorriTo($"'create-self' --log '{Log}' --subject 'CN=localhost, C=TW' --output '{File("self.pfx")}' --password ''"));

            var self = Read(File("self.pfx"), "");
            self.Verify(self.GetPublicKey());
            Assert.Equal(-1, self.GetBasicConstraints());
            // Each alternative name is a list of its type and its value.
            Assert.Contains(self.GetSubjectAlternativeNames().Cast<System.Collections.IList>(), n => (int)n[0] == GeneralName.DnsName && (string)n[1] == "localhost");
        }

        [Fact]
        public void IssuingWithAMissingCaFileFails()
        {
            Assert.Equal(201, DorriTo($"'create-issue' --log '{Log}' --ca '{File("none.pfx")}' --capw 'x' --subject 'CN=a' --output '{File("ssl.pfx")}' --password 'x'"));
            // A failed issue must leave no output file behind.
            Assert.False(System.IO.File.Exists(File("ssl.pfx")));
        }

        [Fact]
        public void RemovesThenImportsTheCaInTheWindowsStore()
        {
            Assert.Equal(0, DorriTo($"'create-ca' --log '{Log}' --subject 'CN=Local CA, C=TW' --output '{File("ca.pfx")}' --password 'pw'"));
            System.IO.File.WriteAllBytes(File("ca.cer"), new X509Certificate2(File("ca.pfx"), "pw").GetRawCertData());
            var remove = $"'remove-win' --log '{Log}' --store-name '6' --store-location '1' --subject 'CN=Local CA, C=TW'";
            var import = $"'import-win' --log '{Log}' --store-name '6' --store-location '1' --file '{File("ca.cer")}'";

            // Removing first also succeeds when there is nothing to remove, so the import always
            // starts from an empty store.
            Assert.Equal(0, DorriTo(remove, import));
            Assert.Single(Directory.GetFiles(RootStore));

            Assert.Equal(0, DorriTo(remove));
            Assert.Empty(Directory.GetFiles(RootStore));
        }

        /// <summary>
        /// Store name 6 and location 1 are accepted elsewhere. Here a bad store name gives 102 and
        /// a bad location gives 103.
        /// </summary>
        [Theory]
        [InlineData("9", "1", 102)]
        [InlineData("6", "3", 103)]
        public void RefusesAStoreOutsideTheNumbers(string name, string location, int code)
        {
            Assert.Equal(code, DorriTo($"'import-win' --log '{Log}' --store-name '{name}' --store-location '{location}' --file '{File("ca.cer")}'"));
        }

        [Fact]
        public void WithoutFirefoxProfilesTheFirefoxVerbsHaveNothingToDo()
        {
            // Without Firefox profiles nothing reads the file, so an empty one will do.
            System.IO.File.WriteAllText(File("ca.cer"), "");
            Assert.Equal(0, DorriTo(
                $"'remove-ff' --log '{Log}' --nickname 'Local CA'",
                $"'import-ff' --log '{Log}' --file '{File("ca.cer")}' --nickname 'Local CA'",
                $"'is-imported-ff' --log '{Log}' --nickname 'Local CA' --serial '0A1B'"));
        }

        [Fact]
        public void AFailureStopsTheCommandsAfterIt()
        {
            // The first command fails with a bad store name, so the create-ca after it must never
            // run.
            Assert.Equal(102, DorriTo(
                $"'remove-win' --log '{Log}' --store-name '0' --store-location '1' --subject 'CN=a'",
                $"'create-ca' --log '{Log}' --subject 'CN=a' --output '{File("ca.pfx")}' --password 'pw'"));
            Assert.False(System.IO.File.Exists(File("ca.pfx")));
        }

        [Fact]
        public void AnEmptyLogFolderFailsTheLogger()
        {
            // Unix keeps the low eight bits of an exit code: 301 arrives as 45.
            Assert.Equal(301 & 0xFF, DorriTo($"'create-ca' --log '' --subject 'CN=a' --output '{File("ca.pfx")}' --password 'pw'"));
        }

        [Fact]
        public void NoCommandOrAnUnknownVerbIsAnInvalidArgument()
        {
            // Both the empty command list and the unknown verb give 101.
            Assert.Equal(101, DorriTo());
            Assert.Equal(101, DorriTo($"'create-all' --log '{Log}'"));
        }
    }
}
