using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Events per second per key, counted over the last second.
    /// </summary>
    public class FrequencyCalculator
    {
        readonly Dictionary<int, Queue<long>> _events = new Dictionary<int, Queue<long>>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly object _sync = new object();

        /// <summary>
        /// Records one event for key and returns the key's events in the last second.
        /// </summary>
        public float LogActivity(int key)
        {
            lock (_sync)
            {
                Queue<long> queue;
                if (!_events.TryGetValue(key, out queue))
                {
                    queue = new Queue<long>();
                    _events[key] = queue;
                }
                queue.Enqueue(_clock.ElapsedMilliseconds);
                return _Count(queue);
            }
        }

        /// <summary>
        /// Events of all keys in the last second.
        /// </summary>
        public float GetTotalFPS()
        {
            lock (_sync)
            {
                return _events.Values.Sum(q => _Count(q));
            }
        }

        int _Count(Queue<long> queue)
        {
            long now = _clock.ElapsedMilliseconds;
            while (queue.Count > 0 && now - queue.Peek() >= 1000)
            {
                queue.Dequeue();
            }
            return queue.Count;
        }
    }
}
