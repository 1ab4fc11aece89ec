/*
 * Domain event carrying an on/off auto-start flag for the given system config id, stamped with the
 * local time at creation.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class AutoStartServiceChanged : DomainEvent
    {
        public AutoStartServiceChanged(int systemConfigId, bool autoStart) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            AutoStart = autoStart;
        }

        public int SystemConfigId { get; }
        public bool AutoStart { get; }
    }
}
