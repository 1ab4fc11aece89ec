using System;
using System.Net;
using System.Text;
using System.Threading;
using FenroBex;
using RalveTra.DDD;
using RalveTra.Entity;
using RalveTra.Entity.Event;
using RalveTra.View.Event;

namespace RalveTra.Adapter
{
    /// <summary>
    /// Checks for a new version when the stored AutoUpdate setting says (daily at hour:minute,
    /// every N hours, or never): reads the description ToolXmlUrl names and hands it to the
    /// update window.
    /// </summary>
    internal class VersionCheckSchedule
    {
        private readonly SystemConfigRepository _systemConfigRepository;
        private readonly ViewEventBus _viewEventBus;
        private readonly SynchronizationContext _windowContext;
        private readonly Timer _timer;

        internal VersionCheckSchedule(SystemConfigRepository systemConfigRepository, DomainEventBus domainEventBus, ViewEventBus viewEventBus, SynchronizationContext windowContext)
        {
            _systemConfigRepository = systemConfigRepository;
            _viewEventBus = viewEventBus;
            _windowContext = windowContext;
            // The timer has no due time yet and fires only after Schedule arms it. It is one-shot
            // and is re-armed after each check.
            _timer = new Timer(state => Check());
            // A changed AutoUpdate setting re-arms the timer from now, replacing the pending
            // check.
            domainEventBus.Subscribe<AutoUpdateChanged>(e => Schedule());
            Schedule();
        }

        /// <summary>
        /// How long from now the next check is due; null when never.
        /// </summary>
        internal static TimeSpan? NextDue(SystemConfig config, DateTime now)
        {
            switch (config.AutoUpdate)
            {
                case AutoUpdateState.Daily:
                    var today = now.Date.AddHours(config.AutoUpdateDailyHour).AddMinutes(config.AutoUpdateDailyMinute);
                    // Example: at 14:00 with 09:30 set, today's 09:30 has passed, so the check is
                    // due in 19h30m. A check falling exactly on now moves to the next day.
                    return (today > now ? today : today.AddDays(1)) - now;
                case AutoUpdateState.EveryHour:
                    // Zero or negative hours count as one hour.
                    return TimeSpan.FromHours(Math.Max(1, config.AutoUpdateEveryHour));
                default:
                    return null;
            }
        }

        private void Schedule()
        {
            var due = NextDue(_systemConfigRepository.get(), DateTime.Now);
            // Null disables the timer. An infinite period makes each arming fire once.
            _timer.Change(due ?? Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        internal void Check()
        {
            try
            {
                using (var web = new WebClient { Encoding = Encoding.UTF8 })
                    _viewEventBus.Post(new VersionUpdateTriggered(web.DownloadString(_systemConfigRepository.get().ToolXmlUrl)), _windowContext);
            }
            catch (Exception e)
            {
                Logger.Printer("Failed to read the update description.", e, typeof(VersionCheckSchedule), nameof(Check)).ToWarn();
            }
            // Rearmed after a failure too, so one bad download doesn't end the schedule. EveryHour
            // counts from the end of this check.
            Schedule();
        }
    }
}
