/*
 * Domain event carrying the error message of a failed server stop, stamped with the local time.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class ServerStopFailed : DomainEvent
    {
        public ServerStopFailed(string errorMessage) : base(DateTime.Now)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
