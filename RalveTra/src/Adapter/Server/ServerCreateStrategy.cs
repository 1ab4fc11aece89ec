using RalveTra.UseCase;

namespace RalveTra.Adapter.Server
{
    /// <summary>
    /// Server creation strategy for different execution modes including:
    ///     1. Normal: Standard server startup
    ///     2. BridgeMaster: Start as master server
    ///     3. BridgeSlave: Start as slave server to distribute load to the master server
    /// </summary>
    interface ServerCreateStrategy
    {
        /// <summary>
        /// Returns a context whose servers are built but not yet started.
        /// </summary>
        ServerContext Create(ServerStartupContext startupContext);
    }
}
