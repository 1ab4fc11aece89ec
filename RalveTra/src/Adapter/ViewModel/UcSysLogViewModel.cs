/*
 * Collects log text for the system log page. It subscribes to SystemLogCreated on the domain event
 * bus at construction and, only while IsPrintDebugLog is on, appends each event's lines to Logs;
 * ShowSysLogPage and IsDebugMode are copied once from Settings.
 */
using RalveTra.DDD;
using RalveTra.Entity.Event;
using RalveTra.UseCase;
using System.Collections.Generic;

namespace RalveTra.Adapter.ViewModel
{
    class UcSysLogViewModel : ViewModelBase
    {
        /// <summary>
        /// Show the syslog and debuglog page
        /// </summary>
        bool _showSysLogPage;
        public bool ShowSysLogPage
        {
            get => _showSysLogPage;
            private set => SetProperty(ref _showSysLogPage, value);
        }

        /// <summary>
        /// Debug mode switch
        /// </summary>
        bool _isDebugMode;
        public bool IsDebugMode
        {
            get => _isDebugMode;
            private set => SetProperty(ref _isDebugMode, value);
        }

        /// <summary>
        /// Print debuglog or not
        /// </summary>
        bool _isPrintDebugLog;
        public bool IsPrintDebugLog
        {
            get => _isPrintDebugLog;
            set => SetProperty(ref _isPrintDebugLog, value);
        }
        /// <summary>
        /// Syslog and debuglog
        /// </summary>
        List<string> _logs;
        public List<string> Logs
        {
            get => _logs;
            private set => SetProperty(ref _logs, value);
        }

        internal UcSysLogViewModel() : this(SettingsManager.Resolve(), DomainEventBusFactory.Create()) { }
        internal UcSysLogViewModel(Settings settings, DomainEventBus domainEventBus)
        {
            ShowSysLogPage = settings.License.ShowSysLogPage;
            IsDebugMode = settings.Option.IsDebugMode;
            Logs = new List<string>();
            // Events arriving while IsPrintDebugLog is off are dropped, not buffered.
            domainEventBus.Subscribe<SystemLogCreated>((SystemLogCreated evt) =>
            {
                if (IsPrintDebugLog)
                {
                    // Splitting on '\n' turns "a\nb" into two entries; a trailing '\r' from CRLF
                    // text stays on each line.
                    string[] logs = evt.Log.Split('\n');
                    // A fresh copy is assigned instead of mutating the old list, so the property
                    // receives a new instance on every append.
                    List<string> newLogs = new List<string>(Logs);
                    newLogs.AddRange(logs);
                    Logs = newLogs;
                }
            });
        }

        /// <summary>
        /// Replaces the list rather than clearing it, matching how appends assign a new instance.
        /// </summary>
        internal void ClearLogs()
        {
            Logs = new List<string>();
        }

        public override void Save()
        {
            throw new System.NotSupportedException();
        }
    }
}
