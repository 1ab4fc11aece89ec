using System;
using System.Threading;
using RalveTra.DDD;

namespace RalveTra.View.Event
{
    /// <summary>
    /// This is the base of every event on the view bus. Subscribe and Unsubscribe accept only
    /// subclasses of it.
    /// </summary>
    public abstract class ViewEvent
    {
    }

    public static class ViewEventBusFactory
    {
        /// <summary>
        /// There is one bus for the process. Create always returns it, so every poster and
        /// subscriber meets the same one.
        /// </summary>
        private static readonly ViewEventBus Bus = new ViewEventBusImpl();

        public static ViewEventBus Create() => Bus;

        private class ViewEventBusImpl : ViewEventBus
        {
            private readonly EventBus<ViewEvent> _bus = new EventBus<ViewEvent>();

            public void Post(ViewEvent viewEvent) => _bus.Post(viewEvent);

            public void Subscribe<T>(Action<T> handler) where T : ViewEvent => _bus.Subscribe(handler);

            public void Unsubscribe<T>(Action<T> handler) where T : ViewEvent => _bus.Unsubscribe(handler);
        }
    }

    internal static class ViewEventBusExtensions
    {
        /// <summary>
        /// Posts on the thread of that context (the window's), or on this one where there is none.
        /// </summary>
        public static void Post(this ViewEventBus bus, ViewEvent viewEvent, SynchronizationContext context)
        {
            // With no context, handlers run at once on the caller's thread. With a context they
            // run later on that context's thread, after this method has returned.
            if (context == null)
                bus.Post(viewEvent);
            else
                context.Post(state => bus.Post(viewEvent), null);
        }
    }

    public class PageToggled : ViewEvent
    {
        public PageToggled(Page page) { Page = page; }

        public Page Page { get; }
    }

    public class NarrowClicked : ViewEvent { }

    public class CloseClicked : ViewEvent { }

    public class MouseLeftClickedOnPanel : ViewEvent { }

    public class MainFormLoaded : ViewEvent { }

    public class LaunchStripMenuClicked : ViewEvent { }

    public class StopStripMenuClicked : ViewEvent { }

    public class ServerStatusChanged : ViewEvent
    {
        public ServerStatusChanged(ServerStatus serverStatus, string message)
        {
            ServerStatus = serverStatus;
            Message = message;
        }

        public ServerStatus ServerStatus { get; }

        public string Message { get; }
    }

    public class DataReceivingSignalToggled : ViewEvent
    {
        public DataReceivingSignalToggled(bool isBlink) { IsBlink = isBlink; }

        public bool IsBlink { get; }
    }

    public class VersionUpdateTriggered : ViewEvent
    {
        public VersionUpdateTriggered(string metaInfo) { MetaInfo = metaInfo; }

        public string MetaInfo { get; }
    }
}
