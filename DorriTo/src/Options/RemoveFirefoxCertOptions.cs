/*
 * Holds the remove-ff verb's required options: log path and the nickname of the Firefox
 * certificate to delete, rebuilt as single-quoted values.
 */
using CommandLine;

namespace DorriTo.Options
{
    [Verb("remove-ff", HelpText = "從 Firefox 憑證庫移除憑證")]
    public class RemoveFirefoxCertOptions : CommandLineOptions
    {
        [Option('l', "log", Required = true, HelpText = "日誌檔案路徑")]
        public string LoggerPath { get; set; }

        [Option('n', "nickname", Required = true, HelpText = "要移除的憑證別名")]
        public string Nickname { get; set; }

        public string GetCommandLineArgs()
        {
           return $"'remove-ff' --log '{LoggerPath}' --nickname '{Nickname}'";
        }
    }
}
