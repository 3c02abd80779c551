// Stand-in for the robot controller's event server: it is not rebuilt here. A data subscription is
// told, at once and on the caller's thread, each time the stand-in controller stores a new value
// for its URL and resource.
using System;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    internal enum EventPriority
    {
        Low,
    }

    internal delegate void EventServerHandler(EventServerMsg eventMsg);

    /// <summary>
    /// One event: the new value and when it was stored.
    /// </summary>
    internal class EventServerMsg
    {
        private string _data;
        private DateTime _time;

        internal EventServerMsg(string data, DateTime time)
        {
            _data = data;
            _time = time;
        }

        public string Data
        {
            get { return _data; }
        }

        public DateTime Time
        {
            get { return _time; }
        }
    }

    internal class Subscription
    {
    }

    /// <summary>
    /// A subscription to the value of a resource of a URL.
    /// </summary>
    internal class DataSubscription : Subscription
    {
        internal string Url;
        internal string Resource;
        internal EventServerHandler Handler;

        public DataSubscription(string url, string resource, string args, bool sendData,
                                EventServerHandler handler, int interval, EventPriority priority)
        {
            Url = url;
            Resource = resource;
            Handler = handler;
        }
    }

    internal class EventServer : IDisposable
    {
        private EventServer()
        {
        }

        public static EventServer CreateEventServer()
        {
            return new EventServer();
        }

        public void Subscribe(ref DataSubscription subscription)
        {
            StandInController.Subscribe(this, subscription);
        }

        public void Unsubscribe(Subscription subscription)
        {
            StandInController.Unsubscribe(this, subscription);
        }

        public void Dispose()
        {
            StandInController.Unsubscribe(this, null);
        }
    }
}
