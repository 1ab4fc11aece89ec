using System.IO;
using Xunit;

namespace Tests
{
    public class FenroBexTests
    {
        [Fact]
        public void DemoWritesItsErrorToTheErrorLog()
        {
            var runner = new ProgramRunner();
            // The demo's IndexOutOfRangeException is logged rather than thrown, so the exit code
            // is still 0.
            Assert.Equal(0, runner.Run("FenroBex", new string[0], out var output));
            var log = Path.Combine(runner.ApplicationData, "Jalterio", "FenroBex", "Log", "JalterioLog_Error.log");
            var text = File.ReadAllText(log);
            Assert.Contains("System.IndexOutOfRangeException", text);
            Assert.Contains("FenroBex.Program [Main]", text);
        }
    }
}
