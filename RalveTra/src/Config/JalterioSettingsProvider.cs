using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Security.Permissions;
using System.Globalization;
using System.Xml.Linq;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalveTra.Properties;
using FenroBex;

//*存储用户配置，配置文件存储在LocalAppData下

namespace RalveTra.Config
{

    public class JalterioSettingsProvider : SettingsProvider, IApplicationSettingsProvider
    {
        #region Local Variable
        /// <summary>
        /// One setting as held in memory and in the XML file: its bare name, its serialization mode
        /// as text, and its serialized value string.
        /// </summary>
        internal struct SettingStruct
        {
            internal string name;
            internal string serializeAs;
            internal string value;
        }

        private const string NAME = "name";
        /// <summary>
        /// The attribute name is written and matched with exactly this casing, so an existing file
        /// spelled differently is read as having no mode and falls back to "String".
        /// </summary>
        private const string SERIALIZE_AS = "serializeAS";
        private const string CONFIG = "configuration";
        private const string USER_SETTINGS = "userSettings";
        private const string APP_SETTINGS = "applicationSettings";
        private const string SETTING = "setting";
        private const string VALUE = "value";
        private const string FILE = "user.config";
        private const string APP_SETTINGS_PREFIX = "applicationSettings/";
        /// <summary>
        /// Joined with the section name to form the section path that GetConfigSection looks up in
        /// the standard .NET user configuration.
        /// </summary>
        private const string USER_SETTINGS_PREFIX = "userSettings/";

        /// <summary>
        /// Set once the file has been read into the dictionary; reset only when loading fails, so
        /// the next call retries from a fresh file.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Keys are "&lt;section&gt;.&lt;setting name&gt;", for example section "Grp" and setting
        /// "Hours" give "Grp.Hours"; entries come only from the current section.
        /// </summary>
        private Dictionary<string, SettingStruct> SettingsDictionary { get; set; }

        /// <summary>
        /// Gets the path of the user config file, creating its directory if needed.
        /// </summary>
        private string UserConfigPath
        {
            get
            {
                // With no stored key, the folder path is built and created, then saved into
                // Settings.Default.SettingsKey so later reads reuse it instead of rebuilding it.
                if (string.IsNullOrEmpty(Settings.Default.SettingsKey))
                {
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.Combine(@"Temp", Path.Combine(System.Windows.Forms.Application.ProductName, Path.Combine(".Config", System.Windows.Forms.Application.ProductVersion))));
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    Settings.Default.SettingsKey = folder;
                }
                else if (!System.IO.Directory.Exists(Settings.Default.SettingsKey))
                {
                    Directory.CreateDirectory(Settings.Default.SettingsKey);
                }
                return Path.Combine(Settings.Default.SettingsKey, FILE);
            }
        }
        /// <summary>
        /// Cached results of the previous-version search, one per roaming flag; an empty or null
        /// value makes GetPreviousConfigFileName search again.
        /// </summary>
        private string _prevLocalConfigFileName = String.Empty;
        private string _prevRoamingConfigFileName = String.Empty;
        /// <summary>
        /// Set by the first GetPropertyValues call; every dictionary key, XML section element and
        /// .NET section path is built from it.
        /// </summary>
        private string _sectionName = String.Empty;
        #endregion

        #region Override Method
        public JalterioSettingsProvider() { SettingsDictionary = new Dictionary<string, SettingStruct>(); }

        /// <summary>
        /// The base is initialised with ApplicationName rather than the supplied name, so the
        /// provider's name is the executing module's file name.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
            => base.Initialize(ApplicationName, config);

        /// <summary>
        /// Name of the application, taken from the executing assembly's module
        /// </summary>
        public override string ApplicationName
        {
            get => System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name;
            // Assignments are ignored; the name always comes from the executing assembly.
            set { }
        }

        /// <summary>
        /// Loads the file into a set of key/value pairs.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="collection"></param>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            // The file is read only on the first call; later calls answer from the dictionary and
            // never see edits made to the file from outside.
            if (!_loaded)
            {
                //*1、无配置文件则创建配置文件
                if (!File.Exists(UserConfigPath))
                {
                    // If the empty file cannot be written, the caller gets null instead of a value
                    // collection.
                    if (!CreateEmptyConfig())
                        return null;
                }
                //*2、配置文件内容加载到内存
                _loaded = true;
                // The section name is fixed here from the first context seen and is not recomputed
                // for later contexts.
                _sectionName = GetSectionName(context);
                try
                {
                    SettingsDictionary = LoadSettingsFromFile(UserConfigPath);
                }
                catch (Exception ex)
                {
                    // Any load failure is logged, and the file is then deleted. The method calls
                    // itself again, which writes a new empty file. Examples are XML that cannot be
                    // parsed, a missing configuration or userSettings element, a setting without a
                    // value element, or duplicate names. Every stored value is lost and defaults
                    // are used.
                    Logger.Printer("Failed to load settings from file.", ex, typeof(JalterioSettingsProvider), "GetPropertyValues").ToError();
                    File.Delete(UserConfigPath);
                    _loaded = false;
                    return GetPropertyValues(context, collection);
                }
            }

            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();

            //*3、将获取的配置文件内容绑定到设计器属性
            foreach (SettingsProperty setting in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(setting);

                string key = _sectionName + "." + setting.Name;
                //*3、未绑定则用默认值
                object data = SettingsDictionary.ContainsKey(key) ? SettingsDictionary[key].value : setting.DefaultValue;

                // Only the serialized form is supplied; the framework converts it to the property
                // type when the value is first read.
                value.SerializedValue = data;
                //*4、序列化(文件IO操作)代价昂贵，不一定会执行
                value.IsDirty = false;

                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Sets the values of the given settings
        /// </summary>
        /// <param name="context"></param>
        /// <param name="collection"></param>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // Every value in the collection is stored, whether or not it changed, and later
            // entries overwrite earlier ones with the same key.
            foreach (SettingsPropertyValue value in collection)
            {
                var entry = new SettingStruct
                {
                    name = value.Name,
                    serializeAs = value.Property.SerializeAs.ToString(),
                    value = value.SerializedValue?.ToString()
                };

                string key = _sectionName + "." + entry.name;

                if (!SettingsDictionary.ContainsKey(key))
                {
                    SettingsDictionary.Add(key, entry);
                }
                else
                {
                    SettingsDictionary[key] = entry;
                }
            }

            // The file is rewritten on every call, covering every dictionary entry and not only
            // the values just passed in.
            SaveValueToFile();
        }

        //* GetPreviousVersion、Reset、Upgrade三个方法应该是配置文件兼容性方案
   
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public SettingsPropertyValue GetPreviousVersion(
           SettingsContext context, SettingsProperty property)
        {
            // The roaming flag only selects which cached path is used, since both lookups search
            // the same parent folder.
            bool isRoaming = IsRoamingSetting(property);
            string filename = GetPreviousConfigFileName(isRoaming);
            if (!string.IsNullOrEmpty(filename))
            {
                SettingsPropertyCollection properties = new SettingsPropertyCollection();
                properties.Add(property);
                // GetSettingValuesFromFile adds only properties present in the old file, so this
                // indexer yields null when the property was not stored there.
                return GetSettingValuesFromFile(filename, properties)[property.Name];
            }
            // When there is no earlier version's file, a value with a null PropertyValue is
            // returned.
            return new SettingsPropertyValue(property) { PropertyValue = null };
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public void Reset(SettingsContext context)
        {
            // Reads the standard per-user .NET configuration, not this provider's XML file, and
            // copies every setting in that section into the dictionary before saving. When the
            // section does not exist, this section's stored values are dropped, so every setting
            // reads its default.
            Configuration config = GetUserConfig(false);
            // Passing false keeps a missing section from being declared, so absence is reported as
            // null.
            ClientSettingsSection section = GetConfigSection(config, false);
            if (section != null)
            {
                foreach (SettingElement elem in section.Settings)
                {
                    string key = _sectionName + "." + elem.Name;
                    var entry = new SettingStruct
                    {
                        name = elem.Name,
                        serializeAs = elem.SerializeAs.ToString(),
                        value = elem.Value.ValueXml.InnerText
                    };

                    if (SettingsDictionary.ContainsKey(key))
                    {
                        SettingsDictionary[key] = entry;
                    }
                    else
                    {
                        SettingsDictionary.Add(key, entry);
                    }
                }
            }
            else
            {
                // The dictionary holds only this section's entries, so clearing it and emptying
                // the file's section removes every stored value. The save that follows then writes
                // nothing back.
                SettingsDictionary.Clear();
                XDocument doc = XDocument.Load(UserConfigPath);
                doc.Element(CONFIG).Element(USER_SETTINGS).Element(_sectionName)?.RemoveNodes();
                doc.Save(UserConfigPath);
            }
            // When the section exists, entries the .NET configuration lacks keep their stored
            // values, because only matching keys are overwritten.
            SaveValueToFile();
        }

        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        public void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
        {
            // Properties are split by IsRoamingSetting and each group is upgraded separately,
            // roaming first.
            var localSettingsProperties = new SettingsPropertyCollection();
            var roamingSettingsProperties = new SettingsPropertyCollection();
            foreach (SettingsProperty property in properties)
            {
                if (IsRoamingSetting(property))
                    roamingSettingsProperties.Add(property);
                else
                    localSettingsProperties.Add(property);
            }
            if (roamingSettingsProperties.Count > 0)
            {
                Upgrade(context, roamingSettingsProperties, true);
            }
            if (localSettingsProperties.Count > 0)
            {
                Upgrade(context, localSettingsProperties, false);
            }
        }

        [FileIOPermissionAttribute(SecurityAction.Assert,
           AllFiles = FileIOPermissionAccess.Read | FileIOPermissionAccess.PathDiscovery)]
        private void Upgrade(SettingsContext context, SettingsPropertyCollection properties, bool isRoaming)
        {
            // With no earlier version's file found, nothing is changed or saved.
            string filename = GetPreviousConfigFileName(isRoaming);
            if (!string.IsNullOrEmpty(filename))
            {
                SettingsPropertyCollection upgradeProperties = new SettingsPropertyCollection();
                foreach (SettingsProperty property in properties)
                {
                    // Properties marked with NoSettingsVersionUpgradeAttribute keep their current
                    // values.
                    if (!(property.Attributes[typeof(NoSettingsVersionUpgradeAttribute)] is NoSettingsVersionUpgradeAttribute))
                    {
                        upgradeProperties.Add(property);
                    }
                }
                SettingsPropertyValueCollection upgradeValues = GetSettingValuesFromFile(filename, upgradeProperties);
                // Upgraded values go through SetPropertyValues, so they enter the dictionary under
                // the current section and the file is saved.
                SetPropertyValues(context, upgradeValues);
            }
        }

        #endregion

        #region Private Method
        /// <summary>
        /// Called if a file hasn't been created yet
        /// </summary>
        /// <returns>success</returns>
        private bool CreateEmptyConfig()
        {
            try
            {
                // Builds the minimal document the loader expects, a configuration root holding an
                // empty userSettings element, with a UTF-8 declaration.
                XDocument doc = new XDocument();
                XDeclaration declaration = new XDeclaration("1.0", "utf-8", "true");
                XElement config = new XElement(CONFIG);
                XElement userSettings = new XElement(USER_SETTINGS);
                config.Add(userSettings);
                doc.Add(config);
                doc.Declaration = declaration;
                doc.Save(UserConfigPath);
                return true;
            }
            catch (Exception)
            {
                // Any failure, such as an unwritable path, is reported as false instead of being
                // thrown.
                return false;
            }
        }

        /// <summary>
        /// Gets the current section name (uses the SettingsGroupNameAttribute and SettingsKeyAttribute
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private string GetSectionName(SettingsContext context)
        {
            // Both values are read from the context; a missing key leaves the name as the group
            // name alone.
            string group = (string)context["GroupName"];
            string key = (string)context["SettingsKey"];

            string name = group;
            if (!String.IsNullOrEmpty(key))
            {
                // For example, group "Grp" with key "K" gives "Grp.K", using the invariant
                // culture.
                name = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", name, key);
            }
            // The name becomes an XML element name in the file, so characters not allowed there
            // are encoded.
            return XmlConvert.EncodeLocalName(name);
        }

        /// <summary>
        /// Loads the settings file into a key value pair
        /// </summary>
        /// <param name="configFileName"></param>
        /// <returns></returns>
        private Dictionary<string, SettingStruct> LoadSettingsFromFile(string configFileName)
        {
            //if the file doesn't exist return null (no settings)
            if (!File.Exists(configFileName)) return null;

            //load settings file
            var settingsDictionary = new Dictionary<string, SettingStruct>();
            // Loading the file that follows the current version's folder, the Element chain throws
            // when the root or userSettings element is absent; GetPropertyValues handles that by
            // deleting the file.
            XElement section = XDocument.Load(configFileName).Element(CONFIG).Element(USER_SETTINGS);

            //if the section doesn't exist add it
            if (section.Element(_sectionName) == null)
                section.Add(new XElement(_sectionName));

            // Only setting elements directly under the section are read; other children are
            // skipped.
            foreach (XElement element in section.Element(_sectionName).Elements(SETTING))
            {
                // A missing name gives an empty name, a missing serializeAS gives "String", and a
                // missing value element throws.
                var entry = new SettingStruct
                {
                    name = element.Attribute(NAME) == null ?
                            String.Empty :
                            element.Attribute(NAME).Value,
                    serializeAs = element.Attribute(SERIALIZE_AS) == null ?
                                   "String" :
                                   element.Attribute(SERIALIZE_AS).Value,
                    value = element.Element(VALUE).Value ?? String.Empty
                };

                // Nameless entries are dropped, and a repeated name makes Add throw because both
                // map to the same key.
                if (!String.IsNullOrEmpty(entry.name))
                {
                    settingsDictionary.Add(_sectionName + "." + entry.name, entry); // To avoid naming conflicts with IDEs config tags
                }
            }

            return settingsDictionary;
        }

        /// <summary>
        /// Update or adds a value to file
        /// </summary>
        private void SaveValueToFile()
        {
            // The file is reloaded on each save, so sections other than the current one are kept
            // unchanged.
            XDocument doc = XDocument.Load(UserConfigPath);
            XElement section = doc.Element(CONFIG).Element(USER_SETTINGS);
            if (section.Element(_sectionName) == null)
                section.Add(new XElement(_sectionName));
            XElement settingSection = section.Element(_sectionName);

            foreach (var entry in SettingsDictionary)
            {
                // Existing elements are matched by their name attribute, and each child of the
                // section is expected to carry one, as elements written here do.
                XElement element = settingSection.Elements().FirstOrDefault(e => e.Attribute(NAME).Value == entry.Value.name);
                if (element == null)
                {
                    // New entries are written with name, serializeAS and a value child, the same
                    // shape LoadSettingsFromFile reads.
                    XElement settingElement = new XElement(SETTING);
                    settingElement.Add(new XAttribute(NAME, entry.Value.name));
                    settingElement.Add(new XAttribute(SERIALIZE_AS, entry.Value.serializeAs));
                    XElement valueElement = new XElement(VALUE);
                    valueElement.Value = entry.Value.value ?? String.Empty;
                    settingElement.Add(valueElement);
                    settingSection.Add(settingElement);
                }
                else
                {
                    // For an existing element only the value is replaced, and its serializeAS
                    // stays as first written. Elements whose keys are no longer in the dictionary
                    // remain in the file.
                    element.Element(VALUE).Value = entry.Value.value ?? String.Empty;
                }
            }

            doc.Save(UserConfigPath);
        }

        #region upgrade

        private static bool IsRoamingSetting(SettingsProperty setting)
        {
            SettingsManageabilityAttribute manageability =
              setting.Attributes[typeof(SettingsManageabilityAttribute)] as
              SettingsManageabilityAttribute;
            // SettingsManageability.Roaming has the value 0, so the mask test always passes. The
            // method therefore returns true exactly when the property carries a
            // SettingsManageabilityAttribute.
            return manageability != null &&
              (manageability.Manageability & SettingsManageability.Roaming) == 0;
        }

        private string GetPreviousConfigFileName(bool isRoaming)
        {
            string filename = isRoaming ? _prevRoamingConfigFileName : _prevLocalConfigFileName;

            if (string.IsNullOrEmpty(filename))
            {
                Version prevVersion = null;
                // The current product version must parse as a Version, otherwise no earlier folder
                // can be compared and null is returned.
                Version currentVersion = CreateVersion(System.Windows.Forms.Application.ProductVersion);
                if (currentVersion == null)
                {
                    // without a version, it is not possible to locate previous version
                    return null;
                }

                DirectoryInfo lastVersionDirInfo = null;
                string prevFilename = null;

                // This is the parent of the current version folder,
                // LocalAppData\Temp\<product>\.Config, whose subfolders are named by version.
                DirectoryInfo userAppLocalDirInfo =
                  Directory.GetParent(Path.GetDirectoryName(UserConfigPath));
                if (userAppLocalDirInfo.Exists)
                {
                    foreach (DirectoryInfo dirInfo in userAppLocalDirInfo.GetDirectories())
                    {
                        Version version = CreateVersion(dirInfo.Name);
                        if (version != null && version < currentVersion)
                        {
                            if (prevVersion == null)
                            {
                                prevVersion = version;
                                lastVersionDirInfo = dirInfo;
                            }
                            else if (version > prevVersion)
                            {
                                prevVersion = version;
                                lastVersionDirInfo = dirInfo;
                            }
                        }
                    }

                    if (lastVersionDirInfo != null)
                    {
                        prevFilename = Path.Combine(lastVersionDirInfo.FullName, JalterioSettingsProvider.FILE);
                    }

                    // When no folder qualifies, prevFilename is still null and File.Exists returns
                    // false. The same happens when the chosen folder holds no user.config. Either
                    // way filename is left without a path.
                    if (File.Exists(prevFilename))
                    {
                        filename = prevFilename;
                    }
                }

                //cache look-up result
                if (isRoaming)
                {
                    _prevRoamingConfigFileName = filename;
                }
                else
                {
                    _prevLocalConfigFileName = filename;
                }
            }
            return filename;
        }

        /// <summary>
        /// Turns text into a Version, returning null instead of throwing for null, empty, malformed
        /// or out-of-range text.
        /// </summary>
        private Version CreateVersion(string name)
        {
            Version version = null;
            try
            {
                version = new Version(name);
            }
            catch (ArgumentException)
            {
                version = null;
            }
            catch (OverflowException)
            {
                version = null;
            }
            catch (FormatException)
            {
                version = null;
            }

            return version;
        }

        private SettingsPropertyValueCollection GetSettingValuesFromFile(
           string configFileName, SettingsPropertyCollection properties)
        {
            var values = new SettingsPropertyValueCollection();
            // The old file is read under the current section name, so it only yields values that
            // the earlier version stored under the same section.
            IDictionary settingsDictionary = LoadSettingsFromFile(configFileName);
            foreach (SettingsProperty property in properties)
            {
                string propertyName = property.Name;
                SettingsPropertyValue value = new SettingsPropertyValue(property);
                string key = _sectionName + "." + propertyName;
                // Only properties found in the file are returned, marked dirty so they count as
                // changed values.
                if (settingsDictionary.Contains(key))
                {
                    var entry = (SettingStruct)settingsDictionary[key];
                    value.SerializedValue = entry.value;
                    value.IsDirty = true;
                    values.Add(value);
                }
            }
            return values;
        }

        #endregion upgrade

        private Configuration GetUserConfig(bool isRoaming)
        {
            // A roaming request opens the roaming user file, and a non-roaming one opens the
            // combined roaming and local view.
            ConfigurationUserLevel userLevel = isRoaming ? ConfigurationUserLevel.PerUserRoaming
              : ConfigurationUserLevel.PerUserRoamingAndLocal;
            return ConfigurationManager.OpenExeConfiguration(userLevel);
        }

        private ClientSettingsSection GetConfigSection(Configuration config, bool declare)
        {
            string sectionPrefix = USER_SETTINGS_PREFIX;
            string sectionRecord = sectionPrefix + _sectionName;


            ClientSettingsSection section = null;
            if (config != null)
            {
                // With declare set, a missing section is declared in the configuration and the
                // lookup is retried once.
                section = config.GetSection(sectionRecord) as ClientSettingsSection;
                if (section == null && declare)
                {
                    DeclareSection(config, _sectionName);
                    section = config.GetSection(sectionRecord) as ClientSettingsSection;
                }
            }
            return section;
        }

        private void DeclareSection(Configuration config, string sectionName)
        {
            // The userSettings group is created if it is missing and then fetched again, so group
            // is the instance held by the configuration.
            ConfigurationSectionGroup group = config.GetSectionGroup(USER_SETTINGS);
            if (group == null)
            {
                ConfigurationSectionGroup sectionGroup = new UserSettingsGroup();
                config.SectionGroups.Add(USER_SETTINGS, sectionGroup);
            }
            group = config.GetSectionGroup(USER_SETTINGS);

            if (group != null)
            {
                ConfigurationSection section = group.Sections[sectionName];
                if (section == null)
                {
                    section = new ClientSettingsSection();
                    // The section may be defined at user level and is readable without extra
                    // permission, as client settings sections require.
                    section.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
                    section.SectionInformation.RequirePermission = false;
                    group.Sections.Add(sectionName, section);
                }
            }
        }
        #endregion

    }

}
