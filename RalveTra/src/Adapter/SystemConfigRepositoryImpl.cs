using System.Linq;
using RalveTra.Config;
using RalveTra.Entity;

namespace RalveTra.Adapter
{
    /// <summary>
    /// The one SystemConfig, kept in the user settings ToolSettings and SysSettings.
    /// </summary>
    public class SystemConfigRepositoryImpl : SystemConfigRepository
    {
        /// <summary>
        /// There is only one SystemConfig, and it always has this id.
        /// </summary>
        private const int SystemConfigId = 1;

        public SystemConfig @get()
        {
            var tool = ToolSettings.Default;
            return new SystemConfig(SystemConfigId,
                tool.Setting_AutoStartService,
                tool.IPWhiteList_IPList.Split(',').Where(u => u.Length > 0).ToList(),
                tool.IPWhiteList_IsFilter,
                (ConnectionModeType)tool.Setting_SelectService,
                tool.Setting_Daily_Hour,
                tool.Setting_Daily_Minute,
                tool.Setting_Hours,
                (AutoUpdateState)tool.Setting_AutoUpdate,
                (LanguageType)tool.Setting_Language,
                tool.Setting_IsDefaultLanguage,
                tool.Setting_ToolXmlUrl,
                tool.Setting_AutoStart ? AutoStartState.Always : AutoStartState.Never,
                tool.Setting_IsNarrowNotify,
                (ServerModeType)tool.Setting_ServerMode,
                SysSettings.Default.IsFirstRun);
        }

        /// <summary>
        /// Any other id gives null.
        /// </summary>
        public SystemConfig FindById(int id) => id == SystemConfigId ? get() : null;

        public void Save(SystemConfig data)
        {
            var tool = ToolSettings.Default;
            tool.Setting_AutoStartService = data.AutoStartService;
            // Joined by commas, so a URL that itself contains a comma comes back as two entries.
            tool.IPWhiteList_IPList = string.Join(",", data.URLWhitelist);
            tool.IPWhiteList_IsFilter = data.URLFilterEnabled;
            tool.Setting_SelectService = (int)data.ConnectionMode;
            tool.Setting_Daily_Hour = data.AutoUpdateDailyHour;
            tool.Setting_Daily_Minute = data.AutoUpdateDailyMinute;
            tool.Setting_Hours = data.AutoUpdateEveryHour;
            tool.Setting_AutoUpdate = (int)data.AutoUpdate;
            tool.Setting_Language = (int)data.Language;
            tool.Setting_IsDefaultLanguage = data.IsDefaultLanguage;
            tool.Setting_ToolXmlUrl = data.ToolXmlUrl;
            tool.Setting_AutoStart = data.AutoStart == AutoStartState.Always;
            tool.Setting_IsNarrowNotify = data.InSystemTrayWhenClosed;
            tool.Setting_ServerMode = (int)data.ServerMode;
            tool.Save();
            // SysSettings is saved separately; if ToolSettings.Save throws, IsFirstRun is not
            // stored.
            SysSettings.Default.IsFirstRun = data.IsFirstRun;
            SysSettings.Default.Save();
        }

        /// <summary>
        /// Back to the defaults.
        /// </summary>
        public void DeleteById(int id)
        {
            // Any id resets both settings classes, since there is only the one config.
            ToolSettings.Default.Reset();
            SysSettings.Default.Reset();
        }

        /// <summary>
        /// Takes the settings of the previous version.
        /// </summary>
        public void Upgrade()
        {
            ToolSettings.Default.Upgrade();
            SysSettings.Default.Upgrade();
        }
    }
}
