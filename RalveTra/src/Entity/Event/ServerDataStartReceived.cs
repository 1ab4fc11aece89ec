/*
 * Domain event without payload, stamped with the local time at construction.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class ServerDataStartReceived : DomainEvent
    {
        public ServerDataStartReceived() : base(DateTime.Now)
        {

        }
    }
}
