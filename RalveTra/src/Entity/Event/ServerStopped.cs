/*
 * Payload-free domain event whose only data is its local-time creation stamp.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class ServerStopped : DomainEvent
    {
        public ServerStopped() : base(DateTime.Now)
        {

        }
    }
}
