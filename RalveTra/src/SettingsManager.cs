/*
 * Holds one process-wide Settings object. Register builds it once from a given Settings, and
 * Resolve returns it, both under the same lock. Calling Resolve before Register, or Register
 * twice, throws InvalidOperationException.
 */
using System;

using RalveTra.UseCase;

namespace RalveTra
{
    public class SettingsManager : Settings
    {
        private static SettingsManager _instance;
        private static readonly object _lock = new object();

        /// <summary>
        /// A null settings argument throws NullReferenceException here, inside Register's lock, so
        /// _instance stays null and Register can be called again.
        /// </summary>
        private SettingsManager(Settings settings)
        {
            Product = settings.Product;
            Server = settings.Server;
            License = settings.License;
            Option = settings.Option;
        }

        public ProductInfo Product { get; }
        public ServerInfo Server { get; }
        public LicenseInfo License { get; }
        public OptionInfo Option { get; }

        public static void Register(Settings settings)
        {
            lock (_lock)
            {
                if (_instance != null)
                    throw new InvalidOperationException("Settings can only be registered once.");

                _instance = new SettingsManager(settings);
            }
        }

        public static Settings Resolve()
        {
            lock (_lock)
            {
                if (_instance == null)
                    throw new InvalidOperationException("Settings have not been registered.");

                return _instance;
            }
        }
    }
}
