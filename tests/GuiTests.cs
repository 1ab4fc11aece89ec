using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using GalneLio;
using RalveTra;
using RalveTra.Adapter;
using RalveTra.Adapter.Server;
using RalveTra.Adapter.ViewModel;
using RalveTra.DDD;
using RalveTra.UseCase;
using RalveTra.UserControls;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The GUI's classes as GalneLio joins them: its settings, the stored configuration, the home
    /// page's view model with the real server manager.
    /// </summary>
    public class GuiTests : GalneLioTestBase
    {
        /// <summary>
        /// GalneLio's settings with another licence.
        /// </summary>
        internal class LicensedSettings : Settings
        {
            public LicensedSettings(Settings product, LicenseInfo license)
            {
                Product = product.Product;
                Server = product.Server;
                Option = product.Option;
                // Everything except the licence is taken from product.
                License = license;
            }

            public ProductInfo Product { get; }
            public ServerInfo Server { get; }
            public LicenseInfo License { get; }
            public OptionInfo Option { get; }
        }

        /// <summary>
        /// Registers GalneLio's settings in debug mode, once, for the pages that read them.
        /// </summary>
        internal static void RegisterDebugSettings()
        {
            // Any test may be the first to call this, so an InvalidOperationException from
            // Register is ignored and the call can repeat.
            try
            {
                SettingsManager.Register(new BelderelSettings(true));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void Configure(ConnectionModeType connectionMode)
        {
            var config = _repository.get();
            config.ChangeConnectionMode(connectionMode);
            _repository.Save(config);
        }

        /// <summary>
        /// A secure start trusts the product's CA machine-wide, as the product does; a test takes
        /// it back.
        /// </summary>
        internal static void UntrustTheProductsCa()
        {
            // Find is called with validOnly false, so copies that are untrusted or expired go too.
            // Find returns a new collection, so removing inside the loop does not change what is
            // iterated.
            var root = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            root.Open(OpenFlags.ReadWrite);
            foreach (var ca in root.Certificates.Find(X509FindType.FindBySubjectName, "RalveTra V2 Root CA", false))
                root.Remove(ca);
            root.Close();
        }

        [Fact]
        public void TheFirstLaunchStoresTheProductsSettingsAndTheSwitchStartsAndStopsTheServer()
        {
            var config = _repository.get();
            // IsFirstRun is set so that Execute takes the first-launch path, which stores the
            // product's settings.
            config.ChangeIsFirstRun(true);
            _repository.Save(config);
            var launched = new LaunchUseCaseImpl(_repository, new LoggerConfigurationImpl(_product), _bus).Execute(new LaunchInput(_product));
            Assert.Equal("GalneLio", launched.ProductTitle);
            config = _repository.get();
            Assert.False(config.IsFirstRun);
            Assert.Equal(ConnectionModeType.WS, config.ConnectionMode);
            Assert.Equal(new[] { "127.0.0.1" }, config.URLWhitelist);
            Assert.Equal("https://updates.example/SecutityToolVersion.xml", config.ToolXmlUrl);

            var home = HomePage(_product);
            try
            {
                home.StartServer();
                Assert.Equal(ServerStatus.Online, home.ServerStatusChanged);
                Assert.Contains("\"Message\":\"AQL/\"", Request("{\"MethodSelect\":\"HexToBase64\",\"ComUtilsPara\":{\"HexString\":\"0102FF\"}}"));

                home.StopServer();
                Assert.Equal(ServerStatus.Offline, home.ServerStatusChanged);
                // Stopping must free port 17222, and the restart below must bind it again.
                Assert.False(Listening(17222));

                home.StartServer();
                Assert.Equal(ServerStatus.Online, home.ServerStatusChanged);
                Assert.True(Listening(17222));
            }
            finally
            {
                // The server is stopped even on failure, so the port is free for the next test.
                home.StopServer();
            }
        }

        [Fact]
        public void PastTheLicencesLimitDateNothingStarts()
        {
            // 2000/01/31 is read as 31 January 2000.
            var expired = new LicensedSettings(_product, new LicenseInfo("2000/01/31", permissionList: _product.License.PermissionList));
            var home = HomePage(expired);
            home.StartServer();
            Assert.Equal(ServerStatus.Expired, home.ServerStatusChanged);
            Assert.Equal(new DateTime(2000, 1, 31), home.LimitDate);
            Assert.False(Listening(17222));

            // A LimitDate that isn't a date counts as past; only an empty one means no limit.
            var unreadable = HomePage(new LicensedSettings(_product, new LicenseInfo("31/01/2000", permissionList: _product.License.PermissionList)));
            unreadable.StartServer();
            Assert.Equal(ServerStatus.Expired, unreadable.ServerStatusChanged);
            Assert.False(Listening(17222));
        }

        [Fact]
        public void TheSecureModeMakesTheCertificatesWithDorriToAndAnswersOverTls()
        {
            Configure(ConnectionModeType.WSS);
            var home = HomePage(_product);
            var folder = Path.Combine(RalveTra.Config.GlobalConfig.ConfigFolderPath, "GalneLio", "1.0.0.0");
            try
            {
                home.StartServer();
                Assert.Equal(ServerStatus.Online, home.ServerStatusChanged);
                Assert.True(File.Exists(Path.Combine(folder, "trusted_endpoint.dat")));
                // In secure mode the plain port stays closed; TLS answers on 17240.
                Assert.False(Listening(17222));

                // The TLS handshake shows the endpoint certificate; the upgrade answers as WebSocket.
                string presented = null;
                using (var tcp = new TcpClient("127.0.0.1", 17240))
                using (var tls = new SslStream(tcp.GetStream(), false, (sender, certificate, chain, errors) => { presented = certificate.Subject; return true; }))
                {
                    tls.AuthenticateAsClient("127.0.0.1", null, System.Security.Authentication.SslProtocols.Tls12, false);
                    var upgrade = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: 127.0.0.1:17240\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
                    tls.Write(upgrade, 0, upgrade.Length);
                    var buffer = new byte[256];
                    var read = tls.Read(buffer, 0, buffer.Length);
                    // HTTP status 101 is the switch to WebSocket.
                    Assert.StartsWith("HTTP/1.1 101", Encoding.ASCII.GetString(buffer, 0, read));
                }
                Assert.Contains("CN=RalveTra V2 SSL", presented);
            }
            finally
            {
                home.StopServer();
                // The plain mode and the CA trust are put back so other tests start as before.
                Configure(ConnectionModeType.WS);
                UntrustTheProductsCa();
            }
        }

        [Fact]
        public void TheBridgeMasterStartsFromTheSettingsAndHandsOutPorts()
        {
            var config = _repository.get();
            config.ChangeServerMode(ServerModeType.BridgeMaster);
            _repository.Save(config);
            var manager = new ServerManagerImpl();
            var home = HomePage(_product, manager);
            try
            {
                home.StartServer();
                Assert.Equal(ServerStatus.Online, home.ServerStatusChanged);
                Assert.True(manager.IsRunning());
                Assert.Contains("\"Message\":\"17223,17224\"", Request("{\"MethodSelect\":\"RegisterOwner\",\"WsSessionPara\":{\"UserKey\":\"domain/user#1\"}}"));
            }
            finally
            {
                home.StopServer();
                // The normal mode is restored for the tests that follow. Stopping the page must
                // also stop the manager.
                config.ChangeServerMode(ServerModeType.Normal);
                _repository.Save(config);
            }
            Assert.False(manager.IsRunning());
        }

        [Fact]
        public void TheHomePageShowsAStatusRaisedOffItsThread()
        {
            RegisterDebugSettings();
            var config = _repository.get();
            config.ChangeAutoStartService(false);
            _repository.Save(config);
            // This flag makes any control access off the UI thread throw, so the page must bring
            // the event to its own thread.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                using (var form = new Form())
                {
                    var page = new UcMain((control, text) => { });
                    form.Controls.Add(page);
                    form.Show();
                    Application.DoEvents();
                    var posted = System.Threading.Tasks.Task.Run(() => DomainEventBusFactory.Create().Post(new RalveTra.Entity.Event.LimitDateExpired()));
                    // A blocking wait without pumping would keep an update marshalled to the UI
                    // thread from ever running.
                    while (!posted.IsCompleted)
                        Application.DoEvents();
                    // Wait rethrows any exception raised while posting.
                    posted.Wait();
                    Assert.True(page.Controls.Find("lbl_Expiration", true).Single().Visible);
                }
            }
            finally
            {
                // The flag is static and applies to the whole process, so it is reset for other
                // tests.
                Control.CheckForIllegalCrossThreadCalls = false;
                config.ChangeAutoStartService(true);
                _repository.Save(config);
            }
        }

        [Fact]
        public void DebugModeShowsEveryMenuEntry()
        {
            RegisterDebugSettings();
            using (var form = new Form())
            {
                var menu = new UcMenu();
                form.Controls.Add(menu);
                form.Show();
                Application.DoEvents();
                var buttons = menu.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<Button>().ToList();
                Assert.Equal(6, buttons.Count);
                Assert.All(buttons, b => Assert.True(b.Visible, b.Name));
            }
        }
    }
}
