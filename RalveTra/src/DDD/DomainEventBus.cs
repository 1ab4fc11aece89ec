using System;

namespace RalveTra.DDD
{
    /// <summary>
    /// A simple event bus interface
    /// </summary>
    public interface DomainEventBus
    {
        ///<summary>
        /// Add an event to publish list.
        ///</summary>
        void Post(DomainEvent domainEvent);

        ///<summary>
        /// Move the aggregate's DomainEvents to publish list.
        ///</summary>
        void PostAll<T>(AggregateRoot<T> aggregate);

        ///<summary>
        /// Attach the handle to the event handler.
        ///</summary>
        void Subscribe<T>(Action<T> handler) where T : DomainEvent;

        ///<summary>
        /// Remove the handle from the event handler.
        ///</summary>
        void Unsubscribe<T>(Action<T> handler) where T : DomainEvent;        
    }
}
