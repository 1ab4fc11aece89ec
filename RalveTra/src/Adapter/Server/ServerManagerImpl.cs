/*
 * Owns the running WebSocket servers. Start always stops any previous servers first, then picks a
 * creation strategy from the server mode, attaches the caller's event handlers and starts the WS
 * server before the WSS one; each phase has its own exception type so callers can tell stop,
 * create and start failures apart. ServerContext pairs the two servers and shuts both down on
 * Dispose.
 */
using AlteVia.Server;
using RalveTra.UseCase;
using System;

namespace RalveTra.Adapter.Server
{
    public class ServerManagerImpl : ServerManager
    {
        /// <summary>
        /// Null until Start creates servers and again after Stop.
        /// </summary>
        ServerContext _serverContext = null;
        bool _isRunning = false;

        public bool IsRunning()
        {
            return _isRunning;
        }

        public void Start(ServerStartupContext startContext, ServerEventHandlers eventHandlers)
        {
            // make sure the current server stopped
            try
            {
                // Clears _isRunning and any previous context, so a Start that fails later leaves
                // the manager not running.
                Stop();
            }
            catch (Exception e)
            {
                throw new ServerStopException("Failed to stop server.", e);
            }

            // Create server
            try
            {
                var mode = startContext.Network.ServerMode;
                // A bridge master is a normal server whose start info carries the master mode.
                if (mode == ServerModeType.BridgeSlave)
                {
                    var strategy = new BridgeSlaveServerCreateStrategy();
                    _serverContext = strategy.Create(startContext);
                }
                // Separate ifs rather than else: at most one branch matches a given mode, so
                // _serverContext is assigned once.
                if (mode == ServerModeType.Normal || mode == ServerModeType.BridgeMaster)
                {
                    var strategy = new NormalServerCreateStrategy();
                    _serverContext = strategy.Create(startContext);
                }
            }
            catch (CertificateProcessingException)
            {
                // Certificate and create exceptions pass through unwrapped; every other exception
                // becomes ServerCreateException.
                throw;
            }
            catch (ServerCreateException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ServerCreateException("Failed to create server.", e);
            }

            // Start server
            try
            {
                // A null server means the connection mode did not request it.
                var wsServer = _serverContext.WsServer;
                if (wsServer != null)
                {
                    RegisterEventHandlers(wsServer, eventHandlers);
                    wsServer.Start();
                }

                var wssServer = _serverContext.WssServer;
                if (wssServer != null)
                {
                    RegisterEventHandlers(wssServer, eventHandlers);
                    wssServer.Start();
                }

                // Set only after both servers start; Stop clears it.
                _isRunning = true;
            }
            catch (Exception e)
            {
                // A failure here leaves _isRunning false even if the WS server already started;
                // the next Stop or Start disposes it.
                throw new ServerStartException("Failed to start server.", e);
            }
        }

        /// <summary>
        /// Subscribes a forwarding lambda only for handlers that are set, so unset members of
        /// ServerEventHandlers are never invoked.
        /// </summary>
        private static void RegisterEventHandlers(WsServer wsServer, ServerEventHandlers eventHandlers)
        {
            if (eventHandlers.DataStartReceived != null)
                wsServer.ServerWorkingStart += message => eventHandlers.DataStartReceived(message);
            if (eventHandlers.DataEndReceived != null)
                wsServer.ServerWorkingEnd += message => eventHandlers.DataEndReceived(message);
            if (eventHandlers.EventMessageReceived != null)
                wsServer.EventMessageReceived += message => eventHandlers.EventMessageReceived(message);
            if (eventHandlers.URLWhitelistChanged != null)
                wsServer.IpWhiteListChanged += message => eventHandlers.URLWhitelistChanged(message);
            if (eventHandlers.AutoUpdateChecked != null)
                wsServer.AutoUpdateChecked += message => eventHandlers.AutoUpdateChecked(message);
        }

        /// <summary>
        /// Disposes the context, which stops and disposes each server, and can be called when
        /// nothing is running.
        /// </summary>
        public void Stop()
        {
            if (_serverContext != null)
            {
                _serverContext.Dispose();
                _serverContext = null;
            }
            _isRunning = false;
        }
    }

    public class ServerContext : IDisposable
    {
        public WsServer WsServer { get; set; } = null;
        public WsServer WssServer { get; set; } = null;

        /// <summary>
        /// Stops each server before disposing it and nulls the property, so a second Dispose does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (WsServer != null)
            {
                WsServer.Stop();
                WsServer.Dispose();
                WsServer = null;
            }
            if (WssServer != null)
            {
                WssServer.Stop();
                WssServer.Dispose();
                WssServer = null;
            }
        }
    }
}
