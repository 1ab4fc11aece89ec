using System;

namespace RalveTra.DDD
{
    /// <summary>
    /// Base of the events posted on the domain event bus. The time is fixed when the event is built
    /// and never changes afterwards.
    /// </summary>
    public abstract class DomainEvent
    {
        protected DomainEvent(DateTime occurredOn)
        {
            OccurredOn = occurredOn;
        }

        public DateTime OccurredOn { get; }
    }
}
