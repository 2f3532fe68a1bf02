/*
 * Builds an in-memory index of recording timestamps for one camera, so callers can ask which days,
 * hours and minutes of a month hold frames and which frames fall in a given minute. Convert fills
 * it in two passes: first it gathers per-hour minute flags, then it writes them into one
 * VideoFileTableMonthLimited per "yyyyMM" key and appends each frame to a per-minute list. Until
 * Convert runs the tables are empty, and the Get methods return empty arrays or lists.
 * _GetFirstOrLastDay walks years, months and days in those month tables to find the earliest or
 * latest day with frames. Each nested month table holds 32 day slots, each with a 24-by-camera
 * grid of hour objects carrying 60 minute flags and Cached flags that mark which slots have been
 * written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.Utilities;

/*
INDEXED DATA STRUCTURE:
                           Min = 1/0    Hr = 1/0
{ Month -> -> -> -> -> -> [Day] -> -> -> -> [Hour] -> -> -> [Minute] }
E.G.           20151103 =  { ... }
14NOV15:10  20151114 = { 1, ..., 1 } ->>- { 0,1,1,0,1,...,1,0 } -->- { 0,0,...0,0,1,1,1,...,1,0,0 }
14NOV15:11  20151114 = { 1, ..., 1 } ->>- { 0,1,1,0,1,...,1,0 } -->- { 0,0,...0,0,1,1,1,...,1,0,0 }
14NOV15:12  20151114 = { 1, ..., 1 } ->>- { 0,1,1,0,1,...,1,0 } -->- { 0,0,...0,0,1,1,1,...,1,0,0 }
15NOV15:11  20151115 = { 1, ..., 1 } ->>- { 0,1,1,0,1,...,1,0 } -->- { 0,0,...0,0,1,1,1,...,1,0,0 }
15NOV15:12  20151115 = { 1, ..., 1 } ->>- { 0,1,1,0,1,...,1,0 } -->- { 0,0,...0,0,1,1,1,...,1,0,0 }
15NOV15:13  20151115 = { 1, ..., 1 } ->>- { 0,1,1,0,1,...,1,0 } -->- { 0,0,...0,0,1,1,1,...,1,0,0 }
*/
namespace ValriRen.NVR.VideoDatabase
{
    public class VideoFileTable
    {
        /// <summary>
        /// Dictionary keys come from these formats; for example 14 Nov 2015 10:05 gives month key
        /// "201511", hour key "2015111410" and minute key "201511141005".
        /// </summary>
        private const string FORMAT_DATE = "yyyyMM";
        private const string FORMAT_DATEHOUR = "yyyyMMddHH";
        private const string FORMAT_DATEHOURMINUTE = "yyyyMMddHHmm";

        /// <summary>
        /// Set by Convert to the same list it was passed.
        /// </summary>
        public List<DateTime> FrameList { get; set; }
        public int CameraID { get; set; }

        /// <summary>
        /// One month table per "yyyyMM" key, created the first time a timestamp in that month is
        /// seen.
        /// </summary>
        private Dictionary<string, VideoFileTableMonthLimited> _image_table = new Dictionary<string, VideoFileTableMonthLimited>();
        /// <summary>
        /// Frames grouped by "yyyyMMddHHmm" key, in the order they appear in the list passed to
        /// Convert.
        /// </summary>
        private Dictionary<string, List<MinuteFrameInformation>> _minute_framecount = new Dictionary<string, List<MinuteFrameInformation>>();
        private int _max_cameras = 0;

        public VideoFileTable(int camera_id)
        {
            // Every month table gets a single camera column, so Convert and all the getters use
            // camera index 0.
            this._max_cameras = 1;
            this.CameraID = camera_id;
        }

        /// <summary>
        /// Earlier contents are kept: month tables are reused and minute lists are appended to,
        /// while FrameList is replaced.
        /// </summary>
        public void Convert(List<DateTime> listof_datetime)
        {
            this.FrameList = listof_datetime;

            // collect the minutes with recordings for each hour
            Dictionary<string, bool[]> minutes_by_hour = new Dictionary<string, bool[]>();
            // This first pass has to finish before any Add call, because Add replaces an hour's
            // whole minute array; each array must already hold every minute of that hour.
            for (int index1 = 0; index1 < listof_datetime.Count; index1++)
            {
                string hour_key = listof_datetime[index1].ToString(FORMAT_DATEHOUR);
                if (!minutes_by_hour.ContainsKey(hour_key))
                {
                    minutes_by_hour.Add(hour_key, this._InitMiniteArray());
                }
                // The minute value 0-59 is used directly as the index into the 60-entry array.
                minutes_by_hour[hour_key][listof_datetime[index1].Minute] = true;
            }

            // Second pass: month table, then hour minutes, then the per-minute frame list, once
            // per timestamp in list order.
            for (int index1 = 0; index1 < listof_datetime.Count; index1++)
            {
                string month_key = listof_datetime[index1].ToString(FORMAT_DATE);
                if (!this._image_table.ContainsKey(month_key))
                {
                    this._image_table.Add(month_key, new VideoFileTableMonthLimited(this._max_cameras));
                }

                string hour_key = listof_datetime[index1].ToString(FORMAT_DATEHOUR);
                // Every frame in the same hour passes the same array object, so all of them store
                // one shared array; repeated calls for that hour write identical data.
                this._image_table[month_key].Add(listof_datetime[index1], 0, minutes_by_hour[hour_key]);

                string minute_key = listof_datetime[index1].ToString(FORMAT_DATEHOURMINUTE);
                if (!this._minute_framecount.ContainsKey(minute_key))
                {
                    this._minute_framecount[minute_key] = new List<MinuteFrameInformation>();
                }

                MinuteFrameInformation frame_info = new MinuteFrameInformation();
                frame_info.TimeInformation = listof_datetime[index1];
                // Position is 1-based within FrameList; the third timestamp gets 3.
                frame_info.Position = index1 + 1;
                this._minute_framecount[minute_key].Add(frame_info);
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes a caller makes show up in later
        /// calls; an unknown minute gets a new empty list.
        /// </summary>
        public List<MinuteFrameInformation> GetFrames(DateTime datetime)
        {
            List<MinuteFrameInformation> frames;
            if (this._minute_framecount.ContainsKey(datetime.ToString(FORMAT_DATEHOURMINUTE)))
            {
                frames = this._minute_framecount[datetime.ToString(FORMAT_DATEHOURMINUTE)];
            }
            else
            {
                frames = new List<MinuteFrameInformation>();
            }

            return frames;
        }

        /// <summary>
        /// Flags for the 60 minutes of the date's hour on camera 0; length 0 if the month is
        /// unknown, all false if that day or hour has no frames.
        /// </summary>
        public bool[] GetMinutes(DateTime datetime)
        {
            bool[] minutes = new bool[0];
            if (this._image_table.ContainsKey(datetime.ToString(FORMAT_DATE)))
            {
                minutes = this._image_table[datetime.ToString(FORMAT_DATE)].GetMinutes(datetime, 0);
            }

            return minutes;
        }

        /// <summary>
        /// 24 hour flags for the date's day on camera 0, or length 0 if the month has no table.
        /// </summary>
        public bool[] GetHours(DateTime datetime)
        {
            bool[] hours = new bool[0];
            if (this._image_table.ContainsKey(datetime.ToString(FORMAT_DATE)))
            {
                hours = this._image_table[datetime.ToString(FORMAT_DATE)].GetHours(datetime, 0);
            }

            return hours;
        }

        /// <summary>
        /// 32 day flags for the date's month, with day N at index N-1, or length 0 when the month
        /// has no table.
        /// </summary>
        public bool[] GetDays(DateTime datetime)
        {
            bool[] days = new bool[0];
            if (this._image_table.ContainsKey(datetime.ToString(FORMAT_DATE)))
            {
                days = this._image_table[datetime.ToString(FORMAT_DATE)].GetDays();
            }

            return days;
        }

        public DateTime GetFirstDay()
        {
            DateTime first_day = this._GetFirstOrLastDay(true);
            return first_day;
        }

        public DateTime GetLastDay()
        {
            DateTime last_day = this._GetFirstOrLastDay(false);
            return last_day;
        }

        /// <summary>
        /// Searches year, then month, then day, moving up for the first day or down for the last,
        /// and stops each level at the first match.
        /// </summary>
        public DateTime _GetFirstOrLastDay(bool firstday)
        {
            int step = firstday ? 1 : -1;
            // The start value comes from DateTime.Now through DateAndTime.DateTimeTime and is
            // returned unchanged when the table is empty.
            DateTime day = DateAndTime.DateTimeTime(DateTime.Now, 0, 0, 0, 0);

            if (this._image_table.Count > 0)
            {
                List<string> years = new List<string>();
                List<string> months = new List<string>();
                foreach (string key in this._image_table.Keys)
                {
                    // Only 6-character keys are used; each one adds its 4-digit year and the full
                    // month key.
                    if (key.Length == FORMAT_DATE.Length)
                    {
                        years.Add(key.Substring(0, 4));
                        months.Add(key);
                    }
                }

                //Year
                int year = firstday ? 1900 : 2200;
                // The first step tests 1901 going up or 2199 going down; moving past 2200 or below
                // 1900 ends the search as not found.
                bool not_found = false;
                do
                {
                    year += step;
                    if (year > 2200) { not_found = true; }
                    if (year < 1900) { not_found = true; }
                } while (!years.Contains(year.ToString()) && !not_found);

                if (!not_found)
                {
                    day = DateAndTime.DateTimeDate(day, year);

                    //Month
                    int month = firstday ? 0 : 13;
                    string month_text = string.Empty;
                    // Months are tested 1 to 12 for the first day and 12 down to 1 for the last.
                    do
                    {
                        month += step;
                        if (month > 12) { not_found = true; }
                        if (month < 1) { not_found = true; }
                        // Zero-padding makes the candidate match "yyyyMM" keys; year 2015 and
                        // month 3 give "201503".
                        month_text = month.ToString().Length < 2 ? "0" + month.ToString() : month.ToString();
                    } while (!months.Contains(year.ToString() + month_text) && !not_found);

                    if (!not_found)
                    {
                        // The day-of-month still comes from the start date, so it is clamped to
                        // the target month's length before the month changes at 236; otherwise a
                        // day such as 31 would not fit a 30-day month.
                        if (day.Day > DateTime.DaysInMonth(year, month))
                        {
                            day = DateAndTime.DateTimeDate(day, day.Year, day.Month, DateTime.DaysInMonth(year, month));
                        }
                        day = DateAndTime.DateTimeDate(day, year, month);

                        //Day
                        int day_number = firstday ? 0 : DateTime.DaysInMonth(day.Year, day.Month) + 1;
                        // Day numbers run 1 up to the month length for the first day, or from the
                        // month length down to 1 for the last. The loop ends at the first day
                        // whose flag is set in that month's table.
                        do
                        {
                            day_number += step;
                            if (day_number > 31) { not_found = true; }
                            if (firstday)
                            {
                                if (day_number > DateTime.DaysInMonth(day.Year, day.Month)) { not_found = true; }
                            }
                            else
                            {
                                if (day_number > DateTime.DaysInMonth(day.Year, day.Month)) { day_number--; }
                            }
                            // Running below day 1 or past the month length means no enabled day
                            // was found in the chosen month.
                            if (day_number < 1) { not_found = true; }
                            if (!not_found)
                            {
                                day = DateAndTime.DateTimeDate(day, year, month, day_number);
                            }
                        } while (!not_found && !this._image_table[day.ToString(FORMAT_DATE)].DayHasImages(day));

                        if (!not_found)
                        {
                            day = DateAndTime.DateTimeDate(day, year, month, day_number);
                        }
                    }
                }

                // Any level that failed returns the current time rather than a day at the start of
                // its date.
                if (not_found)
                {
                    day = DateTime.Now;
                }
            }

            return day;
        }

        /// <summary>
        /// 60 false flags, one per minute 0-59.
        /// </summary>
        private bool[] _InitMiniteArray()
        {
            bool[] minutes = new bool[60];
            for (int index1 = 0; index1 < minutes.Length; index1++)
            {
                minutes[index1] = false;
            }

            return minutes;
        }

        /// <summary>
        /// One frame in a minute list: its timestamp and its 1-based position in FrameList; the
        /// defaults are DateTime's default value and 0 until Convert sets them.
        /// </summary>
        public class MinuteFrameInformation
        {
            public DateTime TimeInformation { get; set; }
            public int Position { get; set; }
            public MinuteFrameInformation() 
            {
                this.TimeInformation = new DateTime();
                this.Position = 0;
            }

        }
        /// <summary>
        /// Recording flags for one month: 32 day slots, where day N uses index N-1, each holding a
        /// [hour, camera] grid of Hours objects with 60 minute flags. Date-based methods index by
        /// date.Day - 1 and date.Hour, and a camera index at or beyond the camera count throws.
        /// </summary>
        [Serializable()]
        public class VideoFileTableMonthLimited
        {
            /// <summary>
            /// Default of 32, replaced by the constructor's value.
            /// </summary>
            int _max_cameras = 32;
            Days[] _days = new Days[32]; // 1-31
            public VideoFileTableMonthLimited(int max_cameras)
            {
                this._ImageTable(max_cameras);
            }

            /// <summary>
            /// Builds every day slot again with new Hours objects, all false and uncached; calling
            /// it on a filled table discards its data.
            /// </summary>
            public void _ImageTable(int max_cameras)
            {
                this._max_cameras = max_cameras;

                for (int index1 = 0; index1 < this._days.Length; index1++)
                {
                    this._days[index1] = new Days();

                    // Init Hours
                    this._days[index1].Hours = new Hours[24, this._max_cameras];
                    for (int index3 = 0; index3 < this._max_cameras; index3++)
                    {
                        for (int index2 = 0; index2 < 24; index2++)
                        {
                            // init hours
                            this._days[index1].Hours[index2, index3] = new Hours(false);
                        }
                    }


                }
            }

            public int GetMaximumCameras()
            {
                int max_cameras = this._max_cameras;
                return max_cameras;
            }

            /// <summary>
            /// True as soon as any element is set; an empty array gives false.
            /// </summary>
            private bool _IsAnyTrue(bool[] data)
            {
                bool true_value = false;
                for (int index1 = 0; index1 < data.Length; index1++)
                {
                    if (data[index1])
                    {
                        true_value = true;
                        break;
                    }
                }



                bool returnThis = true_value;
                return returnThis;
            }

            /// <summary>
            /// True if any element of the 2-D grid is set; an empty grid gives false.
            /// </summary>
            private bool _IsAnyTrue(bool[,] data)
            {
                bool true_value = false;
                for (int index1 = 0; index1 <= data.GetUpperBound(0); index1++)
                {
                    for (int index2 = 0; index2 <= data.GetUpperBound(1); index2++)
                    {
                        if (data[index1, index2])
                        {
                            true_value = true;
                            break;
                        }
                    }
                }

                return true_value;
            }

            /// <summary>
            /// Copies day flags in order, where index 0 is day 1; entries past the 32 slots are
            /// ignored, and each copied slot is marked Cached.
            /// </summary>
            public void Add(bool[] days)
            {
                for (int index1 = 0; index1 < days.Length; index1++)
                {
                    if (index1 < this._days.Length)
                    {
                        this._days[index1].Enabled = days[index1];
                    }
                }
            }

            /// <summary>
            /// The grid is indexed [hour, camera]. The day flag becomes true only if some grid
            /// entry is true, and it replaces any earlier value.
            /// </summary>
            public void Add(DateTime date, bool[,] hours)
            {
                int index1 = date.Day - 1;
                this._days[index1].Enabled = this._IsAnyTrue(hours);
                // Bounds are clipped to 24 hours and to the camera count; hours or cameras the
                // grid does not cover keep their earlier flags.
                int ubound1 = hours.GetUpperBound(1) + 1;
                if (ubound1 > this._max_cameras)
                {
                    ubound1 = this._max_cameras;
                }
                int ubound0 = hours.GetUpperBound(0) + 1;
                if (ubound0 > 24)
                {
                    ubound0 = 24;
                }
                for (int index3 = 0; index3 < ubound1; index3++)
                {
                    for (int index2 = 0; index2 < ubound0; index2++)
                    {
                        // init hours
                        this._days[index1].Hours[index2, index3].Enabled = hours[index2, index3];
                    }
                }

            }

            /// <summary>
            /// Same as the grid overload but for one camera column; entries past 24 are ignored.
            /// </summary>
            public void Add(DateTime date, bool[] hours, int camera)
            {
                int index1 = date.Day - 1;
                this._days[index1].Enabled = this._IsAnyTrue(hours);
                int ubound0 = hours.GetUpperBound(0) + 1;
                if (ubound0 > 24)
                {
                    ubound0 = 24;
                }

                for (int index2 = 0; index2 < ubound0; index2++)
                {
                    // init hours
                    this._days[index1].Hours[index2, camera].Enabled = hours[index2];
                }
            }

            /// <summary>
            /// Marks the date's hour as enabled even when every minute is false. It stores the
            /// given array rather than a copy, and sets the day flag from this array alone,
            /// replacing what earlier calls set.
            /// </summary>
            public void Add(DateTime date, int camera, bool[] minute)
            {
                int day_index = date.Day - 1;
                int hr_index = date.Hour;

                this._days[day_index].Enabled = this._IsAnyTrue(minute);
                this._days[day_index].Hours[hr_index, camera].Enabled = true;
                this._days[day_index].Hours[hr_index, camera].Minutes = minute;
                this._days[day_index].Hours[hr_index, camera].MinutesCached = true;
            }

            /// <summary>
            /// A new array built on each call; DayHasImages and _GetLowestIndexTrue depend on it.
            /// </summary>
            public bool[] GetDays()
            {
                bool[] days = new bool[this._days.Length];
                for (int index1 = 0; index1 < this._days.Length; index1++)
                {
                    days[index1] = this._days[index1].Enabled;
                }

                return days;
            }

            /// <summary>
            /// True only if all 32 day slots have been written through an Add; every slot no Add
            /// reached keeps it false.
            /// </summary>
            public bool AreDaysCached()
            {
                bool are_cached = true;
                for (int index1 = 0; index1 < this._days.Length; index1++)
                {
                    are_cached = this._days[index1].Cached;
                    if (!are_cached) { break; }
                }

                return are_cached;
            }

            public bool AreDaysCached(DateTime date)
            {
                int index1 = date.Day - 1;
                bool are_cached = this._days[index1].Cached;

                return are_cached;
            }

            /// <summary>
            /// All false whenever the day flag is off, even if hour flags were set.
            /// </summary>
            public bool[] GetHours(DateTime date, int camera)
            {
                int index1 = date.Day - 1;
                bool[] hours = new bool[24];
                if (this._days[index1].Enabled)
                {
                    for (int index2 = 0; index2 < hours.Length; index2++)
                    {
                        hours[index2] = this._days[index1].Hours[index2, camera].Enabled;
                    }
                }

                return hours;
            }

            /// <summary>
            /// False if the day was never written; otherwise true only if every one of the 24 hours
            /// for that camera has had Enabled set.
            /// </summary>
            public bool AreHoursCached(DateTime date, int camera)
            {
                bool are_cached = false;
                int index1 = date.Day - 1;
                if (this._days[index1].Cached)
                {
                    for (int index3 = 0; index3 <= this._days[index1].Hours.GetUpperBound(0); index3++)
                    {
                        are_cached = this._days[index1].Hours[index3, camera].Cached;
                        if (!are_cached) { break; }
                    }
                }

                return are_cached;
            }

            /// <summary>
            /// Returns the stored minute array itself when both the day and the hour are enabled,
            /// otherwise a new all-false array.
            /// </summary>
            public bool[] GetMinutes(DateTime date, int camera)
            {

                int day_index = date.Day - 1;
                int hr_index = date.Hour;

                bool[] returnThis = new bool[60];
                if (this._days[day_index].Enabled)
                {
                    if (this._days[day_index].Hours[hr_index, camera].Enabled)
                    {
                        returnThis = this._days[day_index].Hours[hr_index, camera].Minutes;
                    }
                }
                return returnThis;
            }

            /// <summary>
            /// Reports only whether a minute array was assigned to that hour; a day never written
            /// gives false.
            /// </summary>
            public bool AreMinutesCached(DateTime date, int camera)
            {
                bool are_cached = false;
                int day_index = date.Day - 1;
                int hr_index = date.Hour;

                if (this._days[day_index].Cached)
                {
                    are_cached = this._days[day_index].Hours[hr_index, camera].MinutesCached;
                }

                return are_cached;
            }

            public bool DayHasImages(DateTime date)
            {
                bool has_images = false;
                has_images = this.GetDays()[date.Day - 1];

                return has_images;
            }

            /// <summary>
            /// Reads the hour flag through GetHours, so it is false when the day flag is off.
            /// </summary>
            public bool HourHasImages(DateTime date, int camera)
            {
                bool has_images = false;

                has_images = this.GetHours(date, camera)[date.Hour];

                return has_images;
            }

            /// <summary>
            /// Checks each camera column in turn and stops at the first one with frames.
            /// </summary>
            public bool HourHasImages(DateTime date)
            {
                bool has_images = false;
                for (int index1 = 0; index1 < this._max_cameras; index1++)
                {
                    has_images = this.HourHasImages(date, index1);
                    if (has_images) { break; }
                }
                return has_images;
            }

            /// <summary>
            /// Only ranges inside one calendar date with to_date not before from_date are checked;
            /// anything else returns false.
            /// </summary>
            public bool HourHasImages(DateTime from_date, DateTime to_date, int camera)
            {
                bool has_images_bool = false;
                if (to_date.Date == from_date.Date && to_date >= from_date)
                {
                    TimeSpan diff = (to_date.Subtract(from_date));
                    // Whole hours are truncated: 10:30 to 12:15 gives 1.75, so count is 1 and only
                    // hours 10 and 11 are tested.
                    int count = (int)diff.TotalHours;
                    for (int index1 = 0; index1 <= count; index1++)
                    {
                        has_images_bool = this.HourHasImages(from_date.AddHours(index1), camera);
                        if (has_images_bool) { break; }
                    }
                }

                return has_images_bool;
            }

            public bool MinuteHasImages(DateTime date, int camera)
            {
                bool has_images = false;

                has_images = this.GetMinutes(date, camera)[date.Minute];

                return has_images;
            }

            /// <summary>
            /// Same rules as the hour range version, but steps through minutes.
            /// </summary>
            public bool MinuteHasImages(DateTime from_date, DateTime to_date, int camera)
            {
                bool has_images_bool = false;

                if (to_date.Date == from_date.Date && to_date >= from_date)
                {
                    TimeSpan diff = (to_date.Subtract(from_date));
                    // 10:05:30 to 10:07:10 gives about 1.67 minutes, so count is 1 and only
                    // minutes 5 and 6 are tested.
                    int count = (int)diff.TotalMinutes;
                    for (int index1 = 0; index1 <= count; index1++)
                    {
                        has_images_bool = this.MinuteHasImages(from_date.AddMinutes(index1), camera);
                        if (has_images_bool) { break; }
                    }
                }

                return has_images_bool;
            }

            /// <summary>
            /// Joins the flags with the given texts; for example {true,false,true} with ",", "1",
            /// "0" gives "1,0,1".
            /// </summary>
            public string ToString(bool[] b, string delimiter, string true_text, string false_text)
            {
                string delimited_string = string.Empty;
                for (int index1 = 0; index1 < b.Length; index1++)
                {
                    if (!string.IsNullOrEmpty(delimited_string)) { delimited_string += delimiter; } //add delimiter after first pass
                    delimited_string += (b[index1] ? true_text : false_text);
                }

                return delimited_string;
            }

            public string ToString(bool[] b)
            {
                string delimited_string = ToString(b, ",", "1", "0");
                return delimited_string;
            }

            /// <summary>
            /// Split keeps empty entries; every token that is not exactly true_text becomes false,
            /// so false_text is never compared. "1,0,1" gives {true,false,true}, and an empty
            /// string gives one false entry.
            /// </summary>
            public bool[] FromString(string delimited_string, string delimiter, string true_text, string false_text)
            {
                bool[] tf_values = new bool[0];
                string[] split = new string[] { delimiter };
                string[] strings = delimited_string.Split(split, System.StringSplitOptions.None);
                tf_values = new bool[strings.Length];
                for (int index1 = 0; index1 < tf_values.Length; index1++)
                {
                    tf_values[index1] = false;
                    if (strings[index1] == true_text) { tf_values[index1] = true; }
                }

                return tf_values;
            }

            public bool[] FromString(string delimited_string)
            {
                bool[] b = this.FromString(delimited_string, ",", "1", "0");
                return b;
            }

            /// <summary>
            /// Scans from the end toward the start, overwriting the result each time a flag is set,
            /// so it ends at the lowest set index; {F,T,F,T} gives 1, and no set flags gives -1.
            /// </summary>
            private int _GetLowestIndexTrue(bool[] time)
            {
                int index = -1;
                for (int index1 = (time.Length - 1); index1 >= 0; index1--)
                {
                    if (time[index1])
                    {
                        index = index1;
                    }
                }

                return index;
            }

            /// <summary>
            /// Compares the date with the earliest recording in this month, level by level. A later
            /// day, or a later hour on that day, is accepted. On the earliest hour itself, the
            /// minute must be strictly greater than the first recorded minute. With day 14, hour 10
            /// and minute 5 recorded, 14th 10:05 gives false, 10:06 gives true and 15th anything
            /// gives true.
            /// </summary>
            public bool IsOnOrAfterOldestTimeWithRecording(DateTime date, int camera)
            {
                bool date_is_valid = false;

                //Month
                int lowest_index_day = this._GetLowestIndexTrue(this.GetDays());
                // No recorded day in the month, or no hours for this camera on the earliest day,
                // leaves the result false.
                if (lowest_index_day > -1)
                {
                    if (date.Day >= (lowest_index_day + 1))
                    {
                        // date is on of after day with recordings

                        if (date.Day == (lowest_index_day + 1))
                        {
                            // on day of recordings

                            //Hour
                            int lowest_index_hrs = this._GetLowestIndexTrue(this.GetHours(date, camera));
                            if (lowest_index_hrs > -1)
                            {
                                if (date.Hour >= lowest_index_hrs)
                                {
                                    // date is on or after hour with recordings

                                    if (date.Hour == lowest_index_hrs)
                                    {
                                        // on hour of recordings

                                        //Minute
                                        int lowest_index_min = this._GetLowestIndexTrue(this.GetMinutes(date, camera));
                                        if (lowest_index_min > -1)
                                        {
                                            date_is_valid = (date.Minute > lowest_index_min);
                                        }
                                    }
                                    else
                                    {
                                        //after hour of recordings
                                        date_is_valid = true;
                                    }
                                }
                            }

                        }
                        else
                        {
                            // date is after  day with recordings
                            date_is_valid = true;
                        }
                    }
                }

                return date_is_valid;
            }
            /// <summary>
            /// One hour cell: an enabled flag, 60 minute flags and two flags recording whether each
            /// has been assigned.
            /// </summary>
            [Serializable()]
            private class Hours
            {
                bool[] _Minutes; // 0-59
                /// <summary>
                /// Assigning a value also sets Cached, so Cached tells whether the hour was ever
                /// written.
                /// </summary>
                public bool Enabled
                {
                    get
                    {
                        bool _enabled = this._Enabled;
                        return _enabled;
                    }

                    set
                    {
                        this._Enabled = value;
                        this.Cached = true;
                    }
                }

                bool _Enabled = false;
                /// <summary>
                /// Assigning an array sets MinutesCached and stores the caller's array, not a copy.
                /// </summary>
                public bool[] Minutes
                {
                    get
                    {
                        bool[] min = this._Minutes;
                        return min;
                    }

                    set
                    {
                        this._Minutes = value;
                        this.MinutesCached = true;
                    }
                }

                public bool Cached { get; set; }
                public bool MinutesCached { get; set; }

                /// <summary>
                /// _Enabled is set directly, so a new cell starts with Cached false whatever its
                /// enabled value.
                /// </summary>
                public Hours(bool enabled)
                {
                    this.Cached = false;
                    this._Minutes = new bool[60];
                    this._Enabled = enabled;
                    for (int index1 = 0; index1 < 60; index1++)
                    {
                        // Writes elements through the getter, so MinutesCached stays false.
                        this.Minutes[index1] = false;
                    }
                }
            }

            /// <summary>
            /// One day slot: an enabled flag that marks Cached when assigned, and the [hour,
            /// camera] grid filled in by _ImageTable.
            /// </summary>
            private class Days
            {
                bool _Enabled = false;
                public bool Enabled
                {
                    get
                    {
                        bool _enabled = this._Enabled;
                        return _enabled;
                    }

                    set
                    {
                        this._Enabled = value;
                        this.Cached = true;
                    }
                }

                public Hours[,] Hours { get; set; }
                public bool Cached { get; set; }

                public Days()
                {
                    this.Cached = false;
                }
            }

            
        }
    }
}
