/*
 * Domain event pairing a new log entry's numeric id with its text, stamped with the local time at
 * creation.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class SystemLogCreated : DomainEvent
    {
        public SystemLogCreated(long logId, string log) : base(DateTime.Now)
        {
            LogId = logId;
            Log = log;
        }

        public long LogId { get; }
        public string Log { get; }
    }
}
