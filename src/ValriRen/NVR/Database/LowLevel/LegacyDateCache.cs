/*
 * Keeps an in-memory, process-wide record of which calendar days are known for each datapath, with
 * paths compared case-insensitively. Every stored value is cut to its date part, so queries and
 * removals ignore the time of day. All access goes through one lock, and a day can be checked
 * against one path or against all paths at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.Database.LowLevel
{
    public static class LegacyDateCache
    {
        #region Variables / Constructor
        static System.StringComparer comparer = System.StringComparer.OrdinalIgnoreCase;
        static Dictionary<string, List<DateTime>> _dates = new Dictionary<string, List<DateTime>>(comparer);
        static Object _sync = new Object();
        #endregion

        #region Public
        public static void Add(string datapath, DateTime date)
        {
            if (!string.IsNullOrEmpty(datapath))
            {
                lock (_sync)
                {
                    if (!_dates.ContainsKey(datapath))
                    {
                        _dates[datapath] = new List<DateTime>();
                    }

                    // Days are deduplicated per path here, so adding 10:00 and 18:30 on the same
                    // day stores one entry.
                    if (!_dates[datapath].Contains(date.Date))
                    {
                        _dates[datapath].Add(date.Date);
                    }
                }
            }


        }
        public static void Add(string datapath, List<DateTime> dates)
        {
            if (!string.IsNullOrEmpty(datapath))
            {
                lock (_sync)
                {
                    if (!_dates.ContainsKey(datapath))
                    {
                        _dates[datapath] = new List<DateTime>();
                    }
                    // Unlike the single-date overload, this appends without checking, so a day
                    // already present is stored again.
                    _dates[datapath].AddRange(dates.Select(d => d.Date));

                }
            }


        }
        public static bool Exists(string datapath, DateTime date)
        {
            bool result=false;

            if (!string.IsNullOrEmpty(datapath))
            { 
                lock (_sync)
                {
                    result = _dates.ContainsKey(datapath) && _dates[datapath].Contains(date.Date);
                }
            }
            return result;
        }

        public static bool Exists( DateTime date)
        {
            bool result = false;

            lock (_sync)
            {
                // Flattens every path's list, so the answer is true if any path holds the day.
                result = _dates.SelectMany(d => d.Value).Contains(date.Date);
            }
            return result;
        }

        public static void Remove(DateTime date)
        {
            lock(_sync)
            {
                foreach (var key in _dates.Keys)
                {
                    // Only matching days are removed; a path whose list becomes empty keeps its
                    // key.
                    _dates[key].RemoveAll(d => d == date.Date);
                }
            }
        }

        #endregion


    }
}
