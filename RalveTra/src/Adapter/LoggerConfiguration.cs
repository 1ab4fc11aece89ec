namespace RalveTra.Adapter
{
    /// <summary>
    /// The configuration of syslog and debuglog.
    /// </summary>
    public interface LoggerConfiguration
    {
        /// <summary>
        /// Lets callers check the logger is set up before writing to it.
        /// </summary>
        bool IsInitialized();
    }
}
