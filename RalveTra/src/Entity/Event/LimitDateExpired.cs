/*
 * Payload-free domain event whose only data is its local-time creation stamp.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class LimitDateExpired : DomainEvent
    {
        public LimitDateExpired() : base(DateTime.Now)
        {

        }
    }
}
