using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using AlteVia.Api;
using AlteVia.Client;
using AlteVia.Common;
using AlteVia.Forms;
using AlteVia.JsonPara;
using FenroBex;
using Newtonsoft.Json;
using SuperSocket.WebSocket;

namespace AlteVia.Server
{
    /// <summary>
    /// The WebSocket API on 127.0.0.1: each text frame is an ApiPara naming its method in
    /// MethodSelect, and the answer is that ApiPara.
    /// </summary>
    public class WsServer : IDisposable
    {
        private const int ERROR_INVALID_FUNCTION = 1, ERROR_ACCESS_DENIED = 5, ERROR_INVALID_DATA = 13, ERROR_BAD_ARGUMENTS = 160;

        private static readonly Type[] ApiTypes = { typeof(ApiMS), typeof(ApiP11), typeof(ApiSAC.EToken), typeof(ApiMicroSD), typeof(ApiBouncyCastle) };

        private readonly WsServerConfig _config;
        private readonly object _requestLock = new object();
        private readonly Dictionary<string, string> _owners = new Dictionary<string, string>();
        private WebSocketServer _server;
        private int _lastOwnerWsPort;

        private WsServer(WsServerConfig config)
        {
            _config = config;
        }

        public static WsServer CreateWsServer(WsServerConfig config) => new WsServer(config);

        public WsServerStartInfo StartInfo { get; set; }

        /// <summary>
        /// Each event carries one text: the method's name around a request, a log line, the new
        /// comma-separated white list, the update description.
        /// </summary>
        public event Action<string> ServerWorkingStart;
        public event Action<string> ServerWorkingEnd;
        public event Action<string> EventMessageReceived;
        public event Action<string> IpWhiteListChanged;
        public event Action<string> AutoUpdateChecked;

        /// <summary>
        /// Listens on the configured port; throws when it can't.
        /// </summary>
        public void Start()
        {
            Stop();
            var server = new WebSocketServer();
            server.Setup(_config.Port, _config.SSLCertConfig?.FilePath, _config.SSLCertConfig?.Password);
            server.NewMessageReceived += OnMessage;
            server.Start();
            _server = server;
        }

        public void Stop()
        {
            _server?.Stop();
            _server = null;
        }

        public void Dispose() => Stop();

        private void OnMessage(WebSocketSession session, string message)
        {
            ApiPara para;
            try
            {
                para = JsonConvert.DeserializeObject<ApiPara>(message) ?? throw new JsonException("Empty request.");
            }
            catch (JsonException)
            {
                session.Send(JsonConvert.SerializeObject(Refuse(new ApiPara(), ERROR_INVALID_DATA)));
                return;
            }

            para.ServerStartInfo = StartInfo;
            EventMessageReceived?.Invoke($"{DateTime.Now:yyyy/MM/dd HH:mm:ss} {_config.Name} {session.Origin} {para.MethodSelect}");
            lock (_requestLock)
            {
                var isMaster = StartInfo.ExecuteMode == WsServerStartInfo.ServerMode.BridgeMaster;
                if (isMaster && para.MethodSelect == "RegisterOwner")
                    para = RegisterOwner(para);
                else if (!StartInfo.PermissionList.Contains(para.MethodSelect) || !IsAllowed(session.Origin))
                    para = Refuse(para, ERROR_ACCESS_DENIED);
                else if (isMaster && _lastOwnerWsPort != 0 && Relay(session, message))
                    return;
                else
                    para = Run(para);
            }
            session.Send(JsonConvert.SerializeObject(para));
        }

        private static ApiPara Refuse(ApiPara para, int code)
        {
            para.IsError = true;
            para.RV = code;
            para.Message = ApiCommon.GetWinErrorMsg(code);
            return para;
        }

        /// <summary>
        /// Pages must come from an origin on the white list when the filter is on; a page that
        /// isn't asks the user, and where no one can be asked it is refused. Other programs send
        /// no origin, or their ws:// address, and are not filtered.
        /// </summary>
        private bool IsAllowed(string origin)
        {
            if (!StartInfo.IpFilter || string.IsNullOrEmpty(origin) || origin.StartsWith("ws", StringComparison.OrdinalIgnoreCase))
                return true;
            // An entry is an origin, or a host (an address) that any of its origins may use.
            var whiteList = StartInfo.IpWhiteList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()).ToList();
            var host = Uri.TryCreate(origin, UriKind.Absolute, out var uri) ? uri.Host : origin;
            if (whiteList.Any(u => string.Equals(u.TrimEnd('/'), u.Contains("://") ? origin.TrimEnd('/') : host, StringComparison.OrdinalIgnoreCase)))
                return true;

            var choice = WhiteListChoice.Deny;
            var prompt = new Thread(() =>
            {
                try
                {
                    using (var form = new FormWhiteList(StartInfo.Product.ProductAuthirizedDescription, origin) { DialogTopMost = true })
                    {
                        form.ShowDialog();
                        choice = form.Choice;
                    }
                }
                catch (Exception e)
                {
                    Logger.Printer("The white-list prompt could not be shown.", e, typeof(WsServer), nameof(IsAllowed)).ToWarn();
                }
            });
            prompt.SetApartmentState(ApartmentState.STA);
            prompt.Start();
            prompt.Join();

            if (choice == WhiteListChoice.AlwaysAllowed)
            {
                whiteList.Add(origin);
                StartInfo.IpWhiteList = string.Join(",", whiteList);
                IpWhiteListChanged?.Invoke(StartInfo.IpWhiteList);
            }
            return choice != WhiteListChoice.Deny;
        }

        /// <summary>
        /// Gives a bridge slave, by its UserKey, a ws and a wss port after the master's own,
        /// answered as "ws,wss"; later requests go to the slave registered last.
        /// </summary>
        private ApiPara RegisterOwner(ApiPara para)
        {
            var userKey = para.WsSessionPara?.UserKey;
            if (string.IsNullOrEmpty(userKey))
                return Refuse(para, ERROR_BAD_ARGUMENTS);
            if (!_owners.TryGetValue(userKey, out var ports))
            {
                var index = _owners.Count + 1;
                ports = $"{_config.Port + 2 * index - 1},{_config.Port + 2 * index}";
                _owners.Add(userKey, ports);
            }
            _lastOwnerWsPort = int.Parse(ports.Split(',')[0]);
            para.Message = ports;
            return para;
        }

        /// <summary>
        /// Sends the request to the slave and its answer back to the session; false when the
        /// slave can't be reached, and the master answers itself.
        /// </summary>
        private bool Relay(WebSocketSession session, string message)
        {
            var client = new WsClient($"ws://127.0.0.1:{_lastOwnerWsPort}", session);
            client.MessageReceived += (sender, reply, origin) =>
            {
                ((WebSocketSession)origin).Send(reply);
                client.Dispose();
            };
            try
            {
                client.Send(message);
                return true;
            }
            catch (Exception e)
            {
                Logger.Printer($"Failed to relay to the slave on {_lastOwnerWsPort}.", e, typeof(WsServer), nameof(Relay)).ToWarn();
                return false;
            }
        }

        private ApiPara Run(ApiPara para)
        {
            var name = para.MethodSelect;
            var method = ApiTypes
                .Select(t => t.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(ApiPara) }, null))
                .FirstOrDefault(m => m != null && !m.IsPrivate && m.ReturnType == typeof(ApiPara));
            if (method == null && name != nameof(CheckNewVersion))
                return Refuse(para, ERROR_INVALID_FUNCTION);

            ServerWorkingStart?.Invoke(name);
            try
            {
                return method == null ? CheckNewVersion(para) : (ApiPara)method.Invoke(null, new object[] { para });
            }
            catch (Exception e)
            {
                Logger.Printer($"{name} failed.", e, typeof(WsServer), nameof(Run)).ToError();
                return Refuse(para, ERROR_INVALID_DATA);
            }
            finally
            {
                ServerWorkingEnd?.Invoke(name);
            }
        }

        /// <summary>
        /// Reads the update description AutoUpdateXML names (a URL or a file) and hands it to
        /// AutoUpdateChecked.
        /// </summary>
        private ApiPara CheckNewVersion(ApiPara para)
        {
            using (var web = new WebClient { Encoding = Encoding.UTF8 })
                AutoUpdateChecked?.Invoke(web.DownloadString(StartInfo.AutoUpdateXML));
            para.Message = Helper.GetLocalMsg("EXE_Success");
            return para;
        }
    }
}
