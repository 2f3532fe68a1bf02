/*
 * Enter takes the next ticket under _sync and waits until _serving reaches it, and Exit advances
 * _serving and wakes every waiter. Each Enter must be paired with exactly one Exit by its holder.
 * A thread that calls Enter again before exiting waits forever.
 */
using System.Collections.Generic;
using System.Threading;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// A lock granted in the order Enter was called, with a bag of values shared by its holders.
    /// </summary>
    public class FIFOLock
    {
        readonly object _sync = new object();
        long _next_ticket = 0;
        long _serving = 0;

        public State SharedState { get; } = new State();

        public void Enter()
        {
            lock (_sync)
            {
                long ticket = _next_ticket++;
                while (ticket != _serving)
                {
                    // Wait releases _sync while blocked, so Exit can get in.
                    Monitor.Wait(_sync);
                }
            }
        }

        public void Exit()
        {
            lock (_sync)
            {
                _serving++;
                // Every waiter is woken because only the one holding the next ticket may proceed,
                // and the rest wait again.
                Monitor.PulseAll(_sync);
            }
        }

        public class State
        {
            readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            public bool Exists(string key)
            {
                lock (_values)
                {
                    return _values.ContainsKey(key);
                }
            }

            public void Set(string key, object value)
            {
                lock (_values)
                {
                    _values[key] = value;
                }
            }

            public T Get<T>(string key, T default_value)
            {
                lock (_values)
                {
                    object value;
                    // A missing key or a value of another type gives the default, so a stored int
                    // read as long returns default_value.
                    return _values.TryGetValue(key, out value) && value is T ? (T)value : default_value;
                }
            }
        }
    }
}
