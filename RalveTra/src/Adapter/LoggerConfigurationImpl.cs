using System;
using System.IO;
using FenroBex;
using RalveTra.UseCase;

namespace RalveTra.Adapter
{
    /// <summary>
    /// Starts the shared logger in ApplicationData\Jalterio\(product title)\Log, as CyviTro does.
    /// </summary>
    public class LoggerConfigurationImpl : LoggerConfiguration
    {
        public LoggerConfigurationImpl() : this(SettingsManager.Resolve())
        {
        }

        public LoggerConfigurationImpl(Settings settings)
        {
            // The product title names a folder, so it must not contain characters invalid in a
            // path, or Path.Combine throws.
            Logger.InitLogger(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalterio", settings.Product.Title, "Log"), "JalterioLog");
        }

        public bool IsInitialized() => Logger.LogPrinter != null;
    }
}
