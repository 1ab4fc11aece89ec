/*
 * Turns each argument into one command and runs them all in order, with the first failure's
 * ErrorCode as the process exit code. Every argument is split by SplitCommand and parsed against
 * Verbs before any command runs. Run starts a logger in the command's own LoggerPath and then
 * dispatches on its option type. Certificate creation goes through WritePfx, Windows store changes
 * through ChangeWindowsStore, and Firefox checks and changes through the stores FirefoxStores
 * finds. Every failure path goes through Fail, which prints the code and reason to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using CommandLine;
using DorriTo.Firefox;
using DorriTo.Options;
using FenroBex;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;

namespace DorriTo
{
    /// <summary>
    /// Each argument is one whole command, such as
    /// 'create-ca' --log 'folder' --subject 'CN=..., O=..., C=TW' --output 'file' --password 'pw'.
    /// The commands run in order and the first failure ends the run with its ErrorCode.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The parser picks the verb from these types only. Run reads LoggerPath by reflection, so
        /// a listed type without that property fails with FailedToInitializeLogger.
        /// </summary>
        private static readonly Type[] Verbs =
        {
            typeof(CreateCaOptions), typeof(CreateIssueOptions), typeof(CreateSelfOptions),
            typeof(ImportWindowsCertOptions), typeof(RemoveWindowsCertOptions),
            typeof(ImportFirefoxCertOptions), typeof(RemoveFirefoxCertOptions), typeof(IsFirefoxCertImportedOptions)
        };

        static int Main(string[] args)
        {
            if (args.Length == 0)
                return (int)Fail(ErrorCode.InvalidArguments, "No command given.");

            var commands = new List<object>();
            foreach (var arg in args)
            {
                // Each argument is a whole command line. For example, "'is-imported-ff' --log
                // 'C:\Logs'" becomes the words is-imported-ff, --log and C:\Logs, and the first
                // word selects the verb.
                var result = Parser.Default.ParseArguments(SplitCommand(arg), Verbs);
                // A failed parse gives NotParsed instead of Parsed, so one bad argument ends the
                // run with InvalidArguments.
                if (!(result is Parsed<object> parsed))
                    return (int)Fail(ErrorCode.InvalidArguments, "Invalid command: " + arg);
                commands.Add(parsed.Value);
            }

            // Parsing finishes for every argument before this loop, so an invalid later command
            // stops the run before any earlier command changes anything.
            foreach (var command in commands)
            {
                var code = Run(command);
                if (code != ErrorCode.Success)
                    return (int)code;
            }
            return (int)ErrorCode.Success;
        }

        /// <summary>
        /// Splits on spaces outside single quotes; the quotes are removed and '' is an empty word.
        /// </summary>
        internal static string[] SplitCommand(string command)
        {
            // Traced with "a 'b c' ''": the first space ends a. The quoted space stays inside b c.
            // The two adjacent quotes set inWord on an empty word, which is added at the end,
            // giving a, b c and an empty word. A quote inside a word only toggles quoting, so it'x
            // y' gives itx y. An unbalanced quote keeps the rest of the string as one word.
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, inWord = false;
            foreach (var c in command)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                    inWord = true;
                }
                else if (c == ' ' && !quoted)
                {
                    // Checking inWord stops runs of spaces from adding empty words; only quotes
                    // can produce an empty word.
                    if (inWord)
                        words.Add(word.ToString());
                    word.Clear();
                    inWord = false;
                }
                else
                {
                    word.Append(c);
                    inWord = true;
                }
            }
            if (inWord)
                words.Add(word.ToString());
            return words.ToArray();
        }

        private static ErrorCode Run(object command)
        {
            try
            {
                // The logger is set up again for every command, so each command logs under its own
                // --log folder.
                Logger.InitLogger((string)command.GetType().GetProperty("LoggerPath").GetValue(command), "DorriToLog");
            }
            catch (Exception e)
            {
                return Fail(ErrorCode.FailedToInitializeLogger, e.Message);
            }
            // InitLogger can return without setting a printer, which counts as a missing log
            // folder.
            if (Logger.LogPrinter == null)
                return Fail(ErrorCode.FailedToInitializeLogger, "No log folder given.");

            try
            {
                switch (command)
                {
                    case CreateCaOptions o:
                        return WritePfx(() => BouncyUtil.CreateCertificateAuthorityCertificate(o.SubjectName, null), o.OutputFileName, o.Password, ErrorCode.FailedToCreateCertificateAuthorityCertificate);
                    case CreateSelfOptions o:
                        return WritePfx(() => BouncyUtil.CreateSelfSignedCertificate(o.SubjectName, CommonNames(o.SubjectName)), o.OutputFileName, o.Password, ErrorCode.FailedToCreateSelfSignedCertificate);
                    case CreateIssueOptions o:
                        if (!File.Exists(o.CaFileName))
                            return Fail(ErrorCode.CertificateFileNotFound, "CA file not found: " + o.CaFileName);
                        return WritePfx(() => BouncyUtil.IssueCertificate(new X509Certificate2(o.CaFileName, o.CaPassword, X509KeyStorageFlags.Exportable), o.SubjectName, CommonNames(o.SubjectName)), o.OutputFileName, o.Password, ErrorCode.FailedToIssueCertificate);
                    case ImportWindowsCertOptions o:
                        return ChangeWindowsStore(o.StoreName, o.StoreLocation, ErrorCode.FailedToImportCertificate, store =>
                        {
                            if (!File.Exists(o.CertificateFileName))
                                return Fail(ErrorCode.CertificateFileNotFound, "Certificate file not found: " + o.CertificateFileName);
                            store.Add(new X509Certificate2(o.CertificateFileName));
                            return ErrorCode.Success;
                        });
                    case RemoveWindowsCertOptions o:
                        return ChangeWindowsStore(o.StoreName, o.StoreLocation, ErrorCode.FailedToRemoveCertificate, store =>
                        {
                            // Callers remove before they import, so a subject that isn't there is no error.
                            var subject = new X509Name(o.SubjectName);
                            // Matches compare the parsed subject names rather than the raw
                            // strings. ToList collects the matches first, so the store isn't
                            // changed while it is being enumerated. Every matching certificate is
                            // removed.
                            foreach (var cert in store.Certificates.Cast<X509Certificate2>().Where(c => subject.Equivalent(DotNetUtilities.FromX509Certificate(c).SubjectDN)).ToList())
                                store.Remove(cert);
                            return ErrorCode.Success;
                        });
                    case ImportFirefoxCertOptions o:
                        if (!File.Exists(o.CertificateFileName))
                            return Fail(ErrorCode.CertificateFileNotFound, "Certificate file not found: " + o.CertificateFileName);
                        // All stops at the first store whose import fails, so later stores are
                        // left untouched. When no Firefox store is found, the command still
                        // succeeds.
                        return FirefoxStores().All(s => s.Import(o.CertificateFileName, o.Nickname)) ? ErrorCode.Success : Fail(ErrorCode.FailedToImportCertificate, "Failed to import " + o.Nickname + " to Firefox.");
                    case RemoveFirefoxCertOptions o:
                        // Only stores that already hold the nickname are touched, so a nickname
                        // that is in no store gives Success.
                        return FirefoxStores().Where(s => s.Contains(o.Nickname) > 0).All(s => s.Remove(o.Nickname)) ? ErrorCode.Success : Fail(ErrorCode.FailedToRemoveCertificate, "Failed to remove " + o.Nickname + " from Firefox.");
                    case IsFirefoxCertImportedOptions o:
                        // The certificate must be found, by nickname and serial number, in every
                        // store that exists.
                        return FirefoxStores().All(s => s.Contains(o.Nickname, o.SerialNumber) > 0) ? ErrorCode.Success : Fail(ErrorCode.CertificateNotFound, o.Nickname + " is not imported to Firefox.");
                }
            }
            catch (Exception e)
            {
                Logger.Printer("Command failed.", e, typeof(Program), command.GetType().Name).ToError();
                return Fail(ErrorCode.UnknownError, e.Message);
            }
            // Reached only when the parsed option type has no case above.
            return Fail(ErrorCode.InvalidArguments, "Unknown command.");
        }

        /// <summary>
        /// A server certificate names its host in the subject's CN; clients check the host
        /// against the subject alternative names.
        /// </summary>
        private static string[] CommonNames(string subject) => new X509Name(subject).GetValueList(X509Name.CN).Cast<string>().ToArray();

        /// <summary>
        /// Errors from creating the certificate report createError. Errors from writing it report
        /// FailedToWriteCertificatePfx, so a caller can tell the two apart.
        /// </summary>
        private static ErrorCode WritePfx(Func<X509Certificate2> create, string output, string password, ErrorCode createError)
        {
            X509Certificate2 cert;
            try
            {
                cert = create();
            }
            catch (Exception e)
            {
                Logger.Printer("Failed to create certificate.", e, typeof(Program), nameof(WritePfx)).ToError();
                return Fail(createError, e.Message);
            }

            try
            {
                // GetFullPath resolves a bare file name against the current directory, so
                // GetDirectoryName always has a folder to create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
                // The created certificate must carry its private key, since the PKCS#12 file is
                // built from that key and the certificate together.
                File.WriteAllBytes(output, BouncyUtil.ToPkcs12(DotNetUtilities.GetKeyPair(cert.PrivateKey).Private, DotNetUtilities.FromX509Certificate(cert), password, new SecureRandom()));
            }
            catch (Exception e)
            {
                Logger.Printer("Failed to write certificate.", e, typeof(Program), nameof(WritePfx)).ToError();
                return Fail(ErrorCode.FailedToWriteCertificatePfx, e.Message);
            }
            return ErrorCode.Success;
        }

        private static ErrorCode ChangeWindowsStore(int storeName, int storeLocation, ErrorCode error, Func<X509Store, ErrorCode> change)
        {
            // Store names 1 to 8 are the values of the StoreName enum, for example 6
            // (SourceType.Root) for Root. Store locations 1 and 2 are CurrentUser and
            // LocalMachine.
            if (storeName < 1 || storeName > 8)
                return Fail(ErrorCode.InvalidStoreName, "Invalid store name: " + storeName);
            if (storeLocation < 1 || storeLocation > 2)
                return Fail(ErrorCode.InvalidStoreLocation, "Invalid store location: " + storeLocation);

            try
            {
                var store = new X509Store((StoreName)storeName, (StoreLocation)storeLocation);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    return change(store);
                }
                finally
                {
                    // The store is closed even when change throws. The exception then reaches the
                    // outer catch and is reported under the caller's error code.
                    store.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Printer("Failed to change the certificate store.", e, typeof(Program), nameof(ChangeWindowsStore)).ToError();
                return Fail(error, e.Message);
            }
        }

        /// <summary>
        /// A profile can hold both a cert8 and a cert9 database. The one whose file is missing
        /// comes back null and is dropped. ToList loads the profiles once per command instead of
        /// once per enumeration.
        /// </summary>
        private static IEnumerable<FirefoxCertStore> FirefoxStores() =>
            FirefoxProfileManager.LoadProfiles().SelectMany(p => new[] { p.Cert8, p.Cert9 }).Where(s => s != null).ToList();

        private static ErrorCode Fail(ErrorCode code, string reason)
        {
            // Each failure prints one line in the form Name(number): reason, and the same code
            // becomes the exit code.
            Console.WriteLine($"{code}({(int)code}): {reason}");
            return code;
        }
    }
}
