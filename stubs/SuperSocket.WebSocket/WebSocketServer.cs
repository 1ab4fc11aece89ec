// Stand-in for SuperSocket.WebSocket (a WebSocket server library that is not served): the
// session and server members AlteVia's WsServer and WsClient use, handing on to
// WebSocketSharp-netstandard for ws, and for wss with a PKCS#12 file and its password.
using System;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SuperSocket.WebSocket
{
    /// <summary>
    /// One client connection.
    /// </summary>
    public class WebSocketSession
    {
        private readonly SessionBehavior _behavior;

        internal WebSocketSession(SessionBehavior behavior) { _behavior = behavior; }

        /// <summary>
        /// The Origin header of the page that opened the connection; empty for other programs.
        /// </summary>
        public string Origin => _behavior.Origin ?? string.Empty;

        public void Send(string message) => _behavior.SendText(message);
    }

    internal class SessionBehavior : WebSocketBehavior
    {
        private readonly WebSocketServer _server;

        public SessionBehavior(WebSocketServer server) { _server = server; }

        public string Origin => Context.Origin;

        public void SendText(string message) => Send(message);

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText)
                _server.OnNewMessage(new WebSocketSession(this), e.Data);
        }
    }

    /// <summary>
    /// A server on the loopback address, at path "/".
    /// </summary>
    public class WebSocketServer
    {
        private WebSocketSharp.Server.WebSocketServer _server;

        public event Action<WebSocketSession, string> NewMessageReceived;

        internal void OnNewMessage(WebSocketSession session, string message) => NewMessageReceived?.Invoke(session, message);

        /// <summary>
        /// A null certificate file means ws; a file means wss with that PKCS#12 and password.
        /// </summary>
        public void Setup(int port, string certificateFile, string password)
        {
            _server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Loopback, port, certificateFile != null) { ReuseAddress = true };
            if (certificateFile != null)
            {
                _server.SslConfiguration.ServerCertificate = new X509Certificate2(certificateFile, password);
                // The library's default is SSL 3 and TLS 1.0, which browsers refuse.
                _server.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
            }
            _server.AddWebSocketService("/", () => new SessionBehavior(this));
        }

        /// <summary>
        /// ReuseAddress lets a restart bind while its last connections wait out TIME_WAIT, as
        /// Windows does; Mono then also lets a second listener share the port, which Windows
        /// refuses, so a port already listened on is refused here.
        /// </summary>
        public void Start()
        {
            try
            {
                using (var probe = new System.Net.Sockets.TcpClient())
                {
                    probe.Connect(IPAddress.Loopback, _server.Port);
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                _server.Start();
                return;
            }
            throw new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.AddressAlreadyInUse);
        }

        public void Stop()
        {
            if (_server != null && _server.IsListening)
                _server.Stop();
        }
    }
}
