/*
 * Holds the create-ca verb's options, all required, as parsed by the CommandLine library: log
 * path, subject, output .pfx file and its password.
 */
using CommandLine;

namespace DorriTo.Options
{
    [Verb("create-ca", HelpText = "建立 CA 憑證")]
    public class CreateCaOptions : CommandLineOptions
    {
        [Option('l', "log", Required = true, HelpText = "日誌檔案路徑")]
        public string LoggerPath { get; set; }

        [Option('s', "subject", Required = true, HelpText = "憑證主體名稱")]
        public string SubjectName { get; set; }

        [Option('o', "output", Required = true, HelpText = "輸出 CA 憑證檔案 (.pfx)")]
        public string OutputFileName { get; set; }

        [Option('p', "password", Required = true, HelpText = "CA 憑證密碼")]
        public string Password { get; set; }

        /// <summary>
        /// Puts the verb first, then each long option name with its value inserted as-is between
        /// single quotes.
        /// </summary>
        public string GetCommandLineArgs()
        {
            return $"'create-ca' --log '{LoggerPath}' --subject '{SubjectName}' --output '{OutputFileName}' --password '{Password}'";
        }
    }
}
