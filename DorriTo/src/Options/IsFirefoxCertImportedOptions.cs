using CommandLine;

namespace DorriTo.Options
{
    /// <summary>
    /// Verb that checks whether the Firefox certificate stores hold a certificate with this
    /// nickname and serial number.
    /// </summary>
    [Verb("is-imported-ff", HelpText = "檢查 Firefox 憑證庫是否已匯入憑證")]
    public class IsFirefoxCertImportedOptions : CommandLineOptions
    {
        [Option('l', "log", Required = true, HelpText = "日誌檔案路徑")]
        public string LoggerPath { get; set; }

        [Option('n', "nickname", Required = true, HelpText = "憑證別名")]
        public string Nickname { get; set; }

        [Option('s', "serial", Required = true, HelpText = "憑證序號")]
        public string SerialNumber { get; set; }

        public string GetCommandLineArgs()
        {
            return $"'is-imported-ff' --log '{LoggerPath}' --nickname '{Nickname}' --serial '{SerialNumber}'";
        }
    }
}
