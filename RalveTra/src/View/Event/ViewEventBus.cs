/*
 * Posts view events and attaches or detaches handlers per ViewEvent subtype T.
 */
using System;

namespace RalveTra.View.Event
{
    public interface ViewEventBus
    {
        void Post(ViewEvent viewEvent);
        void Subscribe<T>(Action<T> handler) where T : ViewEvent;
        void Unsubscribe<T>(Action<T> handler) where T : ViewEvent;
    }
}
