/*
 * Domain event carrying a system config's InSystemTrayWhenClosed flag, which is filled from the
 * isNarrowNotify constructor argument; stamped with the local time at creation.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class InSystemTrayWhenClosedChanged : DomainEvent
    {
        public InSystemTrayWhenClosedChanged(int systemConfigId, bool isNarrowNotify) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            InSystemTrayWhenClosed = isNarrowNotify;
        }
         
        public int SystemConfigId { get; }
        public bool InSystemTrayWhenClosed { get; }
    }
}
