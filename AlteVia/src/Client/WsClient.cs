/*
 * Wraps a WebSocket4Net client for one URL and forwards each received text message to
 * MessageReceived subscribers, together with the session given to the constructor. The connection
 * is not opened when the object is built. Send opens it on demand and blocks on a shared
 * AutoResetEvent. Both the Opened and Error handlers signal that event, and Error also stores its
 * exception so Send can rethrow it. The JSON helpers pass straight through to Newtonsoft.Json.
 */
namespace AlteVia.Client
{
    using AlteVia.Server;

    using FenroBex;

    using Newtonsoft.Json;

    using SuperSocket.ClientEngine;

    using SuperSocket.WebSocket;

    using System;
    using System.Security.Authentication;
    using System.Threading;

    using WebSocket4Net;
    public class WsClient : IDisposable
    {
        private readonly WebSocket4Net.WebSocket _wsClient;
        /// <summary>
        /// Auto-reset, so one Set releases one WaitOne. Because both success and failure set it,
        /// being woken says only that the open attempt ended, not how.
        /// </summary>
        private AutoResetEvent _openedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Never read here except to hand back to MessageReceived handlers. It is null when the
        /// single-argument constructor is used.
        /// </summary>
        private readonly WebSocketSession _originSession;
        private Exception _wsClientErrorException;
        /// <summary>
        /// The session argument receives _originSession, typed as object.
        /// </summary>
        public delegate void MessageEventHandler(object sender, string message, object session);
        public event MessageEventHandler MessageReceived;
        public WsClient(string url)
            : this(url, null)
        {
        }

        public WsClient(string url, WebSocketSession session)
        {
            _originSession = session;
            this._wsClient = new WebSocket4Net.WebSocket(
                url,
                subProtocol: "",
                cookies: null,
                customHeaderItems: null,
                userAgent: "",
                origin: "",
                version: WebSocketVersion.None,
                 httpConnectProxy: null,
                 sslProtocols: SslProtocols.None,
                 receiveBufferSize: 0
                 );
            this._wsClient.MessageReceived += this._wsClient_MessageReceived;
            this._wsClient.Opened += this._wsClient_Opened;
            this._wsClient.Error += this._wsClient_Error;
            this._wsClient.Closed += this._wsClient_Closed;
        }

        void _wsClient_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            // The exception is stored before Set, so Send sees it as soon as it is released.
            _wsClientErrorException = e.Exception;
            _openedEvent.Set();
        }

        void _wsClient_Closed(object sender, EventArgs e)
        {

        }

        void _wsClient_Opened(object sender, EventArgs e)
        {
            _openedEvent.Set();
        }

        void _wsClient_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // With no subscribers, incoming messages are dropped.
            if (MessageReceived != null)
            {
                MessageReceived(this, e.Message, _originSession);
            }
        }
        /// <summary>
        /// Opens the connection when it is not open and waits up to 5000 ms for Opened or Error
        /// before sending; a connection that never answers raises TimeoutException.
        /// </summary>
        public void Send(string message)
        {
            if (this._wsClient.State != WebSocketState.Open)
            {
                // Cleared before Open so that an exception left from an earlier failed attempt is
                // not rethrown after a successful open.
                _wsClientErrorException = null;
                this._wsClient.Open();
                if (!_openedEvent.WaitOne(5000))
                {
                    throw new TimeoutException("Failed to open.");
                }
                // WaitOne returned true for either Opened or Error. The stored exception is what
                // tells the two apart.
                if (_wsClientErrorException != null)
                {
                    throw _wsClientErrorException;
                }
            }
            // When the state is already Open, the message goes out at once without touching the
            // event.
            this._wsClient.Send(message);
        }

        public string JsonSerialize(Object target)
        {
            return JsonConvert.SerializeObject(target);
        }

        public Object JsonDeserialize(string json, Type type)
        {
            return JsonConvert.DeserializeObject(json, type);
        }

        public void Dispose()
        {
            this._wsClient.Close();
            if (this._wsClient != null)
            {
                this._wsClient.Dispose();
            }
        }
    }
}
