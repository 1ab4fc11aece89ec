using System.Collections.Generic;

namespace RalveTra.DDD
{
    /// <summary>
    /// An entity that records the domain events of its changes until the bus posts them.
    /// </summary>
    public abstract class AggregateRoot<T> : Entity<T>
    {
        private readonly List<DomainEvent> _domainEvents = new List<DomainEvent>();

        protected AggregateRoot(T id)
        {
            Id = id;
        }

        public T Id { get; }

        public T GetId() => Id;

        protected void AddDomainEvent(DomainEvent domainEvent) => _domainEvents.Add(domainEvent);

        /// <summary>
        /// Takes the pending events, leaving none.
        /// </summary>
        internal List<DomainEvent> TakeDomainEvents()
        {
            var events = new List<DomainEvent>(_domainEvents);
            _domainEvents.Clear();
            return events;
        }
    }
}
