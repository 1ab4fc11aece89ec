/*
 * Domain event carrying the error message of a failed server start, stamped with the local time.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class ServerStartFailed : DomainEvent
    {
        public ServerStartFailed(string errorMessage) : base(DateTime.Now)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
