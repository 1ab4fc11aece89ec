/*
 * Domain event carrying a system config's auto-update state together with its daily hour, daily
 * minute and every-hour values, all stored exactly as passed with no range checks. Its timestamp
 * is the local clock reading taken when the constructor runs.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class AutoUpdateChanged : DomainEvent
    {
        public AutoUpdateChanged(int systemConfigId, AutoUpdateState autoUpdate, int autoUpdateDailyHour, int autoUpdateDailyMinute, int autoUpdateEveryHour) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            AutoUpdate = autoUpdate;
            AutoUpdateDailyHour = autoUpdateDailyHour;
            AutoUpdateDailyMinute = autoUpdateDailyMinute;
            AutoUpdateEveryHour = autoUpdateEveryHour;
        }

        public int SystemConfigId { get; }
        public AutoUpdateState AutoUpdate { get; }
        public int AutoUpdateDailyHour { get; }
        public int AutoUpdateDailyMinute { get; }
        public int AutoUpdateEveryHour { get; }
    }
}
