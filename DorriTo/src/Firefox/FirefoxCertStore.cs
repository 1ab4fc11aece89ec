/*
 * Drives the NSS certutil.exe kept in an Nss folder under the application base directory, running
 * it against one Firefox certificate database to list nicknames, read certificate details, import
 * and delete. Every call builds its -d argument from DbPrefix joined to DbPath, then reads the
 * exit code and standard output from SystemUtil.RunExternalProgram. Nicknames pass through
 * EscapeArgument before being quoted. Failures come back as null from GetNickNames, as false from
 * Import and Remove after an error is logged, and as zero from Contains.
 */
using FenroBex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorriTo.Firefox
{
    internal abstract class FirefoxCertStore
    {
        protected readonly string ToolPath;
        protected readonly string DbPath;
        /// <summary>
        /// Joined to DbPath with no separator to form the database argument; "sql:" selects NSS's
        /// SQLite format.
        /// </summary>
        protected readonly string DbPrefix;

        public string ProfileName { get; }
        public string DbName { get; }

        protected FirefoxCertStore(string profileName, string dbName, string dbPath, string dbPrefix)
        {
            ToolPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Nss\certutil.exe");
            // A missing tool throws FileNotFoundException, so no store can be built without it; a
            // subclass's Create that returns null first for a missing database never gets this
            // far.
            if (!File.Exists(ToolPath))
            {
                throw new FileNotFoundException("certutil.exe not found");
            }

            ProfileName = profileName;
            DbName = dbName;
            DbPath = dbPath;
            DbPrefix = dbPrefix;
        }

        public List<string> GetNickNames()
        {
            var arguments = $"certutil -L -d \"{DbPrefix}{DbPath}\"";
            var result = SystemUtil.RunExternalProgram(ToolPath, arguments, false, out string stdout);
            // A nonzero exit yields null rather than an empty list, so callers must tell the two
            // apart.
            if (result != 0) return null;

            // Since "." stops at line ends, each line is tried alone; the match is the text before
            // a trust column of three comma-separated fields of at most one character, so "MyCA
            // C,," yields "MyCA" after trimming.
            var match = Regex.Matches(stdout, @".+(?=(( [\w]?\,)([\w]?\,)([\w]?)))");
            return match.Cast<Match>().Select(m => m.Value.Trim()).ToList();
        }

        protected string GetCertDetail(string nickName)
        {
            var arguments = $"certutil -L -n \"{EscapeArgument(nickName)}\" -d \"{DbPrefix}{DbPath}\"";
            // The exit code is ignored; whatever reached standard output, possibly nothing, goes
            // back to the Contains overloads to interpret.
            SystemUtil.RunExternalProgram(ToolPath, arguments, false, out string stdout);
            return stdout;
        }

        public int Contains(string nickName)
        {
            var result = GetCertDetail(nickName);
            if (string.IsNullOrEmpty(result)) return 0;

            // Line breaks are removed first; a serial that wraps across lines goes on after its
            // colon on an indented line, so white space may follow each colon.
            var sn = result.Replace("\r\n", "");
            // At least three colon-separated pairs must sit between the label and the following
            // Signature field, and each certificate listed under the nickname adds one match, so
            // the result is a count, not a flag.
            var match = Regex.Matches(sn, @"Serial Number:(\s)*(\w\w:\s*){2,}(\w\w)(\s)*Signature");
            return match.Count;
        }

        /// <summary>
        /// Counts only entries whose serial equals the given one; the \s* in its pattern spans line
        /// breaks, so line breaks need not be removed first here.
        /// </summary>
        public int Contains(string nickName, string serial)
        {
            var result = GetCertDetail(nickName);
            if (string.IsNullOrEmpty(result)) return 0;

            // Compares serials with the colons and the line breaks of a long serial removed and
            // without regard to case, so "0A:1B:2C" matches "0a1b2c".
            return Regex.Matches(result, @"Serial Number:\s*((\w\w:\s*)+\w\w)\s*Signature").Cast<Match>().Count(m => Regex.Replace(m.Groups[1].Value, @"[:\s]", "").Equals(serial, StringComparison.OrdinalIgnoreCase));
        }

        public bool Remove(string nickName)
        {
            var arguments = $"certutil -D -n \"{EscapeArgument(nickName)}\" -d \"{DbPrefix}{DbPath}\"";
            var result = SystemUtil.RunExternalProgram(ToolPath, arguments, false, out string stdout);
            if (result != 0)
            {
                Logger.Printer($"Failed to remove cert {nickName}", typeof(FirefoxCertStore), nameof(Remove)).ToError();
                return false;
            }

            return true;
        }

        public bool Import(string certPath, string nickName)
        {
            // -A adds the file under the nickname with trust "C,,", marking it a trusted CA for
            // SSL and leaving the other two trust fields empty.
            var arguments = $"certutil -A -n \"{EscapeArgument(nickName)}\" -t \"C,,\" -d \"{DbPrefix}{DbPath}\" -i \"{certPath}\"";
            var code = SystemUtil.RunExternalProgram(ToolPath, arguments, false, out string stdout);
            if (code != 0)
            {
                Logger.Printer($"Failed to import cert {nickName}({code})", typeof(FirefoxCertStore), nameof(Import)).ToError();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prepares a value to sit between double quotes on a Windows command line; null and empty
        /// values are returned unchanged.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;

            // Backslashes right before a quote are doubled and the quote gets its own backslash,
            // so a\"b becomes a\\\"b.
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote the caller
            // adds: dir\ becomes dir\\.
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }
    }
}
