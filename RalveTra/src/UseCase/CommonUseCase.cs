/*
 * Holds the launch and version-update use cases, plus the plain value types they read and return.
 * LaunchUseCaseImpl requires an initialized logger and loads the stored system config. On first
 * run it seeds that config from the license and option values in Settings, then saves it and
 * passes it to the domain event bus. VersionUpdateUseCaseImpl takes a downloaded XML string and
 * runs it through a fixed chain of checks: product name, embedded RSA modulus, enveloped
 * signature, download URLs and version order. The first check that fails ends the call with a
 * localized message. Each use case has a parameterless constructor that wires default dependencies
 * and a second constructor that accepts them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using FenroBex;
using RalveTra.Adapter;
using RalveTra.DDD;
using RalveTra.Entity;
using RalveTra.Utils;
using I18nUtils = AlteVia.Common.Helper;

namespace RalveTra.UseCase
{
    #region ServerUseCase
    /// <summary>
    /// Immutable holder of the two ports named ws and wss; an omitted argument falls back to the
    /// default in the constructor signature.
    /// </summary>
    public class ServerInfo
    {
        public ServerInfo(int wsPort = 17022, int wssPort = 17040)
        {
            WsPort = wsPort;
            WssPort = wssPort;
        }

        public int WsPort { get; }
        public int WssPort { get; }
    }
    #endregion

    #region LaunchUseCase
    /// <summary>
    /// Immutable license options; every Show flag defaults to true, every Hide flag to false, and
    /// the whitelist string to the single loopback address.
    /// </summary>
    public class LicenseInfo
    {
        public LicenseInfo(string limitDate = "",
                           string urlWhitelist = "127.0.0.1",
                           bool showCardReaderPage = true,
                           bool showGCATabInCardReaderPage = true,
                           bool showETokenTabInCardReaderPage = true,
                           bool showSettingTabPage = true,
                           bool showSetting1TabInSettingPage = true,
                           bool showSetting2TabInSettingPage = true,
                           bool showAboutPage = true,
                           bool showURLWhitelistPage = true,
                           bool showSysLogPage = true,
                           bool hideLangEN = false,
                           bool hideLangTW = false,
                           bool hideLangCN = false,
                           bool usePreVerSettings = true,
                           List<string> permissionList = null)
        {
            LimitDate = limitDate;
            URLWhitelist = urlWhitelist;
            ShowCardReaderPage = showCardReaderPage;
            ShowGCATabInCardReaderPage = showGCATabInCardReaderPage;
            ShowETokenTabInCardReaderPage = showETokenTabInCardReaderPage;
            ShowSettingTabPage = showSettingTabPage;
            ShowSetting1TabInSettingPage = showSetting1TabInSettingPage;
            ShowSetting2TabInSettingPage = showSetting2TabInSettingPage;
            ShowAboutPage = showAboutPage;
            ShowURLWhitelistPage = showURLWhitelistPage;
            ShowSysLogPage = showSysLogPage;
            HideLangEN = hideLangEN;
            HideLangTW = hideLangTW;
            HideLangCN = hideLangCN;
            UsePreVerSettings = usePreVerSettings;
            // A null permission list becomes an empty list, so PermissionList is never null.
            PermissionList = permissionList ?? new List<string>();
        }

        public string LimitDate { get; }
        public string URLWhitelist { get; }
        public bool ShowCardReaderPage { get; }
        public bool ShowGCATabInCardReaderPage { get; }
        public bool ShowETokenTabInCardReaderPage { get; }
        public bool ShowSettingTabPage { get; }
        public bool ShowSetting1TabInSettingPage { get; }
        public bool ShowSetting2TabInSettingPage { get; }
        public bool ShowAboutPage { get; }
        public bool ShowURLWhitelistPage { get; }
        public bool ShowSysLogPage { get; }
        public bool HideLangEN { get; }
        public bool HideLangTW { get; }
        public bool HideLangCN { get; }
        public bool UsePreVerSettings { get; }
        public List<string> PermissionList { get; }
    }

    /// <summary>
    /// Immutable option values; ConnectionMode is kept as a raw int here and only becomes an enum
    /// where FirstSetting casts it.
    /// </summary>
    public class OptionInfo
    {
        public OptionInfo(int connectionMode = 2,
                          string toolXmlUrl = "http://update-server.example:90/SecurityTool/GENERAL/ToolVersion.xml",
                          bool inSystemTrayWhenClosed = true,
                          bool isDebugMode = false)
        {
            ConnectionMode = connectionMode;
            ToolXmlUrl = toolXmlUrl;
            InSystemTrayWhenClosed = inSystemTrayWhenClosed;
            IsDebugMode = isDebugMode;
        }

        public int ConnectionMode { get; }
        public string ToolXmlUrl { get; }
        public bool InSystemTrayWhenClosed { get; }
        public bool IsDebugMode { get; }
    }

    public class LaunchInput
    {
        public LaunchInput(Settings settings)
        {
            this.Settings = settings;
        }

        public Settings Settings { get; }
    }

    /// <summary>
    /// Result of a launch; because the constructor is internal, only this assembly can build one,
    /// and its isNarrowNotify argument fills InSystemTrayWhenClosed.
    /// </summary>
    public class LaunchOutput
    {
        internal LaunchOutput(string productTitle,
                              bool isNarrowNotify,
                              LanguageType language,
                              bool isDefaultLanguage,
                              ServerModeType serverMode,
                              bool showIPWhitelistPage)
        {
            ProductTitle = productTitle;
            InSystemTrayWhenClosed = isNarrowNotify;
            Language = language;
            IsDefaultLanguage = isDefaultLanguage;
            ServerMode = serverMode;
            ShowIPWhitelistPage = showIPWhitelistPage;
        }

        public string ProductTitle { get; }
        public bool InSystemTrayWhenClosed { get; }
        public LanguageType Language { get; }
        public bool IsDefaultLanguage { get; }
        public ServerModeType ServerMode { get; }
        public bool ShowIPWhitelistPage { get; }
    }

    /// <summary>
    /// Prepares the stored system config at startup. The repository holds the config state, and
    /// FirstSetting re-reads it rather than reusing the instance Execute already loaded.
    /// </summary>
    public class LaunchUseCaseImpl : LaunchUseCase, UseCase<LaunchInput, LaunchOutput>
    {
        private readonly SystemConfigRepository _systemConfigRepository;
        private readonly LoggerConfiguration _loggerConfiguration;
        private readonly DomainEventBus _domainEventBus;

        /// <summary>
        /// Wires the default repository, the logger configuration and a bus from
        /// DomainEventBusFactory; the other constructor lets callers pass substitutes.
        /// </summary>
        public LaunchUseCaseImpl() : this(
            new SystemConfigRepositoryImpl(),
            new LoggerConfigurationImpl(),
            DomainEventBusFactory.Create()
        )
        {
        }

        public LaunchUseCaseImpl(SystemConfigRepository systemConfigRepository,
                                 LoggerConfiguration loggerConfiguration,
                                 DomainEventBus domainEventBus)
        {
            _systemConfigRepository = systemConfigRepository;
            _loggerConfiguration = loggerConfiguration;
            _domainEventBus = domainEventBus;
        }

        public LaunchOutput Execute(LaunchInput input)
        {
            Settings settings = input.Settings;

            // The logger is checked before anything else, so when it is not ready no config is
            // read or written and the caller gets an InvalidOperationException.
            if (!_loggerConfiguration.IsInitialized())
            {
                throw new InvalidOperationException("Logger configuration is not initialized.");
            }

            SystemConfig systemConfig = _systemConfigRepository.get();
            // On first run the OS and product version are logged and the loaded config is replaced
            // by one seeded from settings; FirstSetting clears IsFirstRun, so the saved config
            // skips this block next time.
            if (systemConfig.IsFirstRun)
            {
                RecordSystemVersion(settings.Product.Title, settings.Product.Version);
                systemConfig = FirstSetting(settings);
            }
            // The config is saved on every launch, first run or not, and the save happens before
            // the bus receives the config.
            _systemConfigRepository.Save(systemConfig);

            _domainEventBus.PostAll(systemConfig);

            // ShowIPWhitelistPage comes from the license settings, not from the stored config; the
            // other flags come from the config just saved.
            return new LaunchOutput(
                productTitle: settings.Product.Title,
                isNarrowNotify: systemConfig.InSystemTrayWhenClosed,
                language: systemConfig.Language,
                isDefaultLanguage: systemConfig.IsDefaultLanguage,
                serverMode: systemConfig.ServerMode,
                showIPWhitelistPage: settings.License.ShowURLWhitelistPage
            );
        }

        /// <summary>
        /// Builds the first-run config in one of two ways, chosen by UsePreVerSettings; both paths
        /// end by setting IsFirstRun to false.
        /// </summary>
        private SystemConfig FirstSetting(Settings settings)
        {
            List<string> domainWhiteListInSetting = string.IsNullOrEmpty(settings.License.URLWhitelist)
                ? new List<string>()
                : settings.License.URLWhitelist.Split(',').ToList();

            // Upgrade path: the repository's Upgrade runs first, and the config is then re-read so
            // the later steps work on the upgraded values.
            if (settings.License.UsePreVerSettings)
            {
                _systemConfigRepository.Upgrade();
                SystemConfig upgradeSystemConfig = _systemConfigRepository.get();
                List<string> domainWhiteListInApp = upgradeSystemConfig.URLWhitelist;
                // License entries go first, then the stored ones, with no de-duplication: license
                // ["a"] and stored ["a","b"] give ["a","a","b"]. An empty license list leaves the
                // stored whitelist untouched.
                if (domainWhiteListInSetting.Count > 0)
                {
                    List<string> domainWhiteListFinal = new List<string>();
                    domainWhiteListFinal.AddRange(domainWhiteListInSetting);
                    domainWhiteListFinal.AddRange(domainWhiteListInApp);
                    upgradeSystemConfig.ChangeURLWhitelist(domainWhiteListFinal);
                }
                upgradeSystemConfig.ChangeIsFirstRun(false);
                return upgradeSystemConfig;
            }
            else
            {
                // Fresh path: every listed field is overwritten from settings, including the
                // whitelist, even when the license list is empty.
                SystemConfig newSystemConfig = _systemConfigRepository.get();
                newSystemConfig.ChangeURLWhitelist(domainWhiteListInSetting);
                // URL filtering is switched on exactly when the license shows the whitelist page.
                newSystemConfig.ChangeURLFilterEnabled(settings.License.ShowURLWhitelistPage);
                // Plain int-to-enum cast; a number with no matching ConnectionModeType member is
                // stored as that raw value.
                newSystemConfig.ChangeConnectionMode((ConnectionModeType)settings.Option.ConnectionMode);
                newSystemConfig.ChangeToolXmlUrl(settings.Option.ToolXmlUrl);
                newSystemConfig.ChangeInSystemTrayWhenClosed(settings.Option.InSystemTrayWhenClosed);
                newSystemConfig.ChangeIsFirstRun(false);
                return newSystemConfig;
            }
        }

        /// <summary>
        /// Writes one info log line of the form "&lt;OS version&gt;,&lt;title&gt; &lt;version&gt;".
        /// </summary>
        private void RecordSystemVersion(string productTitle, string productVersion)
        {
            string functionName = "Lanuch";
            Logger.Printer(Environment.OSVersion.ToString() + "," + productTitle + " " + productVersion, this.GetType(), functionName).ToInfo();
        }
    }

    #endregion

    #region VersionUpdaterUseCase
    public class VersionUpdateInput
    {
        public VersionUpdateInput(string metaInfo)
        {
            MetaInfo = metaInfo;
        }

        public string MetaInfo { get; }
    }

    /// <summary>
    /// Either an error result, where only ErrorMessage is set, or an update result, where
    /// ErrorMessage stays null and the four update fields are set; callers can tell the two apart
    /// by which side is null.
    /// </summary>
    public class VersionUpdateOutput
    {
        public VersionUpdateOutput(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public VersionUpdateOutput(string version,
                                   List<string> downloadUrls,
                                   string checkSum,
                                   string fileName)
        {
            Version = version;
            DownloadUrls = downloadUrls;
            CheckSum = checkSum;
            FileName = fileName;
        }

        public string ErrorMessage { get; }
        public string Version { get; }
        public List<string> DownloadUrls { get; }
        public string CheckSum { get; }
        public string FileName { get; }
    }

    /// <summary>
    /// Decides whether a version XML offers a newer, correctly signed build of the running product.
    /// </summary>
    internal class VersionUpdateUseCaseImpl : VersionUpdateUseCase, UseCase<VersionUpdateInput, VersionUpdateOutput>
    {
        /// <summary>
        /// Base64 text with two uses: it is the exact Modulus string the XML must carry, and, once
        /// decoded, it is the modulus of the key used to verify the signature.
        /// </summary>
        private const string _xmlPublicKey = "l97hgUmTWlYp2lck31pv8XQ0LeWX8CpY48yuBq3B2IA/kgPWyQat45H/xGX31iLLSEemxXVN59hdYT/fcpLsXAdNuozZPnpdz40vqoaqGs7tSGnr2r8HGjt76XGYqs3F2UgW/B7O8NGKUGjkMJzWpyZP1NKMBXXjfM7apfNPt30VMHexRsaUYSuKb4RLh+WnEFgjMTN+xfJ4pd1MwlRfFbcDtsIkMIp/UORz4aq1nmWuXCwHebJN5tz/q/uMKJ/qIiwPmRS0VMHunrjaY2/UyuKkGjWvTK9v/592lt7tzQhiV89pQzUwChNBbTnoir1w+ul0Yipl7fNGAxgfeqCqjw==";

        private readonly Settings _settings;
        private readonly DomainEventBus _domainEventBus;

        public VersionUpdateUseCaseImpl() : this(
            SettingsManager.Resolve(),
            DomainEventBusFactory.Create()
        )
        {
        }

        public VersionUpdateUseCaseImpl(Settings settings, DomainEventBus domainEventBus)
        {
            _settings = settings;
            _domainEventBus = domainEventBus;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure returns an error output. Most
        /// failures reuse the INFO_CheckNewVersion message; only the public-key and signature
        /// checks have their own ERROR_ messages.
        /// </summary>
        public VersionUpdateOutput Execute(VersionUpdateInput input)
        {
            string metaInfo = input.MetaInfo;
            if (string.IsNullOrEmpty(metaInfo))
            {
                return new VersionUpdateOutput(I18nUtils.GetLocalMsg("INFO_CheckNewVersion"));
            }

            // The text is parsed twice: here into an XDocument for reading fields, and again
            // inside VerifyXmlFile into an XmlDocument for SignedXml.
            XDocument xdoc = null;
            try
            {
                xdoc = XDocument.Parse(metaInfo);
            }
            catch (Exception ex)
            {
                Logger.Printer("Failed to parse xml file", ex, typeof(VersionUpdateUseCaseImpl), "Execute").ToError();
                return new VersionUpdateOutput(I18nUtils.GetLocalMsg("INFO_CheckNewVersion"));
            }

            string productName = GetProductName(xdoc);
            // The product name must equal the running product's title exactly, case included.
            if (string.IsNullOrEmpty(productName) || productName != _settings.Product.Title)
            {
                return new VersionUpdateOutput(I18nUtils.GetLocalMsg("INFO_CheckNewVersion"));
            }

            // This is a plain text match of the Modulus element against the constant and happens
            // before any cryptographic work; VerifyXmlFile then builds its key from the same
            // constant.
            string publicKey = GetPublicKey(xdoc);
            if (string.IsNullOrEmpty(publicKey) || publicKey != _xmlPublicKey)
            {
                return new VersionUpdateOutput(I18nUtils.GetLocalMsg("ERROR_CheckNewVersion_InvalidPublicKey"));
            }

            bool isGoodXml = VerifyXmlFile(metaInfo);
            if (!isGoodXml)
            {
                return new VersionUpdateOutput(I18nUtils.GetLocalMsg("ERROR_CheckNewVersion_InvalidXML"));
            }

            // Only direct children of the root named download-url count, and their document order
            // is kept.
            List<string> downloadUrls = GetDownloadUrls(xdoc);
            if (downloadUrls.Count == 0)
            {
                return new VersionUpdateOutput(I18nUtils.GetLocalMsg("INFO_CheckNewVersion"));
            }

            string version = GetVersion(xdoc);
            // The offered version must be strictly newer than the running one; equal versions, or
            // versions with a different number of parts, stop here.
            if (string.IsNullOrEmpty(version) || !CompareVersion(version, _settings.Product.Version))
            {
                return new VersionUpdateOutput(I18nUtils.GetLocalMsg("INFO_CheckNewVersion"));
            }

            // A missing checksum yields an empty string rather than an error.
            string checkSum = GetCheckSum(xdoc);
            // Product "Tool" and version "2.1.0" give "Tool2.1.0.exe", with no separator between
            // the two.
            string fileName = productName + version + ".exe";
            return new VersionUpdateOutput(version, downloadUrls, checkSum, fileName);
        }

        /// <summary>
        /// Reads meta-info/product-name under the root, matching names with no namespace. For a
        /// missing name Element returns null, the next member access throws, and the catch turns
        /// that into an empty string.
        /// </summary>
        private string GetProductName(XDocument xdoc)
        {
            try
            {
                return xdoc.Root.Element("meta-info").Element("product-name").Value;
            }
            catch
            {
                Logger.Printer("Failed to get product name", typeof(VersionUpdateUseCaseImpl), "GetProductName").ToError();
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the first Modulus found under KeyInfo/KeyValue/RSAKeyValue in a root-level
        /// Signature, or an empty string if none exists.
        /// </summary>
        private string GetPublicKey(XDocument xdoc)
        {
            foreach (XElement xElement in xdoc.Root.Elements())
            {
                if (xElement.Name.LocalName == "Signature")
                {
                    foreach (XElement xSignatureElement in xElement.Elements())
                    {
                        if (xSignatureElement.Name.LocalName == "KeyInfo")
                        {
                            // Modulus sits inside KeyValue/RSAKeyValue, three levels down.
                            foreach (XElement xKeyInfoElement in xSignatureElement.Elements().Elements().Elements())
                            {
                                if (xKeyInfoElement.Name.LocalName == "Modulus")
                                {
                                    return xKeyInfoElement.Value;
                                }
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Matches by LocalName, so a download-url element in any namespace counts; an empty result
        /// makes Execute stop.
        /// </summary>
        private List<string> GetDownloadUrls(XDocument xdoc)
        {
            List<string> downloadUrls = new List<string>();
            foreach (XElement xElement in xdoc.Root.Elements())
            {
                if (xElement.Name.LocalName == "download-url")
                {
                    downloadUrls.Add(xElement.Value);
                }
            }

            return downloadUrls;
        }

        /// <summary>
        /// Same lookup pattern as GetProductName, applied to meta-info/version.
        /// </summary>
        private string GetVersion(XDocument xdoc)
        {
            try
            {
                return xdoc.Root.Element("meta-info").Element("version").Value;
            }
            catch
            {
                Logger.Printer("Failed to get version", typeof(VersionUpdateUseCaseImpl), "GetVersion").ToError();
                return string.Empty;
            }
        }

        /// <summary>
        /// Same lookup pattern, applied to meta-info/checksum; the value is returned without any
        /// format check.
        /// </summary>
        private string GetCheckSum(XDocument xdoc)
        {
            try
            {
                return xdoc.Root.Element("meta-info").Element("checksum").Value;
            }
            catch
            {
                Logger.Printer("Failed to get checksum", typeof(VersionUpdateUseCaseImpl), "GetCheckSum").ToError();
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks the enveloped XML signature against the fixed modulus; any broken rule or any
        /// exception gives false.
        /// </summary>
        private bool VerifyXmlFile(string xmlStr)
        {
            try
            {
                // With XmlResolver set to null, loading does not fetch external resources; the
                // whitespace setting changes the canonical form that the digest is computed over.
                XmlDocument xmlDoc = new XmlDocument()
                {
                    PreserveWhitespace = false,
                    XmlResolver = null
                };
                xmlDoc.LoadXml(xmlStr);

                SignedXml signedXml = new SignedXml(xmlDoc);
                // Takes the first element named Signature in document order and requires it to sit
                // directly under the root element, the same place GetPublicKey reads the modulus
                // from.
                XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");
                XmlElement signatureElement = nodeList.Count > 0 ? nodeList[0] as XmlElement : null;
                if (signatureElement == null || signatureElement.ParentNode != xmlDoc.DocumentElement)
                {
                    return false;
                }
                signedXml.LoadXml(signatureElement);

                // At least one reference is required, and each must have an empty or missing Uri,
                // which means it covers the whole containing document; a reference pointing at one
                // element by id causes rejection.
                if (signedXml.SignedInfo.References.Count == 0)
                {
                    return false;
                }
                foreach (System.Security.Cryptography.Xml.Reference reference in signedXml.SignedInfo.References)
                {
                    if (!string.IsNullOrEmpty(reference.Uri))
                    {
                        return false;
                    }
                }

                // Only the exponent is taken from the document, from its first RSAKeyValue clause;
                // the document's modulus is not used for the key.
                byte[] exponent = null;
                foreach (KeyInfoClause clause in signedXml.KeyInfo)
                {
                    RSAKeyValue rsaKeyValue = clause as RSAKeyValue;
                    if (rsaKeyValue != null)
                    {
                        exponent = rsaKeyValue.Key.ExportParameters(false).Exponent;
                        break;
                    }
                }
                if (!IsUsableExponent(exponent))
                {
                    return false;
                }

                // The key combines the constant modulus with the document's exponent, so a
                // document signed with any other modulus fails CheckSignature.
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(new RSAParameters
                    {
                        Modulus = Convert.FromBase64String(_xmlPublicKey),
                        Exponent = exponent
                    });
                    return signedXml.CheckSignature(rsa);
                }
            }
            catch (Exception ex)
            {
                Logger.Printer("Failed to verify xml file", ex, typeof(VersionUpdateUseCaseImpl), "VerifyXmlFile").ToError();
                return false;
            }
        }

        /// <summary>
        /// Accepts a big-endian exponent that is odd and greater than 1 once leading zero bytes are
        /// skipped. {0x01,0x00,0x01} has length 3 and ends odd, so it passes; {0x00,0x01} strips to
        /// the single byte 1 and fails; {0x02} is above 1 but even and fails; null or all-zero
        /// input fails.
        /// </summary>
        private static bool IsUsableExponent(byte[] exponent)
        {
            if (exponent == null)
            {
                return false;
            }
            int start = 0;
            while (start < exponent.Length && exponent[start] == 0)
            {
                start++;
            }
            int length = exponent.Length - start;
            if (length == 0 || (length == 1 && exponent[start] <= 1))
            {
                return false;
            }
            return (exponent[exponent.Length - 1] & 1) == 1;
        }

        /// <summary>
        /// Returns true only when version is newer. Parts are compared as integers from left to
        /// right, and the first unequal pair decides: "1.10.0" against "1.9.5" gives true since 10
        /// &gt; 9. "1.2" against "1.2.0" gives false because the part counts differ, and equal
        /// versions give false. A part that int.Parse rejects lands in the catch and also yields
        /// false.
        /// </summary>
        private bool CompareVersion(string version, string currentVersion)
        {
            try
            {
                bool result = false;

                string[] newStringArray = version.Split('.');
                string[] currentStringArray = currentVersion.Split('.');

                if (newStringArray.Length == currentStringArray.Length)
                {
                    int len = newStringArray.Length;
                    for (int index = 0; index < len; index++)
                    {
                        int newParseInt = int.Parse(newStringArray[index]);
                        int currentParseInt = int.Parse(currentStringArray[index]);
                        if (newParseInt != currentParseInt)
                        {
                            result = (newParseInt > currentParseInt);
                            break;
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.Printer("CompareVersion function failed", ex, typeof(ToolUtils), "CompareVersion").ToError();
                return false;
            }
        }
    }
    #endregion
}
