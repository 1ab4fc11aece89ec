/*
 * Holds the remove-win verb's required options: log path, the store by number and location, and
 * the subject name that picks the certificate to remove.
 */
using CommandLine;

namespace DorriTo.Options
{
    [Verb("remove-win", HelpText = "從 Windows 憑證庫移除憑證")]
    public class RemoveWindowsCertOptions : CommandLineOptions
    {
        [Option('l', "log", Required = true, HelpText = "日誌檔案路徑")]
        public string LoggerPath { get; set; }

        /// <summary>
        /// Numbers 1 to 8 match .NET's StoreName enum values, and the location's 1 and 2 match
        /// StoreLocation.CurrentUser and LocalMachine.
        /// </summary>
        [Option('n', "store-name", Required = true, HelpText = "憑證存儲區名稱 (1~8)")]
        public int StoreName { get; set; }

        [Option('c', "store-location", Required = true, HelpText = "憑證存儲區位置 (1: CurrentUser, 2: LocalMachine)")]
        public int StoreLocation { get; set; }

        [Option('s', "subject", Required = true, HelpText = "要移除的憑證主體名稱")]
        public string SubjectName { get; set; }

        public string GetCommandLineArgs()
        {
            return $"'remove-win' --log '{LoggerPath}' --store-name '{StoreName}' --store-location '{StoreLocation}' --subject '{SubjectName}'";
        }
    }
}
