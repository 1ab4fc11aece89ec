using System.ServiceProcess;
using AlteVia.Server;
using FenroBex;

namespace AlteVia.Service
{
    /// <summary>
    /// The Windows service that hosts the WebSocket API on its ws port. A wss server needs the
    /// certificates only the GUI's start makes, so the service leaves its wss port unserved.
    /// </summary>
    public class JalterioApiService : ServiceBase
    {
        private readonly int _wsPort;
        private readonly WsServerStartInfo _startInfo;
        private WsServer _wsServer;

        public JalterioApiService(int wsPort, int wssPort, WsServerStartInfo startInfo)
        {
            _wsPort = wsPort;
            _startInfo = startInfo;
            ServiceName = startInfo.Product.ProductTitle;
        }

        public void Start(string[] args) => OnStart(args);

        public new void Stop() => OnStop();

        protected override void OnStart(string[] args)
        {
            OnStop();
            _wsServer = WsServer.CreateWsServer(new WsServerConfig("WsServer", _wsPort));
            _wsServer.StartInfo = _startInfo;
            _wsServer.EventMessageReceived += message => Logger.Printer(message).ToInfo();
            _wsServer.Start();
        }

        protected override void OnStop()
        {
            _wsServer?.Dispose();
            _wsServer = null;
        }
    }
}
