/*
 * Holds the import-ff verb's required options: log path, the certificate file and the nickname it
 * is stored under in Firefox.
 */
using CommandLine;

namespace DorriTo.Options
{
    [Verb("import-ff", HelpText = "匯入憑證到 Firefox 憑證庫")]
    public class ImportFirefoxCertOptions : CommandLineOptions
    {
        [Option('l', "log", Required = true, HelpText = "日誌檔案路徑")]
        public string LoggerPath { get; set; }

        [Option('f', "file", Required = true, HelpText = "憑證檔案 (.pfx)")]
        public string CertificateFileName { get; set; }

        [Option('n', "nickname", Required = true, HelpText = "憑證別名")]
        public string Nickname { get; set; }

        public string GetCommandLineArgs()
        {
            // Each value goes in as-is between single quotes after its long option name.
            return $"'import-ff' --log '{LoggerPath}' --file '{CertificateFileName}' --nickname '{Nickname}'";
        }
    }
}
