// Stand-in for the robot controller: it is not rebuilt here. This class holds the one stand-in
// controller in memory, loaded from StandInController.txt beside the library; what is set is what
// is read back, and each change is announced to the event server's subscribers.
using System;
using System.Collections.Generic;
using System.IO;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    internal static class StandInController
    {
        internal const string FileName = "StandInController.txt";

        private static object _lock = new object();
        private static Dictionary<string, string> _values = new Dictionary<string, string>();
        private static List<string> _urls = new List<string>();
        private static List<KeyValuePair<EventServer, DataSubscription>> _subscriptions =
            new List<KeyValuePair<EventServer, DataSubscription>>();
        private static List<Rapid.Rapid> _rapids = new List<Rapid.Rapid>();

        static StandInController()
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(StandInController).Assembly.Location), FileName);
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] parts = line.Split(new char[] { '|' }, 4);
                if (!_urls.Contains(parts[0]))
                {
                    _urls.Add(parts[0]);
                }
                _values[Key(parts[0], parts[1], parts[2].Replace("\\t", "\t"))] = parts[3].Replace("\\t", "\t");
            }
        }

        private static string Key(string url, string property, string args)
        {
            return url + "|" + property + "|" + args;
        }

        /// <summary>
        /// The value stored for (url, property, args), else the one for (url, property).
        /// </summary>
        internal static bool TryGet(string url, string property, string args, out string value)
        {
            lock (_lock)
            {
                return _values.TryGetValue(Key(url, property, args), out value) ||
                       _values.TryGetValue(Key(url, property, string.Empty), out value);
            }
        }

        internal static string Get(string url, string property, string args)
        {
            string value;
            if (!TryGet(url, property, args, out value))
            {
                throw new GeneralException(string.Format("{0} {1} {2} not found", url, property, args).Trim(),
                                           (int)ReturnCodeRobAPI.NotFound, null);
            }
            return value;
        }

        /// <summary>
        /// Stores the value; a changed value is announced to the subscribers of (url, property).
        /// </summary>
        internal static void Store(string url, string property, string args, string value)
        {
            List<DataSubscription> notify = new List<DataSubscription>();
            lock (_lock)
            {
                string old;
                if (_values.TryGetValue(Key(url, property, args), out old) && old == value)
                {
                    return;
                }
                _values[Key(url, property, args)] = value;
                if (!_urls.Contains(url))
                {
                    _urls.Add(url);
                }
                foreach (KeyValuePair<EventServer, DataSubscription> s in _subscriptions)
                {
                    if (s.Value.Url == url && s.Value.Resource == property)
                    {
                        notify.Add(s.Value);
                    }
                }
            }
            foreach (DataSubscription subscription in notify)
            {
                subscription.Handler(new EventServerMsg(value, DateTime.Now));
            }
        }

        /// <summary>
        /// The names one level below url, in file order.
        /// </summary>
        internal static List<string> Children(string url)
        {
            List<string> names = new List<string>();
            lock (_lock)
            {
                foreach (string candidate in _urls)
                {
                    if (candidate.StartsWith(url + "/"))
                    {
                        string name = candidate.Substring(url.Length + 1).Split('/')[0];
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                    }
                }
            }
            return names;
        }

        internal static void Subscribe(EventServer server, DataSubscription subscription)
        {
            lock (_lock)
            {
                _subscriptions.Add(new KeyValuePair<EventServer, DataSubscription>(server, subscription));
            }
        }

        internal static void Unsubscribe(EventServer server, Subscription subscription)
        {
            lock (_lock)
            {
                _subscriptions.RemoveAll(s => s.Key == server && (subscription == null || s.Value == subscription));
            }
        }

        internal static void AddRapid(Rapid.Rapid rapid)
        {
            lock (_lock)
            {
                _rapids.Add(rapid);
            }
        }

        internal static void RemoveRapid(Rapid.Rapid rapid)
        {
            lock (_lock)
            {
                _rapids.Remove(rapid);
            }
        }

        /// <summary>
        /// A RAPID program starts or stops: every live Rapid is told.
        /// </summary>
        internal static void RaiseExecutionChange(ExecutionEvent executionEvent)
        {
            Rapid.Rapid[] rapids;
            lock (_lock)
            {
                rapids = _rapids.ToArray();
            }
            foreach (Rapid.Rapid rapid in rapids)
            {
                rapid.OnExecutionChange(executionEvent);
            }
        }
    }
}
