/*
 * Entry point that takes four arguments, starts logging for the product title, then turns registry
 * autostart on or off and returns its code.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace CyviTro
{
    public class CyviTro
    {
    }

    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 4)
            {
                // Only -true, in any letter case, enables autostart; any other text disables it.
                bool isAutoStart = args[0].ToLower() == "-true";
                string productTitle = args[1];
                SetLoggerPath(productTitle);
                string appStartupPath = args[2];
                int installMode = Convert.ToInt32(args[3]);

                return RegistrySettings.SetRegistAutoStart(isAutoStart, productTitle, appStartupPath, installMode);
            }
            else
            {
                // Any other argument count exits with 1, as a failed registry write does.
                return 1;
            }
        }

        static void SetLoggerPath(string title)
        {
            FenroBex.Logger.InitLogger(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalterio"), title), "Log"), "JalterioLog");
        }
    }
}
