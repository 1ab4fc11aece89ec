/*
 * Domain event without payload, carrying only its local-time creation stamp.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class ServerStarted : DomainEvent
    {
        public ServerStarted() : base(DateTime.Now)
        {

        }
    }
}
