using System;
using System.Diagnostics;

namespace DorriTo
{
    public static class SystemUtil
    {
        /// <summary>
        /// Runs a program, waits for it and returns its exit code with its whole standard output.
        /// Elevated runs use the runas verb, which can't redirect output, so stdout is then empty.
        /// Under Mono, where runas does not exist, a .exe is started through mono.
        /// </summary>
        public static int RunExternalProgram(string file, string args, bool elevated, out string stdout)
        {
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
            if (Type.GetType("Mono.Runtime") != null)
            {
                if (file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    info.FileName = "mono";
                    info.Arguments = "\"" + file + "\" " + args;
                }
            }
            else if (elevated)
            {
                info = new ProcessStartInfo(file, args) { UseShellExecute = true, Verb = "runas" };
            }

            using (var process = Process.Start(info))
            {
                stdout = info.RedirectStandardOutput ? process.StandardOutput.ReadToEnd() : string.Empty;
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
