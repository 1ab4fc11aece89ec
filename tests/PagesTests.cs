using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AlteVia.Common;
using AlteVia.Forms;
using GalneLio;
using RalveTra;
using RalveTra.Adapter;
using RalveTra.Adapter.Server;
using RalveTra.Adapter.ViewModel;
using RalveTra.DDD;
using RalveTra.Entity.Event;
using RalveTra.UseCase;
using RalveTra.UserControls;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The pages below the home page, through their view models and use cases as GalneLio joins them.
    /// </summary>
    public class PagesTests : GalneLioTestBase, IClassFixture<TokenFixture>
    {
        private readonly TokenFixture _token;

        public PagesTests(TokenFixture token)
        {
            _token = token;
        }

        /// <summary>
        /// Each call gives a new page that reads the stored config afresh.
        /// </summary>
        private UcSettingsViewModel SettingsPage() => new UcSettingsViewModel(_product, new GetSystemConfigUseCaseImpl(_repository), new UpdateSystemConfigUseCaseImpl(_repository, _bus));

        /// <summary>
        /// This collects the text of the control and of all its descendants, depth first.
        /// </summary>
        private static IEnumerable<string> Texts(Control control) => new[] { control.Text }.Concat(control.Controls.Cast<Control>().SelectMany(Texts));

        [Fact]
        public void SavedSettingsAreStoredAndTakeEffect()
        {
            // The window is built so that a saved InSystemTrayWhenClosed reaches it over the bus,
            // which is checked further down.
            var window = new FormMainViewModel(_product, new LaunchUseCaseImpl(_repository, new LoggerConfigurationImpl(_product), _bus), _bus);
            var home = HomePage(_product);
            var starts = 0;
            // This counts ServerStarted events on the shared bus. It is unsubscribed in finally so
            // later tests do not keep counting.
            Action<ServerStarted> started = e => starts++;
            _bus.Subscribe(started);
            try
            {
                home.StartServer();
                var page = SettingsPage();
                page.IsDefaultLanguage = false;
                page.Language = LanguageType.ZH_TW;
                page.InSystemTrayWhenClosed = !page.InSystemTrayWhenClosed;
                page.ServerMode = ServerModeType.Normal;
                page.AutoUpdate = AutoUpdateState.Daily;
                page.AutoUpdateDailyHour = 9;
                page.AutoUpdateDailyMinute = 30;
                page.ConnectionMode = ConnectionModeType.WSS;
                page.ConnectionMode = ConnectionModeType.WS;
                page.AutoStartService = false;
                page.Save();

                // A new repository reads what reached storage rather than the object this page
                // holds.
                var stored = new GetSystemConfigUseCaseImpl(new SystemConfigRepositoryImpl()).Execute(new GetSystemConfigInput());
                Assert.Equal(LanguageType.ZH_TW, stored.Language);
                Assert.False(stored.IsDefaultLanguage);
                Assert.Equal(AutoUpdateState.Daily, stored.AutoUpdate);
                Assert.Equal(9, stored.AutoUpdateDailyHour);
                Assert.Equal(30, stored.AutoUpdateDailyMinute);
                Assert.False(stored.AutoStartService);
                Assert.Equal("zh-TW", Helper.ServerLanguage.Name);
                Assert.Equal(page.InSystemTrayWhenClosed, window.InSystemTrayWhenClosed);

                // A server setting restarts the running server with it, and the home page tells so.
                var told = 0;
                home.PropertyChanged += (sender, e) => told += e.PropertyName == nameof(home.ServerStatusChanged) ? 1 : 0;
                page = SettingsPage();
                page.ServerMode = ServerModeType.BridgeSlave;
                page.ServerMode = ServerModeType.Normal;
                page.ConnectionMode = ConnectionModeType.Both;
                page.Save();
                // One start comes from StartServer at the top and one from this save. The first
                // save and the mode that was set and then set back add none, so the count is 2.
                Assert.Equal(2, starts);
                Assert.Equal(1, told);
                Assert.Equal(ConnectionModeType.Both, home.ConnectionMode);
                Assert.True(Listening(17240));
            }
            finally
            {
                _bus.Unsubscribe(started);
                home.StopServer();
                GuiTests.UntrustTheProductsCa();
                var page = SettingsPage();
                page.IsDefaultLanguage = true;
                page.ConnectionMode = ConnectionModeType.WS;
                page.AutoStartService = true;
                page.Save();
            }
        }

        [Fact]
        public void ResettingTheStoredSettingsBringsBackTheirDefaults()
        {
            var stored = _repository.get();
            var tool = RalveTra.Config.ToolSettings.Default;
            // The changed URL is saved first, so the Reset below has something to undo. The stored
            // config is put back in finally.
            tool.Setting_ToolXmlUrl = "http://changed.example/tool.xml";
            tool.Save();
            var property = tool.Properties[nameof(tool.Setting_ToolXmlUrl)];
            try
            {
                ((System.Configuration.IApplicationSettingsProvider)property.Provider).Reset(tool.Context);
                // The provider in use, and one that reads the file anew.
                foreach (var provider in new[] { property.Provider, new RalveTra.Config.JalterioSettingsProvider() })
                    Assert.Equal("", provider.GetPropertyValues(tool.Context, new System.Configuration.SettingsPropertyCollection { property })[property.Name].SerializedValue);
            }
            finally
            {
                _repository.Save(stored);
            }
        }

        [Fact]
        public void StartWithTheSystemRunsCyviTro()
        {
            // Under Mono the CurrentUser registry is a folder tree under ~/.mono/registry. The Run
            // key folder is made here so a value can be written there, and values.xml holds its
            // values.
            var run = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono", "registry", "CurrentUser", "software", "microsoft", "windows", "currentversion", "run");
            Directory.CreateDirectory(run);
            new FormMainViewModel(_product, new LaunchUseCaseImpl(_repository, new LoggerConfigurationImpl(_product), _bus), _bus);
            string RunValue() => (string)XDocument.Load(Path.Combine(run, "values.xml")).Root.Elements("value").Single(v => (string)v.Attribute("name") == "GalneLio");

            var page = SettingsPage();
            page.AutoStart = AutoStartState.Always;
            page.Save();
            // The trailing slash of the base directory is dropped. For example, "/app/bin/" gives
            // "\"/app/bin/GalneLio.exe\"".
            Assert.Equal("\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'), "GalneLio") + ".exe\"", RunValue());

            page.AutoStart = AutoStartState.Never;
            page.Save();
            // Never keeps the value but empties it. Single would throw if the value were gone.
            Assert.Equal("", RunValue());
        }

        [Fact]
        public void TheWhiteListTakesUrlsOnlyAndTheServersPromptAddsToIt()
        {
            var page = new UcIPWhiteListViewModel(_repository, _bus);
            Assert.False(page.Add("not a url"));
            Assert.True(page.Add("http://pages.example/"));
            Assert.Contains("http://pages.example", _repository.get().URLWhitelist);
            page.Remove("http://pages.example");
            Assert.DoesNotContain("http://pages.example", _repository.get().URLWhitelist);

            // Filtering on makes the server ask about unknown origins. It is turned off again in
            // finally.
            page.SetFilter(true);
            var home = HomePage(_product);
            try
            {
                home.StartServer();
                var always = Dialogs.Answer<FormWhiteList>(form => form.DialogResult = DialogResult.OK);
                // A page's origin is asked about.
                Assert.Contains("\"RV\":0,", WsServerTests.Send("ws://127.0.0.1:17222", "{\"MethodSelect\":\"HexToBase64\",\"ComUtilsPara\":{\"HexString\":\"00\"}}", "http://asked.example"));
                // This waits until the dialog has really been shown and answered before the list
                // is checked.
                always.Wait();
                Assert.Contains("http://asked.example", _repository.get().URLWhitelist);
            }
            finally
            {
                home.StopServer();
                page.SetFilter(false);
            }
        }

        [Fact]
        public void TheSystemLogShowsTheServersLinesWhilePrinting()
        {
            var log = new UcSysLogViewModel(_product, _bus);
            _bus.PostAll(new RalveTra.Entity.SystemLog("not printed"));
            // While IsPrintDebugLog is off, log lines are not kept.
            Assert.Empty(log.Logs);

            log.IsPrintDebugLog = true;
            var home = HomePage(_product);
            try
            {
                home.StartServer();
                Request("{\"MethodSelect\":\"HexToBase64\",\"ComUtilsPara\":{\"HexString\":\"00\"}}");
            }
            finally
            {
                home.StopServer();
            }
            Assert.Contains(log.Logs, line => line.EndsWith("HexToBase64"));
            log.ClearLogs();
            Assert.Empty(log.Logs);
        }

        [Fact]
        public void TheCardReaderShowsTheTokenOrNoReader()
        {
            var page = new UcCardReader(_product.License);
            // The token is removed first so Read sees neither a reader nor a token. This class
            // does not insert it, so it is inserted below and removed in finally.
            TokenFixture.Remove();
            page.Read();
            Assert.Contains(Texts(page), t => t.StartsWith("No smart card readers"));
            Assert.Contains(Texts(page), t => t.StartsWith("No token (0xE0)"));

            _token.Insert();
            try
            {
                page.Read();
                Assert.Contains(Texts(page), t => t.Contains("card present: Token User"));
                // The shown serial may lack leading zeros, so they are trimmed before the
                // comparison.
                Assert.Contains(Texts(page), t => t.Contains("Token: Token User") && t.Contains(_token.Certificate.SerialNumber.TrimStart('0')));
            }
            finally
            {
                TokenFixture.Remove();
            }
        }

        [Fact]
        public void AboutShowsTheProduct()
        {
            var texts = Texts(new UcAbout(_product.Product)).ToList();
            Assert.Contains("GalneLio", texts);
            Assert.Contains("Version 1.0.0.0", texts);
            Assert.Contains("Jalterio", texts);
            Assert.Contains(texts, t => t.StartsWith("Copyright"));
            Assert.Contains(texts, t => t.Contains("BELDEREL"));
        }
    }
}
