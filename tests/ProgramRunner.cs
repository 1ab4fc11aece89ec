using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs one of the built programs under mono in its own process, with HOME and the
    /// application-data folder inside a new temporary folder.
    /// </summary>
    internal class ProgramRunner
    {
        /// <summary>
        /// Each runner gets its own home, so programs never share settings or registry.
        /// </summary>
        public string Home { get; } = Path.Combine(Path.GetTempPath(), "sectest-" + Guid.NewGuid().ToString("N"));
        public string ApplicationData => Path.Combine(Home, ".config");
        public string UserRegistry => Path.Combine(Home, ".mono", "registry", "CurrentUser");
        public string MachineRegistry => Path.Combine(Home, "machine-registry");

        public ProgramRunner()
        {
            Directory.CreateDirectory(ApplicationData);
        }

        public static string Exe(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe");

        public int Run(string exe, string[] args, out string output)
        {
            var info = new ProcessStartInfo("mono") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.Arguments = Quote(Exe(exe));
            foreach (var arg in args)
                info.Arguments += " " + Quote(arg);
            // The user registry follows HOME, while MONO_REGISTRY_PATH moves the machine registry
            // into the same home.
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = ApplicationData;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = MachineRegistry;
            // MONO_IOMAP=all lets Mono resolve Windows-style paths case-insensitively and with
            // backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe can fill and block the child. The output is stdout followed by
                // stderr, not interleaved.
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Backslashes and quotes are escaped, so a\"b becomes "a\\\"b".
        /// </summary>
        private static string Quote(string arg) => "\"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
