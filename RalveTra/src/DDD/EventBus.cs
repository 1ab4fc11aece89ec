using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveTra.DDD
{
    /// <summary>
    /// Hands each posted event to the handlers subscribed to its type, on the posting thread.
    /// </summary>
    internal class EventBus<TEvent>
    {
        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

        public void Post(TEvent e)
        {
            List<Delegate> handlers;
            lock (_handlers)
            {
                // Lookup is by the event's exact runtime type. A handler subscribed to a base type
                // such as DomainEvent gets no derived events. A null event throws here.
                if (!_handlers.TryGetValue(e.GetType(), out handlers))
                    return;
                // The list is copied under the lock. Handlers then run outside it, and may
                // subscribe or unsubscribe without disturbing this loop.
                handlers = handlers.ToList();
            }
            // DynamicInvoke wraps a handler's exception in TargetInvocationException. That
            // exception stops the handlers after it.
            foreach (var handler in handlers)
                handler.DynamicInvoke(e);
        }

        public void Subscribe<T>(Action<T> handler)
        {
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(typeof(T), out var handlers))
                    _handlers[typeof(T)] = handlers = new List<Delegate>();
                // Subscribing the same handler twice makes it run twice per event. Unsubscribe
                // removes one of the two.
                handlers.Add(handler);
            }
        }

        public void Unsubscribe<T>(Action<T> handler)
        {
            lock (_handlers)
            {
                if (_handlers.TryGetValue(typeof(T), out var handlers))
                    handlers.Remove(handler);
            }
        }
    }

    public static class DomainEventBusFactory
    {
        /// <summary>
        /// There is one bus per process, and Create always returns it. Every subscriber and poster
        /// therefore shares it.
        /// </summary>
        private static readonly DomainEventBus Bus = new DomainEventBusImpl();

        public static DomainEventBus Create() => Bus;

        internal class DomainEventBusImpl : DomainEventBus
        {
            private readonly EventBus<DomainEvent> _bus = new EventBus<DomainEvent>();

            public void Post(DomainEvent domainEvent) => _bus.Post(domainEvent);

            public void PostAll<T>(AggregateRoot<T> aggregate) => aggregate.TakeDomainEvents().ForEach(Post);

            public void Subscribe<T>(Action<T> handler) where T : DomainEvent => _bus.Subscribe(handler);

            public void Unsubscribe<T>(Action<T> handler) where T : DomainEvent => _bus.Unsubscribe(handler);
        }
    }
}
