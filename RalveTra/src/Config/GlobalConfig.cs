using System;
using System.IO;

namespace RalveTra.Config
{
    public static class GlobalConfig
    {
        /// <summary>
        /// Where the secure server's certificates are kept, by product title and version.
        /// </summary>
        public static string ConfigFolderPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalterio", "Config");

        /// <summary>
        /// The batch file, beside the program, that restarts the bridge master service.
        /// </summary>
        public static string MasterBatchPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RestartMaster.bat");
    }
}
