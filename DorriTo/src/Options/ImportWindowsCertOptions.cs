/*
 * Holds the import-win verb's required options: log path, the target store given by number and
 * location, and the certificate file to import.
 */
using CommandLine;

namespace DorriTo.Options
{
    [Verb("import-win", HelpText = "匯入憑證到 Windows 憑證庫")]
    public class ImportWindowsCertOptions : CommandLineOptions
    {
        [Option('l', "log", Required = true, HelpText = "日誌檔案路徑")]
        public string LoggerPath { get; set; }

        /// <summary>
        /// Numbers 1 to 8 match the values of .NET's StoreName enum, and 1 and 2 for location match
        /// StoreLocation's CurrentUser and LocalMachine.
        /// </summary>
        [Option('n', "store-name", Required = true, HelpText = "憑證存儲區名稱 (1~8)")]
        public int StoreName { get; set; }

        [Option('c', "store-location", Required = true, HelpText = "憑證存儲區位置 (1: CurrentUser, 2: LocalMachine)")]
        public int StoreLocation { get; set; }

        [Option('f', "file", Required = true, HelpText = "憑證檔案 (.pfx)")]
        public string CertificateFileName { get; set; }

        public string GetCommandLineArgs()
        {
            return $"'import-win' --log '{LoggerPath}' --store-name '{StoreName}' --store-location '{StoreLocation}' --file '{CertificateFileName}'";
        }
    }
}
