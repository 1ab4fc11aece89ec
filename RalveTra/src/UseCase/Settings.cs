namespace RalveTra.UseCase
{
    /// <summary>
    /// The main settings bridge to data storage.
    /// </summary>
    public interface Settings
    {
        /// <summary>
        /// Current product information.
        /// </summary>
        ProductInfo Product { get; }

        /// <summary>
        /// Server information.
        /// </summary>
        ServerInfo Server { get; }

        /// <summary>
        /// License information.
        /// </summary>
        LicenseInfo License { get; }

        /// <summary>
        /// Option configuration value.
        /// </summary>
        OptionInfo Option { get; }

    }
}
