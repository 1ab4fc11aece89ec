using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using AlteVia.Common;
using GalneLio;
using RalveTra;
using RalveTra.Adapter;
using RalveTra.Adapter.Server;
using RalveTra.Adapter.ViewModel;
using RalveTra.DDD;
using RalveTra.UseCase;
using RalveTra.View.Event;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The update check: the description's rules, the schedule and the API's CheckNewVersion.
    /// </summary>
    public class UpdateTests : GalneLioTestBase
    {
        private static string Description(string product, string version, RSA key, string modulus = null)
        {
            var doc = new XmlDocument();
            doc.LoadXml($"<tool><meta-info><product-name>{product}</product-name><version>{version}</version><checksum>00</checksum></meta-info><download-url>http://127.0.0.1:1/setup.exe</download-url></tool>");
            var signed = new SignedXml(doc) { SigningKey = key };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new RSAKeyValue(key));
            signed.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            if (modulus != null)
                doc.GetElementsByTagName("Modulus")[0].InnerText = modulus;
            return doc.OuterXml;
        }

        private string Check(string metaInfo) => new VersionUpdateUseCaseImpl(_product, _bus).Execute(new VersionUpdateInput(metaInfo)).ErrorMessage;

        [Fact]
        public void OnlyANewerVersionOfThisProductSignedWithItsKeyGoesOn()
        {
            var key = new RSACryptoServiceProvider(1024);
            // Another product, or text that is not XML, yields the plain "check new version"
            // message rather than an error.
            Assert.Equal(Helper.GetLocalMsg("INFO_CheckNewVersion"), Check(Description("AnotherProduct", "9.0.0.0", key)));
            Assert.Equal(Helper.GetLocalMsg("INFO_CheckNewVersion"), Check("not xml"));
            // The right product signed with any other key fails on the public key before the
            // signature is looked at.
            Assert.Equal(Helper.GetLocalMsg("ERROR_CheckNewVersion_InvalidPublicKey"), Check(Description("GalneLio", "9.0.0.0", key)));

            // This is a const field, so its value comes from GetRawConstantValue rather than
            // GetValue.
            var productModulus = (string)typeof(VersionUpdateUseCaseImpl).GetField("_xmlPublicKey", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
            // The key now matches the product's modulus, but the signature no longer verifies
            // against it.
            Assert.Equal(Helper.GetLocalMsg("ERROR_CheckNewVersion_InvalidXML"), Check(Description("GalneLio", "9.0.0.0", key, productModulus)));
        }

        [Fact]
        public void TheScheduleIsDueAtItsTimeAndHandsTheDescriptionToTheWindow()
        {
            var now = new DateTime(2026, 12, 14, 10, 0, 0);
            var config = _repository.get();
            config.ChangeAutoUpdate(AutoUpdateState.Daily);
            config.ChangeAutoUpdateDailyHour(10);
            config.ChangeAutoUpdateDailyMinute(1);
            // Daily at 10:01 seen from 10:00 is due in one minute.
            Assert.Equal(TimeSpan.FromMinutes(1), VersionCheckSchedule.NextDue(config, now));
            config.ChangeAutoUpdateDailyMinute(0);
            // At 10:00 with a due time of 10:00, the next run is a full day ahead, not zero.
            Assert.Equal(TimeSpan.FromDays(1), VersionCheckSchedule.NextDue(config, now));
            config.ChangeAutoUpdate(AutoUpdateState.EveryHour);
            config.ChangeAutoUpdateEveryHour(3);
            // Every 3 hours is due in 3 hours whatever the clock shows.
            Assert.Equal(TimeSpan.FromHours(3), VersionCheckSchedule.NextDue(config, now));
            config.ChangeAutoUpdate(AutoUpdateState.Never);
            Assert.Null(VersionCheckSchedule.NextDue(config, now));

            var description = Path.Combine(new ProgramRunner().Home, "tool.xml");
            File.WriteAllText(description, Description("AnotherProduct", "9.0.0.0", new RSACryptoServiceProvider(1024)));
            // The description URL can be a local file path.
            config.ChangeToolXmlUrl(description);
            _repository.Save(config);
            var window = new FormAutoUpdaterViewModel(_product, new VersionUpdateUseCaseImpl(_product, _bus));
            var views = ViewEventBusFactory.Create();
            Action<VersionUpdateTriggered> toWindow = e => window.VersionUpdate(e.MetaInfo);
            views.Subscribe(toWindow);
            try
            {
                // Check reads the description and posts VersionUpdateTriggered on the view bus.
                // The window then rejects the other product.
                new VersionCheckSchedule(_repository, _bus, views, null).Check();
            }
            finally
            {
                views.Unsubscribe(toWindow);
            }
            Assert.Equal(Helper.GetLocalMsg("INFO_CheckNewVersion"), window.ErrorMessage);
        }

        [Fact]
        public void APagesCheckNewVersionReachesTheWindowWhereTheListHoldsIt()
        {
            var description = Path.Combine(new ProgramRunner().Home, "tool.xml");
            File.WriteAllText(description, "<tool />");
            var config = _repository.get();
            config.ChangeToolXmlUrl(description);
            _repository.Save(config);
            var checkedInfo = new List<string>();
            Action<VersionUpdateTriggered> seen = e => checkedInfo.Add(e.MetaInfo);
            ViewEventBusFactory.Create().Subscribe(seen);
            try
            {
                // Without the CheckNewVersion permission the API answers 5 and nothing is posted.
                Assert.Equal(5, CheckNewVersion(_product));
                Assert.Empty(checkedInfo);

                var permitted = new List<string>(_product.License.PermissionList) { "CheckNewVersion" };
                Assert.Equal(0, CheckNewVersion(new GuiTests.LicensedSettings(_product, new LicenseInfo(permissionList: permitted))));
                // The description text is handed on verbatim, exactly once.
                Assert.Equal(new[] { "<tool />" }, checkedInfo);
            }
            finally
            {
                ViewEventBusFactory.Create().Unsubscribe(seen);
            }
        }

        /// <summary>
        /// This starts the server for one request and always stops it again.
        /// </summary>
        private int CheckNewVersion(Settings settings)
        {
            var home = HomePage(settings);
            home.StartServer();
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<AlteVia.JsonPara.ApiPara>(Request("{\"MethodSelect\":\"CheckNewVersion\"}")).RV;
            }
            finally
            {
                home.StopServer();
            }
        }
    }
}
