using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
    /// <summary>
    /// Handlers of a static event, each registered by the object that owns it, so that an owner
    /// removes only its own registration.
    /// </summary>
    internal class StaticDelegate<T> where T : Delegate
    {
        private List<KeyValuePair<object, T>> _handlers = new List<KeyValuePair<object, T>>();

        internal int Size
        {
            get { lock (_handlers) { return _handlers.Count; } }
        }

        internal void Add(object owner, T handler)
        {
            lock (_handlers)
            {
                _handlers.Add(new KeyValuePair<object, T>(owner, handler));
            }
        }

        internal void Remove(object owner, T handler)
        {
            lock (_handlers)
            {
                int index = _handlers.FindIndex(h => ReferenceEquals(h.Key, owner) && h.Value.Equals(handler));
                if (index >= 0)
                {
                    _handlers.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// A copy of the handlers, to be invoked outside the caller's lock.
        /// </summary>
        internal Delegate[] GetInvocationList()
        {
            lock (_handlers)
            {
                return _handlers.ConvertAll(h => (Delegate)h.Value).ToArray();
            }
        }
    }
}
