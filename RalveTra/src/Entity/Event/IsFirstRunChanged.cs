/*
 * Domain event carrying the new first-run flag for the given system config id, stamped with the
 * local time at creation.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class IsFirstRunChanged : DomainEvent
    {
        public IsFirstRunChanged(int systemConfigId, bool isFirstRun) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            IsFirstRun = isFirstRun;
        }

        public int SystemConfigId { get; }
        public bool IsFirstRun { get; }
    }
}
