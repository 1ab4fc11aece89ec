using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class CyviTroTests
    {
        private const string RunKey = "software/microsoft/windows/currentversion/run";

        // Mono keeps each registry key as a folder; Windows always has the Run key, a new mono
        // registry has not.
        private static string CreateRunKey(string registry)
        {
            var folder = Path.Combine(registry, RunKey);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "values.xml");
        }

        /// <summary>
        /// Single throws when the value is missing or written more than once.
        /// </summary>
        private static string RunValue(string valuesFile, string name) =>
            XDocument.Load(valuesFile).Root.Elements("value").Single(v => (string)v.Attribute("name") == name).Value;

        [Fact]
        public void SetsAndClearsTheCurrentUsersRunValue()
        {
            var runner = new ProgramRunner();
            var values = CreateRunKey(runner.UserRegistry);

            Assert.Equal(0, runner.Run("CyviTro", new[] { "-TRUE", "Belderel", "/opt/belderel", "0" }, out _));
            // The value is the folder and the name joined as /opt/belderel/Belderel.exe, wrapped
            // in quotes.
            Assert.Equal("\"/opt/belderel/Belderel.exe\"", RunValue(values, "Belderel"));

            // The flag's case does not matter. Clearing leaves the value in place but empty.
            Assert.Equal(0, runner.Run("CyviTro", new[] { "-false", "Belderel", "/opt/belderel", "0" }, out _));
            Assert.Equal("", RunValue(values, "Belderel"));
        }

        [Fact]
        public void AnyOtherInstallModeWritesTheMachinesRunKey()
        {
            var runner = new ProgramRunner();
            var values = CreateRunKey(Path.Combine(runner.MachineRegistry, "LocalMachine"));

            // Any mode other than 0 writes under the machine registry's LocalMachine folder and
            // leaves the user's Run key uncreated.
            Assert.Equal(0, runner.Run("CyviTro", new[] { "-true", "Belderel", "/opt/belderel", "1" }, out _));
            Assert.Equal("\"/opt/belderel/Belderel.exe\"", RunValue(values, "Belderel"));
            Assert.False(Directory.Exists(Path.Combine(runner.UserRegistry, RunKey)));
        }

        [Fact]
        public void WrongArgumentCountExitsWithOne()
        {
            var runner = new ProgramRunner();
            // Four arguments are needed; three give exit code 1.
            Assert.Equal(1, runner.Run("CyviTro", new[] { "-true", "Belderel", "/opt/belderel" }, out _));
        }
    }
}
