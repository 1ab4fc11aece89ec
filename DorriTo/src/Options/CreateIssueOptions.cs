/*
 * Holds the create-issue verb's required options: log path, the signing CA's .pfx file and
 * password, and the new certificate's subject, output .pfx file and password.
 */
using CommandLine;

namespace DorriTo.Options
{
    [Verb("create-issue", HelpText = "使用 CA 簽發憑證")]
    public class CreateIssueOptions : CommandLineOptions
    {
        [Option('l', "log", Required = true, HelpText = "日誌檔案路徑")]
        public string LoggerPath { get; set; }

        /// <summary>
        /// The ca and capw options have only long names, unlike the others.
        /// </summary>
        [Option("ca", Required = true, HelpText = "CA 憑證檔案 (.pfx)")]
        public string CaFileName { get; set; }

        [Option("capw", Required = true, HelpText = "CA 憑證密碼")]
        public string CaPassword { get; set; }

        [Option('s', "subject", Required = true, HelpText = "新憑證主體名稱")]
        public string SubjectName { get; set; }

        [Option('o', "output", Required = true, HelpText = "輸出憑證檔案 (.pfx)")]
        public string OutputFileName { get; set; }

        [Option('p', "password", Required = true, HelpText = "新憑證密碼")]
        public string Password { get; set; }

        public string GetCommandLineArgs()
        {
            // Rebuilds the verb followed by all six options by their long names, each value
            // inserted as-is between single quotes.
            return $"'create-issue' --log '{LoggerPath}' --ca '{CaFileName}' --capw '{CaPassword}' --subject '{SubjectName}' --output '{OutputFileName}' --password '{Password}'";
        }
    }
}
