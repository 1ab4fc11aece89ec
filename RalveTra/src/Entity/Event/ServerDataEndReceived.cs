/*
 * Payload-free domain event, stamped with the local time when constructed.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class ServerDataEndReceived : DomainEvent
    {
        public ServerDataEndReceived() : base(DateTime.Now)
        {

        }
    }
}
