/*
 * Holds the create-self verb's required options for a self-signed certificate: log path, subject
 * in distinguished-name form, output .pfx file and password.
 */
using CommandLine;

namespace DorriTo.Options
{
    [Verb("create-self", HelpText = "建立自簽名憑證")]
    public class CreateSelfOptions : CommandLineOptions
    {
        [Option('l', "log", Required = true, HelpText = "日誌檔案路徑")]
        public string LoggerPath { get; set; }

        [Option('s', "subject", Required = true, HelpText = "憑證主體名稱 (CN=..., OU=..., C=...)")]
        public string SubjectName { get; set; }

        [Option('o', "output", Required = true, HelpText = "輸出憑證檔案 (.pfx)")]
        public string OutputFileName { get; set; }

        [Option('p', "password", Required = true, HelpText = "憑證密碼")]
        public string Password { get; set; }

        /// <summary>
        /// Puts the verb first, then each long option name with its value inserted as-is between
        /// single quotes.
        /// </summary>
        public string GetCommandLineArgs()
        {
            return $"'create-self' --log '{LoggerPath}' --subject '{SubjectName}' --output '{OutputFileName}' --password '{Password}'";
        }
    }
}
