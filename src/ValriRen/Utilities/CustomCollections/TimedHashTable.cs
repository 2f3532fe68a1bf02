/*
 * Holds values with the UTC time each key was last added, keeping two tables in step under one
 * lock. Lookups hide entries whose age has reached ExpirationTime; a timer, created the first time
 * CheckInterval is assigned, then deletes them from both tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ValriRen.Utilities.CustomCollections
{
    /// <summary>
    /// A hash table whose entries expire ExpirationTime after they were added; expired entries are
    /// removed every CheckInterval milliseconds and are not reported in between.
    /// </summary>
    public class TimedHashTable
    {
        readonly Hashtable _values = new Hashtable();
        readonly Dictionary<object, DateTime> _added = new Dictionary<object, DateTime>();
        readonly object _sync = new object();
        Timer _timer;
        int _check_interval = 1000;

        public TimeSpan ExpirationTime { get; set; } = TimeSpan.FromSeconds(60);

        public int CheckInterval
        {
            get { return _check_interval; }
            set
            {
                _check_interval = value;
                if (_timer == null)
                {
                    // Due time and period are both the interval, so the first sweep runs one
                    // interval after assignment; later assignments only reschedule this timer.
                    _timer = new Timer(state => _RemoveExpired(), null, value, value);
                }
                else
                {
                    _timer.Change(value, value);
                }
            }
        }

        public void Add(object key, object value)
        {
            lock (_sync)
            {
                _values[key] = value;
                // Re-adding a key replaces its value and restarts its lifetime.
                _added[key] = DateTime.UtcNow;
            }
        }

        public bool ContainsKey(object key)
        {
            lock (_sync)
            {
                return _added.ContainsKey(key) && !_IsExpired(key);
            }
        }

        public List<object> GetKeys()
        {
            lock (_sync)
            {
                return _added.Keys.Where(k => !_IsExpired(k)).ToList();
            }
        }

        bool _IsExpired(object key)
        {
            // The test is inclusive: with the 60 s default an entry aged exactly 60 s is already
            // expired. Callers hold _sync.
            return DateTime.UtcNow - _added[key] >= ExpirationTime;
        }

        void _RemoveExpired()
        {
            lock (_sync)
            {
                // ToList copies the expired keys first so _added is not changed while it is
                // enumerated.
                foreach (object key in _added.Keys.Where(_IsExpired).ToList())
                {
                    _added.Remove(key);
                    _values.Remove(key);
                }
            }
        }
    }
}
