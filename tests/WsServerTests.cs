using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using AlteVia.Api;
using AlteVia.Forms;
using AlteVia.JsonPara;
using AlteVia.Server;
using AlteVia.Service;
using Newtonsoft.Json;
using Org.BouncyCastle.Cms;
using System.Net.WebSockets;
using System.Text;
using Xunit;

namespace Tests
{
    public class WsServerTests : IClassFixture<TokenFixture>, IDisposable
    {
        private readonly TokenFixture _token;
        private readonly List<IDisposable> _servers = new List<IDisposable>();

        public WsServerTests(TokenFixture token)
        {
            _token = token;
            // As the programs' own starts do before anything logs.
            FenroBex.Logger.InitLogger(Path.Combine(Path.GetTempPath(), "sectest-log"), "JalterioLog");
        }

        public void Dispose() => _servers.ForEach(s => s.Dispose());

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is released again for the server to
            // use.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private WsServer Server(int port, WsServerStartInfo startInfo, WsServerConfig.WsServerSSLCertConfig ssl = null)
        {
            var server = WsServer.CreateWsServer(ssl == null ? new WsServerConfig("WsServer", port) : new WsServerConfig("WssServer", port, ssl));
            server.StartInfo = startInfo;
            server.Start();
            _servers.Add(server);
            return server;
        }

        private static WsServerStartInfo StartInfo(params string[] permissions) => new WsServerStartInfo { PermissionList = new List<string>(permissions) };

        /// <summary>
        /// Sends one request as a page of that origin would, and returns the answer.
        /// </summary>
        internal static string Send(string url, string request, string origin = null)
        {
            using (var socket = new ClientWebSocket())
            {
                // The Origin header is set only when one is given, as a browser page would send
                // it.
                if (origin != null)
                    socket.Options.SetRequestHeader("Origin", origin);
                socket.ConnectAsync(new Uri(url), CancellationToken.None).Wait();
                socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(request)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                var answer = new MemoryStream();
                var buffer = new byte[8192];
                WebSocketReceiveResult received;
                do
                {
                    var receiving = socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    // Each frame is waited for at most 30 seconds, so a silent server fails the
                    // test instead of hanging it.
                    Assert.True(receiving.Wait(30000), "no answer");
                    received = receiving.Result;
                    answer.Write(buffer, 0, received.Count);
                } while (!received.EndOfMessage);
                return Encoding.UTF8.GetString(answer.ToArray());
            }
        }

        private static ApiPara Call(string url, ApiPara request, string origin = null)
            => JsonConvert.DeserializeObject<ApiPara>(Send(url, JsonConvert.SerializeObject(request), origin));

        private static ApiPara HexToBase64() => new ApiPara { MethodSelect = "HexToBase64", ComUtilsPara = { HexString = "0102FF" } };

        [Fact]
        public void TheServiceListensUntilStopped()
        {
            var port = FreePort();
            var service = new JalterioApiService(port, FreePort(), new WsServerStartInfo
            {
                ExecuteMode = WsServerStartInfo.ServerMode.BridgeMaster,
                PermissionList = new List<string> { "HexToBase64" }
            });
            service.Start(null);
            try
            {
                // "AQL/" is the Base64 of the bytes 01 02 FF.
                Assert.Equal("AQL/", Call($"ws://127.0.0.1:{port}", HexToBase64()).Message);
            }
            finally
            {
                service.Stop();
            }
            Assert.False(GalneLioTestBase.Listening(port));
            // After stopping, the port is closed. A second Stop on a stopped service must not
            // throw.
            service.Stop();
        }

        [Fact]
        public void SignsOverWsAndRefusesWhatTheListLacks()
        {
            var port = FreePort();
            Server(port, StartInfo("RsaSignedDataUseCn"));
            _token.Insert();
            var import = new ApiPara();
            import.ComMSCapiPara.HexPfx = Cms.Hex(File.ReadAllBytes(_token.Pfx));
            import.ComMSCapiPara.PfxPassword = TokenFixture.Pin;
            // Importing into the CAPI store lets the CN lookup find the token's key. The key and
            // certificate are deleted by issuer and serial in finally.
            Assert.Equal(0, ApiMS.StoreImportPFX(import).RV);
            try
            {
                var request = new ApiPara { MethodSelect = "RsaSignedDataUseCn" };
                request.ComMSCapiPara.CN = "Token User";
                request.ComMSCapiPara.DigestAlgId = 7;
                request.ComMSCapiPara.Data2BSignHex = "48656C6C6F";
                var answer = Call($"ws://127.0.0.1:{port}", request);
                Assert.False(answer.IsError, answer.Message);
                // Every signer in the returned CMS must verify against the token certificate.
                var signed = new CmsSignedData(Cms.Bytes(answer.Message));
                foreach (SignerInformation signer in signed.GetSignerInfos().GetSigners())
                    Assert.True(signer.Verify(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(_token.Certificate.RawData)));
            }
            finally
            {
                var delete = new ApiPara();
                delete.ComMSCapiPara.HexIssuerDER = Cms.Hex(_token.Certificate.IssuerName.RawData);
                delete.ComMSCapiPara.HexCertSN = _token.Certificate.SerialNumber;
                ApiMS.DeleteKeyAndCertCAPI(delete);
                TokenFixture.Remove();
            }

            // The list holds only RsaSignedDataUseCn, so HexToBase64 is refused with 5. Text that
            // is not JSON gives 13.
            Assert.Equal(5, Call($"ws://127.0.0.1:{port}", HexToBase64()).RV);
            Assert.Equal(13, JsonConvert.DeserializeObject<ApiPara>(Send($"ws://127.0.0.1:{port}", "{not json")).RV);
        }


        [Fact]
        public void AnOriginOffTheWhiteListIsAskedAbout()
        {
            var port = FreePort();
            var startInfo = StartInfo("HexToBase64");
            startInfo.IpFilter = true;
            startInfo.IpWhiteList = "http://listed.example,127.0.0.1";
            Server(port, startInfo);
            var url = $"ws://127.0.0.1:{port}";

            Assert.Equal("AQL/", Call(url, HexToBase64(), "http://listed.example").Message);
            Assert.Equal("AQL/", Call(url, HexToBase64(), "http://127.0.0.1:8080").Message);

            // Cancelling the dialog refuses the origin with RV 5.
            var deny = Dialogs.Answer<FormWhiteList>(form => form.DialogResult = DialogResult.Cancel);
            Assert.Equal(5, Call(url, HexToBase64(), "http://other.example").RV);
            deny.Wait();
        }

        [Fact]
        public void TheMasterHandsRequestsToTheSlaveRegisteredLast()
        {
            var port = FreePort();
            var master = StartInfo("HexToBase64");
            master.ExecuteMode = WsServerStartInfo.ServerMode.BridgeMaster;
            Server(port, master);
            var url = $"ws://127.0.0.1:{port}";

            // Before any slave is registered, the master answers itself.
            Assert.Equal("AQL/", Call(url, HexToBase64()).Message);
            var register = new ApiPara { MethodSelect = "RegisterOwner", WsSessionPara = { UserKey = "domain/user#1" } };
            // RegisterOwner answers with the next two ports. For example, 50000 gives
            // "50001,50002".
            Assert.Equal($"{port + 1},{port + 2}", Call(url, register).Message);

            // The slave is started at the first of those ports after registration, and from then
            // on the master hands HexToBase64 to it.
            var slave = Server(port + 1, StartInfo("HexToBase64"));
            var slaveMethods = new List<string>();
            slave.ServerWorkingStart += method => slaveMethods.Add(method);
            Assert.Equal("AQL/", Call(url, HexToBase64()).Message);
            Assert.Equal(new[] { "HexToBase64" }, slaveMethods);
        }

        [Fact]
        public void TheRelayClientSendsAgainAndRecoversFromAFailedOpen()
        {
            var port = FreePort();
            var answers = new System.Collections.Concurrent.BlockingCollection<string>();
            using (var client = new AlteVia.Client.WsClient($"ws://127.0.0.1:{port}"))
            {
                client.MessageReceived += (sender, message, session) => answers.Add(message);
                var request = JsonConvert.SerializeObject(HexToBase64());
                // Sending before anything listens throws. The same client must then succeed once
                // the server is up.
                Assert.ThrowsAny<Exception>(() => client.Send(request));

                Server(port, StartInfo("HexToBase64"));
                client.Send(request);
                client.Send(request);
                for (var i = 0; i < 2; i++)
                {
                    // Each of the two answers is waited for at most 10 seconds.
                    Assert.True(answers.TryTake(out var answer, 10000), "no answer");
                    Assert.Contains("\"Message\":\"AQL/\"", answer);
                }
            }
        }
    }
}
