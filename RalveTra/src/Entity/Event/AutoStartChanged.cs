/*
 * Domain event announcing a new auto-start state for the system config with the given id, stamped
 * with the local time at creation.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class AutoStartChanged : DomainEvent
    {
        public AutoStartChanged(int systemConfigId, AutoStartState autoStart) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            AutoStart = autoStart;
        }

        public int SystemConfigId { get; }
        public AutoStartState AutoStart { get; }
    }
}
