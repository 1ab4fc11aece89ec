namespace RalveTra.UseCase
{
    /// <summary>
    /// WebSocket server manager
    /// </summary>
    public interface ServerManager
    {
        /// <summary>
        /// Start resident service with ws port and wss port
        /// </summary>
        void Start(ServerStartupContext startContext, ServerEventHandlers eventHandlers);

        /// <summary>
        /// Stop resident service
        /// </summary>
        void Stop();

        /// <summary>
        /// Server is running or not
        /// </summary>
        bool IsRunning();
    }
}
