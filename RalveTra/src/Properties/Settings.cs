namespace RalveTra.Properties
{
    /// <summary>
    /// The application's own settings; the settings provider keeps the user.config folder in
    /// SettingsKey.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());
    }
}
