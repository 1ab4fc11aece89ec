/*
 * Defines two aggregates on the DDD AggregateRoot: a log entry and the stored application
 * settings. Each SystemConfig Change method overwrites one field and then queues one domain event,
 * so the pending queue holds the events in call order until TakeDomainEvents empties it. Values
 * are read through getter-only properties, and the Change methods are internal, so only this
 * assembly can alter a config. Several events carry the neighbouring fields: the whitelist with
 * the filter flag, the whole update schedule, the language with its default flag. A subscriber can
 * therefore take the current state from the newest event alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveTra.Entity
{
    #region SystemLog
    /// <summary>
    /// A log entry whose id is the creation time in ticks. Two entries made in the same tick share
    /// an id.
    /// </summary>
    public class SystemLog : DDD.AggregateRoot<long>
    {
        /// <summary>
        /// base(...) runs before this body, so Id already holds the tick value when the event below
        /// reads it.
        /// </summary>
        public SystemLog(string log) : base(DateTime.Now.Ticks)
        {
            Log = log;

            // The creation event is queued by the constructor itself, so every new entry starts
            // with exactly one pending event.
            AddDomainEvent(new Event.SystemLogCreated(Id, log));
        }

        public string Log { get; }
    }
    #endregion

    #region SystemConfig
    /// <summary>
    /// Stored application settings. Every change goes through an internal Change method that also
    /// records a domain event for the bus.
    /// </summary>
    public class SystemConfig : DDD.AggregateRoot<int>
    {
        /// <summary>
        /// The Id property below returns this field, not the base Id. Both come from the same
        /// constructor argument and neither is reassigned, so they always agree.
        /// </summary>
        private int _id;
        private bool _autoStartService;
        /// <summary>
        /// ChangeURLWhitelist swaps in a new list rather than editing this one, so a list read
        /// earlier from URLWhitelist keeps the old entries.
        /// </summary>
        private List<string> _urlWhitelist;
        private bool _urlFilterEnabled;
        private ConnectionModeType _connectionMode;
        private int _autoUpdateDailyHour;
        private int _autoUpdateDailyMinute;
        private int _autoUpdateEveryHour;
        private AutoUpdateState _autoUpdate;
        private LanguageType _language;
        private bool _isDefaultLanguage;
        private string _toolXmlUrl;
        private AutoStartState _autoStart;
        private bool _inSystemTrayWhenClosed;
        private ServerModeType _serverMode;
        private bool _isFirstRun;

        /// <summary>
        /// Assigns every field exactly as given, with no checks. It queues no event; events come
        /// only from the Change methods.
        /// </summary>
        public SystemConfig(int id,
                            bool autoStartService,
                            List<string> urlWhitelist,
                            bool urlFilterEnabled,
                            ConnectionModeType connectionMode,
                            int autoUpdateDailyHour,
                            int autoUpdateDailyMinute,
                            int autoUpdateEveryHour,
                            AutoUpdateState autoUpdate,
                            LanguageType language,
                            bool isDefaultLanguage,
                            string toolXmlUrl,
                            AutoStartState autoStart,
                            bool inSystemTrayWhenClosed,
                            ServerModeType serverMode,
                            bool isFirstRun) : base(id)
        {
            _id = id;
            _autoStartService = autoStartService;
            _urlWhitelist = urlWhitelist;
            _urlFilterEnabled = urlFilterEnabled;
            _connectionMode = connectionMode;
            _autoUpdateDailyHour = autoUpdateDailyHour;
            _autoUpdateDailyMinute = autoUpdateDailyMinute;
            _autoUpdateEveryHour = autoUpdateEveryHour;
            _autoUpdate = autoUpdate;
            _language = language;
            _isDefaultLanguage = isDefaultLanguage;
            _toolXmlUrl = toolXmlUrl;
            _autoStart = autoStart;
            _inSystemTrayWhenClosed = inSystemTrayWhenClosed;
            _serverMode = serverMode;
            _isFirstRun = isFirstRun;
        }

        public int Id { get { return _id; } }
        public bool AutoStartService { get { return _autoStartService; } }
        public List<string> URLWhitelist { get { return _urlWhitelist; } }
        public bool URLFilterEnabled { get { return _urlFilterEnabled; } }
        public ConnectionModeType ConnectionMode { get { return _connectionMode; } }
        public int AutoUpdateDailyHour { get { return _autoUpdateDailyHour; } }
        public int AutoUpdateDailyMinute { get { return _autoUpdateDailyMinute; } }
        public int AutoUpdateEveryHour { get { return _autoUpdateEveryHour; } }
        public AutoUpdateState AutoUpdate { get { return _autoUpdate; } }
        public LanguageType Language { get { return _language; } }
        public bool IsDefaultLanguage { get { return _isDefaultLanguage; } }
        public string ToolXmlUrl { get { return _toolXmlUrl; } }
        public AutoStartState AutoStart { get { return _autoStart; } }
        public bool InSystemTrayWhenClosed { get { return _inSystemTrayWhenClosed; } }
        public ServerModeType ServerMode { get { return _serverMode; } }
        public bool IsFirstRun { get { return _isFirstRun; } }

        /// <summary>
        /// This hides the base GetId with "new", so which method runs depends on the static type of
        /// the reference.
        /// </summary>
        public new int GetId()
        {
            // Returns _id through the Id property declared in this class.
            return Id;
        }

        internal void ChangeAutoStartService(bool autoStartService)
        {
            _autoStartService = autoStartService;
            AddDomainEvent(new Event.AutoStartServiceChanged(_id, autoStartService));
        }

        /// <summary>
        /// Entries are trimmed and must be non-empty and pass IsValidUrl. Trailing '.', ':', '/'
        /// and '=' are stripped after validation, then duplicates are removed keeping the first.
        /// For example, " a.example/ " becomes "a.example".
        /// </summary>
        internal void ChangeURLWhitelist(List<string> urls)
        {
            List<string> validUrls = new List<string>();
            // A null list, or a null entry in it, throws NullReferenceException here or at Trim,
            // before the whitelist is touched.
            foreach (string url in urls)
            {
                string u = url.Trim();
                if (!string.IsNullOrEmpty(u) && Utils.UrlUtils.IsValidUrl(u))
                {
                    // Stripping runs only on strings that have already passed IsValidUrl. The
                    // stripped form is not checked again.
                    u = u.TrimEnd('.', ':', '/', '=');
                    validUrls.Add(u);
                }
            }
            // Stripping can create duplicates: "a.example/" and "a.example" both become
            // "a.example", and Distinct keeps one. The comparison is case-sensitive, so
            // "A.example" and "a.example" both stay.
            _urlWhitelist = validUrls.Distinct().ToList();
            // The event carries the current filter flag so subscribers always get both values
            // together.
            AddDomainEvent(new Event.URLWhitelistChanged(_id, _urlWhitelist, _urlFilterEnabled));
        }

        /// <summary>
        /// There is no separate filter event. This reuses URLWhitelistChanged and sends the current
        /// list with the new flag.
        /// </summary>
        internal void ChangeURLFilterEnabled(bool urlFilterEnabled)
        {
            _urlFilterEnabled = urlFilterEnabled;
            AddDomainEvent(new Event.URLWhitelistChanged(_id, _urlWhitelist, urlFilterEnabled));
        }

        internal void ChangeConnectionMode(ConnectionModeType connectionMode)
        {
            _connectionMode = connectionMode;
            AddDomainEvent(new Event.ConnectionModeChanged(_id, connectionMode));
        }

        /// <summary>
        /// Each auto-update change sends the full schedule, so subscribers never have to merge
        /// partial updates.
        /// </summary>
        internal void ChangeAutoUpdateDailyHour(int autoUpdateDailyHour)
        {
            // The hour is stored with no range check; 25, for example, is kept and sent as is.
            _autoUpdateDailyHour = autoUpdateDailyHour;
            AddDomainEvent(new Event.AutoUpdateChanged(_id, _autoUpdate, autoUpdateDailyHour, _autoUpdateDailyMinute, _autoUpdateEveryHour));
        }

        internal void ChangeAutoUpdateDailyMinute(int autoUpdateDailyMinute)
        {
            _autoUpdateDailyMinute = autoUpdateDailyMinute;
            AddDomainEvent(new Event.AutoUpdateChanged(_id, _autoUpdate, _autoUpdateDailyHour, autoUpdateDailyMinute, _autoUpdateEveryHour));
        }

        internal void ChangeAutoUpdateEveryHour(int autoUpdateEveryHour)
        {
            _autoUpdateEveryHour = autoUpdateEveryHour;
            AddDomainEvent(new Event.AutoUpdateChanged(_id, _autoUpdate, _autoUpdateDailyHour, _autoUpdateDailyMinute, autoUpdateEveryHour));
        }

        internal void ChangeAutoUpdate(AutoUpdateState autoUpdate)
        {
            // Changing only the mode still sends the current hour, minute and interval, so the
            // event describes the complete schedule.
            _autoUpdate = autoUpdate;
            AddDomainEvent(new Event.AutoUpdateChanged(_id, autoUpdate, _autoUpdateDailyHour, _autoUpdateDailyMinute, _autoUpdateEveryHour));
        }

        internal void ChangeLanguage(LanguageType language)
        {
            // The event also carries the current IsDefaultLanguage value, and
            // ChangeIsDefaultLanguage sends the current language the same way.
            _language = language;
            AddDomainEvent(new Event.LanguageChanged(_id, language, _isDefaultLanguage));
        }

        internal void ChangeIsDefaultLanguage(bool isDefaultLanguage)
        {
            _isDefaultLanguage = isDefaultLanguage;
            AddDomainEvent(new Event.LanguageChanged(_id, _language, isDefaultLanguage));
        }

        internal void ChangeToolXmlUrl(string toolXmlUrl)
        {
            // Unlike the whitelist, this URL is neither trimmed nor passed through IsValidUrl; any
            // string, null included, is stored and sent.
            _toolXmlUrl = toolXmlUrl;
            AddDomainEvent(new Event.ToolXmlUrlChanged(_id, toolXmlUrl));
        }

        internal void ChangeAutoStart(AutoStartState autoStart)
        {
            _autoStart = autoStart;
            AddDomainEvent(new Event.AutoStartChanged(_id, autoStart));
        }

        internal void ChangeInSystemTrayWhenClosed(bool inSystemTrayWhenClosed)
        {
            _inSystemTrayWhenClosed = inSystemTrayWhenClosed;
            AddDomainEvent(new Event.InSystemTrayWhenClosedChanged(_id, inSystemTrayWhenClosed));
        }

        internal void ChangeServerMode(ServerModeType serverMode)
        {
            // ServerModeType values are persisted by number, so an event carries a value that maps
            // directly to the stored setting.
            _serverMode = serverMode;
            AddDomainEvent(new Event.ServerModeChanged(_id, serverMode));
        }
        
        internal void ChangeIsFirstRun(bool isFirstRun)
        {
            // Like every Change method, this queues an event even when the new value equals the
            // old one, so repeated calls produce repeated events.
            _isFirstRun = isFirstRun;
            AddDomainEvent(new Event.IsFirstRunChanged(_id, isFirstRun));
        }
    }
    #endregion
}
