/*
 * Holds the data types that describe when scheduled work runs: a one-off start and end moment, a
 * weekly recurrence over chosen days within a time-of-day window, and a repeat interval.
 * SchedulerItem pairs a list of such schedules with a WaitCallback and its state object. Every
 * time check compares against the local clock at the moment it is called, so its answer changes as
 * time passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ValriRen.NVR.UI.InternalScheduler {
    public class SchedulerItem {
        public string ID { get; set; }
        public WaitCallback CallBack { get; set; }
        public object Data { get; set; }
        public List<ScheduleParameters> Schedules { get; set; }
        public SchedulerItem(List<ScheduleParameters> schedules, WaitCallback cb, object data) {
            _SchedulerItem(schedules, cb, data);
        }
        public SchedulerItem(ScheduleParameters schedule, WaitCallback cb, object data) {
            _SchedulerItem(new List<ScheduleParameters>() { schedule }, cb, data);
        }
        /// <summary>
        /// Both constructors call this; the single-schedule constructor first wraps its argument in
        /// a one-element list. ID is not set here.
        /// </summary>
        public void _SchedulerItem(List<ScheduleParameters> schedules, WaitCallback cb, object data) {
            Schedules = schedules;
            CallBack = cb;
            Data = data;
        }
    }
    [Serializable]
    public class StartDateTime {

        public DateTime DateAndTime { get; set; }
        public StartDateTime(DateTime start_time) {
            DateAndTime = start_time;
        }
        /// <summary>
        /// Defaults to the current local time, so IsPast turns true as soon as the clock moves on.
        /// </summary>
        public StartDateTime() {
            this.DateAndTime = DateTime.Now;
        }
        public bool IsPast() {
            return DateAndTime < DateTime.Now;
        }
        public override string ToString() {
            return DateAndTime.ToString();
        }
    }

    [Serializable]
    public class EndDateTime {
        public DateTime DateAndTime { get; set; }
        public EndDateTime() {
            this.DateAndTime = DateTime.Now;
        }
        public EndDateTime(DateTime end_time) {
            DateAndTime = end_time;
        }
        public bool IsPast() {
            return DateAndTime < DateTime.Now;
        }
        public override string ToString() {
            return DateAndTime.ToString();
        }
    }

    [Serializable]
    public class Recurring {
        public Dictionary<DayOfWeek, bool> DayOfTheWeek { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// All seven days are seeded with false so every DayOfWeek key exists before the indexer
        /// reads in IsDayOfWeekSelected and ToString.
        /// </summary>
        public Recurring() {
            DayOfTheWeek = new Dictionary<DayOfWeek, bool>();
            DayOfTheWeek[DayOfWeek.Friday] = false;
            DayOfTheWeek[DayOfWeek.Monday] = false;
            DayOfTheWeek[DayOfWeek.Saturday] = false;
            DayOfTheWeek[DayOfWeek.Sunday] = false;
            DayOfTheWeek[DayOfWeek.Thursday] = false;
            DayOfTheWeek[DayOfWeek.Tuesday] = false;
            DayOfTheWeek[DayOfWeek.Wednesday] = false;
        }

        public bool IsDayOfWeekSelected() {
            bool select = false;
            foreach (DayOfWeek dow in DayOfTheWeek.Keys) {
                if (DayOfTheWeek[dow]) {
                    select = true;
                    break;
                }
            }
            return select;
        }

        public bool IsToday() {
            bool istoday = false;
            if (DayOfTheWeek.ContainsKey(DateTime.Now.DayOfWeek)) {
                istoday = DayOfTheWeek[DateTime.Now.DayOfWeek];
            }
            return istoday;
        }

        /// <summary>
        /// Builds text such as "every Mon,Wed from &lt;start&gt; to &lt;end&gt;": each selected day
        /// is cut to its first three letters in dictionary enumeration order, and the times use the
        /// long time format. With no day selected it returns an empty string.
        /// </summary>
        public override string ToString() {
            string result = string.Empty;
            foreach (DayOfWeek dow in DayOfTheWeek.Keys) {
                if (DayOfTheWeek[dow]) {
                    if (!string.IsNullOrEmpty(result)) result += ",";
                    result += dow.ToString().Substring(0, 3);
                }
            }
            if (!string.IsNullOrEmpty(result)) {
                result = "every " + result;
                result = result + " from " + StartTime.ToLongTimeString() + " to " + EndTime.ToLongTimeString();
            }
            return result;
        }

        /// <summary>
        /// Compares only the time of day, ignoring the dates in StartTime and EndTime, and is
        /// inclusive at both ends: with 08:00 to 17:00, exactly 17:00 counts as within. Both
        /// comparisons must hold, so a window whose end is earlier than its start matches no time.
        /// </summary>
        public bool IsWithinTime() {
            bool result = false;
            bool from = TimeSpan.Compare(DateTime.Now.TimeOfDay, StartTime.TimeOfDay) >= 0;
            bool to = TimeSpan.Compare(DateTime.Now.TimeOfDay, EndTime.TimeOfDay) <= 0;
            bool within = from && to;
            if (within) {
                result = true;
            }
            return result;
        }
    }

    [Serializable]
    public class ScheduleInterval {

        public DateTime? LastTick { get; set; }

        //summary>
        // Represents a time interval.
        //</summary>

        public TimeSpan OccuranceInterval { get; set; }

        public override string ToString() {

            string result = "repeat every ";
            var ints = GetInterval();
            result = result + ints.Item2.ToString() + " " + ints.Item1;
            return result;
        }
        /// <summary>
        /// Picks the largest unit that divides the interval evenly, trying hours, then minutes,
        /// then seconds, and falling back to milliseconds. For 90 minutes TotalHours is 1.5, so
        /// minutes wins with 90 and ToString gives "repeat every 90 minutes". A zero interval fails
        /// every &gt; 0 test and yields milliseconds, 0.
        /// </summary>
        public Tuple<string, double> GetInterval() {
            string units = "milliseconds";
            double val = OccuranceInterval.TotalMilliseconds;
            if (OccuranceInterval.TotalHours > 0 && IsWholeNumber(OccuranceInterval.TotalHours)) {
                units = "hours"; val = OccuranceInterval.TotalHours;
            } else if (OccuranceInterval.TotalMinutes > 0 && IsWholeNumber(OccuranceInterval.TotalMinutes)) {
                units = "minutes"; val = OccuranceInterval.TotalMinutes;
            } else if (OccuranceInterval.TotalSeconds > 0 && IsWholeNumber(OccuranceInterval.TotalSeconds)) {
                units = "seconds"; val = OccuranceInterval.TotalSeconds;
            }
            var total = new Tuple<string, double>(units, val);
            return total;
        }
        // Returns true if the number is close enough to an integer
        private bool IsWholeNumber(double d) {
            // The tolerance is a hundred times the smallest positive double, so in practice only
            // exact whole numbers pass.
            const double epsilon = double.Epsilon * 100;
            return Math.Abs(d % 1) <= (epsilon);
        }
    }

}
