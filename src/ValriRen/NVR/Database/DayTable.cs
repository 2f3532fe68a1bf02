/*
 * Keeps one calendar day of recording intervals, keyed by record id, with a camera id and a start
 * and end time for each interval, and answers playback questions about them. Add cuts a multi-day
 * interval at midnight: the piece for this table's day is stored here, and the other days come
 * back as new DayTable objects in the out list. The first stored interval fixes the day, and later
 * intervals for a different day are not stored here. The coverage queries (hour, minute, second
 * and millisecond), the next and previous lookups and the oldest-data lookups all scan the same
 * dictionary and hand the per-interval tests to CameraRecord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.Utilities;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// All queries treat the stored times as belonging to Date and compare only their time-of-day
    /// parts. Date must therefore be set, which the first add does, before the next and previous
    /// lookups return anything.
    /// </summary>
    [Serializable]
    public class DayTable
    {
        /// <summary>
        /// Null until _Add stores the first interval, which sets it to that interval's start date.
        /// After that, only intervals starting on this date are kept, and GetNextDataID and
        /// GetPreviousDataID return empty lists while it is null.
        /// </summary>
        public DateTime? Date { get; set; }
        /// <summary>
        /// In the shown code this is only reset by the constructor and copied by Clone.
        /// </summary>
        public long? DataID { get; set; }

        /// <summary>
        /// Keyed by the record id passed to Add, so storing a second interval under an existing id
        /// replaces the first one instead of adding to it.
        /// </summary>
        private Dictionary<long, CameraRecord> _camera_records = new Dictionary<long, CameraRecord>();//ID, DateStart, DateEnd CameraRecord

        /// <summary>
        /// One stored interval for one camera. Its tests rebuild times on the interval's own start
        /// and end dates, so they assume start and end fall on the same day. Add(int, ...) ensures
        /// this by splitting at midnight.
        /// </summary>
        [Serializable]
        public class CameraRecord
        {
            public int CameraID { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }

            /// <summary>
            /// A new record defaults to camera id 255 and a zero-length interval at the current
            /// time; _Add overwrites all three values before storing it.
            /// </summary>
            public CameraRecord()
            {
                CameraID = 255;
                StartTime = DateTime.Now;
                EndTime = DateTime.Now;
            }

            public override string ToString()
            {
                string fStr = "yyyy-MMM-dd HH:mm:ss.fff";
                string str = "Camera ID : " + CameraID.ToString() + ", Start : " + StartTime.ToString(fStr) + ", End : " + EndTime.ToString(fStr) + ", Duration : " + EndTime.Subtract(StartTime).ToString();
                return str;
            }

            /// <summary>
            /// Inclusive range check on the hour components only. An interval from 10:50 to 12:05
            /// counts for hours 10, 11 and 12, even though it covers only ten minutes of hour 10.
            /// </summary>
            public bool HourHasData(int hour)
            {
                return (StartTime.Hour <= hour && EndTime.Hour >= hour);
            }

            /// <summary>
            /// The hour test is a cheap gate. The minute test then compares the requested minute
            /// with start and end rebuilt from only their hour and minute, so a partial minute
            /// counts. Example: interval 10:15:30–10:20:10 with hour 10, minute 15 gives 10:15
            /// &lt;= 10:15 &lt;= 10:20, which is true; comparing with the raw start of 10:15:30
            /// would give false.
            /// </summary>
            public bool MinuteHasData(int hour, int minute)
            {
                bool hasData = HourHasData(hour);
                if (hasData)
                {
                    DateTime dt = DateAndTime.DateTimeTime(StartTime, hour, minute, 0);
                    hasData = (DateAndTime.DateTimeTime(StartTime, StartTime.Hour, StartTime.Minute) <= dt && DateAndTime.DateTimeTime(EndTime, EndTime.Hour, EndTime.Minute) >= dt);
                }
                return hasData;
            }

            /// <summary>
            /// Same scheme one level finer: start and end are rebuilt without their milliseconds,
            /// so an interval starting at 10:15:30.400 counts for second 30.
            /// </summary>
            public bool SecondHasData(int hour, int minute, int second)
            {
                bool hasData = HourHasData(hour);
                if (hasData)
                {
                    DateTime dt = DateAndTime.DateTimeTime(StartTime, hour, minute, second);
                    hasData = (DateAndTime.DateTimeTime(StartTime, StartTime.Hour, StartTime.Minute, StartTime.Second) <= dt && DateAndTime.DateTimeTime(EndTime, EndTime.Hour, EndTime.Minute, EndTime.Second) >= dt);
                }
                return hasData;
            }

            /// <summary>
            /// Inclusive check at full precision: both ends are rebuilt with their own millisecond,
            /// so the requested instant must lie between start and end exactly.
            /// </summary>
            public bool MillisecondHasData(int hour, int minute, int second, int millisecond)
            {
                bool hasData = HourHasData(hour);
                if (hasData)
                {
                    DateTime dt = DateAndTime.DateTimeTime(StartTime, hour, minute, second, millisecond);
                    hasData = (dt <= DateAndTime.DateTimeTime(EndTime, EndTime.Hour, EndTime.Minute, EndTime.Second, EndTime.Millisecond) && dt >= DateAndTime.DateTimeTime(StartTime, StartTime.Hour, StartTime.Minute, StartTime.Second, StartTime.Millisecond));
                }
                return hasData;
            }

            /// <summary>
            /// Returns StartTime whenever the interval ends at or after the requested time, that
            /// is, the time falls inside the interval or the interval starts later. It returns null
            /// when the interval ended earlier. Example: for a request at 10:00:00.000, intervals
            /// 09:50–10:05 and 10:30–10:40 give 09:50 and 10:30, and GetNextDataID keeps the
            /// earliest.
            /// </summary>
            public DateTime? GetTimeIfGreaterAndWithin(int hour, int minute, int second, int millisecond)
            {
                DateTime? dt = null;
                DateTime spec = DateAndTime.DateTimeTime(StartTime, hour, minute, second, millisecond);
                if (spec >= StartTime && spec <= EndTime)
                {
                    dt = StartTime;
                }
                else if (StartTime >= spec)
                {
                    dt = StartTime;
                }

                return dt;
            }

            /// <summary>
            /// Returns the latest instant of this interval that is not after the requested time.
            /// That is EndTime if the interval has already ended, the requested time itself if it
            /// falls inside, and null if the interval starts later. Example: for a request at
            /// 10:00, interval 09:50–10:05 gives 10:00 and interval 09:00–09:10 gives 09:10.
            /// </summary>
            public DateTime? GetTimeIfLessThanAndWithin(int hour, int minute, int second, int millisecond)
            {
                DateTime? dt = null;
                DateTime spec = DateAndTime.DateTimeTime(StartTime, hour, minute, second, millisecond);
                if (spec >= EndTime)
                {
                    dt = EndTime;
                }
                else if (spec >= StartTime)
                {
                    dt = spec;
                }

                return dt;
            }

            private DateTime ZeroOutSeconds(DateTime dt)
            {
                DateTime dt_new = DateAndTime.DateTimeTime(dt, dt.Hour, dt.Minute, 0, 0);
                return dt_new;
            }

            private DateTime ZeroOutMilliseconds(DateTime dt)
            {
                DateTime dt_new = DateAndTime.DateTimeTime(dt, dt.Hour, dt.Minute, dt.Second, 0);
                return dt_new;
            }
        }
        public DayTable()
        {
            DataID = null;
        }

        /// <summary>
        /// Uses the application's long date format when Date is set, otherwise the default object
        /// text.
        /// </summary>
        public override string ToString()
        {
            string str = (Date.HasValue ? Date.Value.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATE_LONG_DISPLAYFORMATSTRING) : base.ToString());
            return str;
        }

        /// <summary>
        /// Shallow copy: the dictionary is new, but both tables hold the same CameraRecord objects.
        /// Changing a record's times through one table therefore changes it in the clone as well.
        /// </summary>
        public DayTable Clone()
        {
            DayTable e = new DayTable();
            e.Add(_camera_records);
            e.DataID = DataID;
            e.Date = Date;

            return e;
        }

        /// <summary>
        /// Replaces the whole dictionary with a copy of the given one rather than merging. It
        /// neither checks the records' dates nor updates Date.
        /// </summary>
        public void Add(Dictionary<long, CameraRecord> camera_records)
        {
            _camera_records = new Dictionary<long, CameraRecord>(camera_records);
        }

        /// <summary>
        /// Stores an interval for one camera under record_id, and nothing happens when start is
        /// after end. A same-day interval goes straight to _Add, which drops it, leaving the
        /// remainder empty, if this table already holds another day. A multi-day interval is walked
        /// one day at a time, and every piece keeps the same record_id.
        /// </summary>
        public void Add(int camera_id, DateTime start, DateTime end, long record_id, out List<DayTable> remainder_daytables)
        {
            remainder_daytables = new List<DayTable>();
            if (start <= end)
            {
                if (start.Date == end.Date)
                {
                    _Add(camera_id, start, end, record_id);
                }
                else
                {
                    // Example: with Date unset, an interval from 22:00 on day 1 to 01:00 on day 3
                    // stores day 1 22:00–23:59:59.999 here, and this first piece sets Date. It
                    // returns two new tables holding day 2 00:00–23:59:59.999 and day 3
                    // 00:00–01:00.
                    DateTime dt = start;
                    while (dt.Date <= end.Date)
                    {
                        if (dt.Date != end.Date)
                        {
                            List<DayTable> remains = null;
                            // Non-final days end at the last millisecond of the day, which matches
                            // the millisecond resolution of the coverage tests.
                            DateTime dt_end = DateAndTime.DateTimeTime(dt, 23, 59, 59, 999);
                            if (_AddToThisInstance(dt.Date))
                            {
                                _Add(camera_id, dt, dt_end, record_id);
                            }
                            else
                            {
                                DayTable dt_new = new DayTable();
                                // This piece lies within one day, so the nested Add takes the
                                // single-day path and its own remainder list stays empty.
                                dt_new.Add(camera_id, dt, dt_end, record_id, out remains);
                                remainder_daytables.Add(dt_new);
                            }
                        }
                        else
                        {
                            List<DayTable> remains = null;
                            if (_AddToThisInstance(dt.Date))
                            {
                                _Add(camera_id, dt, end, record_id);
                            }
                            else
                            {
                                DayTable dt_new = new DayTable();
                                dt_new.Add(camera_id, dt, end, record_id, out remains);
                                remainder_daytables.Add(dt_new);
                            }
                        }
                        // Every day after the first starts at midnight rather than at the original
                        // start time of day.
                        dt = dt.AddDays(1);
                        dt = DateAndTime.DateTimeTime(dt, 0, 0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// True when this table has no day yet or already holds this day. The first case lets the
        /// first piece of a multi-day interval claim the table.
        /// </summary>
        private bool _AddToThisInstance(DateTime date)
        {
            bool add = !Date.HasValue;
            if (!add)
            {
                add = (Date.Value == date ? true : false);
            }
            return add;
        }

        /// <summary>
        /// Sets Date on the first call, then stores the interval only when start falls on Date;
        /// other intervals are ignored without error. The end time is not checked against start or
        /// against the day.
        /// </summary>
        private void _Add(int camera_id, DateTime start, DateTime end, long record_id)
        {
            if (!Date.HasValue)
            {
                Date = start.Date;
            }
            if (Date.Value == start.Date)
            {
                CameraRecord rec = new CameraRecord();
                rec.CameraID = camera_id;
                rec.StartTime = start;
                rec.EndTime = end;

                _camera_records[record_id] = rec;
            }
        }

        /// <summary>
        /// Merges another table's records by id through _Add. Records from another day are skipped,
        /// and ids already present here are overwritten with the other table's times in newly
        /// created CameraRecord objects.
        /// </summary>
        public void Add(DayTable daytable)
        {
            List<long> ids = daytable.GetDataIDs();
            foreach (long id in ids)
            {
                CameraRecord cr = daytable.GetCameraRecord(id);
                _Add(cr.CameraID, cr.StartTime, cr.EndTime, id);
            }
        }

        public bool Exists(long data_id)
        {
            bool exists = (_camera_records.ContainsKey(data_id) ? true : false);
            return exists;
        }

        /// <summary>
        /// An id that is not present leaves the dictionary unchanged.
        /// </summary>
        public void Remove(long data_id)
        {
            _camera_records.Remove(data_id);
        }

        public void Remove(List<long> data_id)
        {
            foreach (long d_id in data_id)
            {
                _camera_records.Remove(d_id);
            }
        }

        /// <summary>
        /// Removes whole records of the camera whose interval touches that minute, not just the
        /// minute itself; records of other cameras stay.
        /// </summary>
        public void Remove(int camera_id, int hour, int minute)
        {
            List<long> id = GetDataIDs(camera_id, hour, minute);
            Remove(id);
        }

        public void Remove(int camera_id, int hour)
        {
            List<long> id = GetDataIDs(camera_id, hour);
            Remove(id);
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public CameraRecord GetCameraRecord(long id)
        {
            CameraRecord cam_record = null;
            if (_camera_records.ContainsKey(id))
            {
                cam_record = _camera_records[id];
            }
            return cam_record;
        }

        /// <summary>
        /// Looks 1 ms past previous_time. The result is empty when Date is unset or that moment
        /// falls on another day, for example when previous_time is 23:59:59.999.
        /// </summary>
        public List<long> GetNextDataID(int camera_id, DateTime previous_time)
        {
            //For goint to the next recording when in playback mode.
            List<long> ids = new List<long>();
            DateTime dt = previous_time.AddMilliseconds(1);
            if (dt.Date == Date)
            {
                List<DateTime> possibles = new List<DateTime>();
                foreach (KeyValuePair<long, CameraRecord> pair in _camera_records)
                {
                    if (pair.Value.CameraID == camera_id)
                    {
                        DateTime? possible_time = pair.Value.GetTimeIfGreaterAndWithin(dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                        if (possible_time.HasValue)
                        {
                            possibles.Add(possible_time.Value);
                        }
                    }
                }

                // The earliest candidate start wins. The returned ids are every record of this
                // camera that covers that exact millisecond, so back-to-back or overlapping
                // records can come back together before _RemoveEndStartOverlap trims them.
                if (possibles.Count > 0)
                {
                    possibles = _SortAscending(possibles);
                    ids = GetDataIDs(camera_id, possibles[0].Hour, possibles[0].Minute, possibles[0].Second, possibles[0].Millisecond);
                    _RemoveEndStartOverlap(previous_time, ids);
                }
            }
            return ids;
        }

        /// <summary>
        /// Looks only at the first two ids in list order and edits the list in place. When they
        /// touch or overlap and previous_time is at or past the end of one of them, that one is
        /// dropped. Example: A 10:00–10:05, B 10:05–10:10, previous_time 10:05:00.000; both cover
        /// 10:05:00.000, and A is removed whichever of the two comes first, so playback continues
        /// with B.
        /// </summary>
        private void _RemoveEndStartOverlap(DateTime previous_time, List<long> id)
        {
            if (id.Count >= 2)
            {
                bool removed = false;
                if (GetCameraRecord(id[0]).EndTime >= GetCameraRecord(id[1]).StartTime)
                {
                    if (previous_time >= GetCameraRecord(id[0]).EndTime)
                    {
                        id.Remove(id[0]);
                        removed = true;
                    }
                }
                if (!removed)
                {
                    if (GetCameraRecord(id[1]).EndTime >= GetCameraRecord(id[0]).StartTime)
                    {
                        if (previous_time >= GetCameraRecord(id[1]).EndTime)
                        {
                            id.Remove(id[1]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the given list in place and returns that same list.
        /// </summary>
        private List<DateTime> _SortAscending(List<DateTime> list)
        {
            list.Sort((a, b) => a.CompareTo(b));
            return list;
        }

        /// <summary>
        /// Mirrors GetNextDataID. It looks 1 ms before previous_time, keeps the latest candidate
        /// from GetTimeIfLessThanAndWithin and returns this camera's records covering that
        /// millisecond, with no overlap trimming. A previous_time of 00:00:00.000 crosses into the
        /// prior day and gives an empty list.
        /// </summary>
        public List<long> GetPreviousDataID(int camera_id, DateTime previous_time)
        {
            //For going to the previous recording when in playback mode.
            List<long> ids = new List<long>();
            DateTime dt = previous_time.AddMilliseconds(-1);
            if (dt.Date == Date)
            {
                List<DateTime> possibles = new List<DateTime>();
                foreach (KeyValuePair<long, CameraRecord> pair in _camera_records)
                {
                    if (pair.Value.CameraID == camera_id)
                    {
                        DateTime? possible_time = pair.Value.GetTimeIfLessThanAndWithin(dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
                        if (possible_time.HasValue)
                        {
                            possibles.Add(possible_time.Value);
                        }
                    }
                }

                if (possibles.Count > 0)
                {
                    possibles = _SortDescending(possibles);
                    ids = GetDataIDs(camera_id, possibles[0].Hour, possibles[0].Minute, possibles[0].Second, possibles[0].Millisecond);
                }
            }

            return ids;
        }

        private List<DateTime> _SortDescending(List<DateTime> list)
        {
            list.Sort((a, b) => b.CompareTo(a));
            return list;
        }

        /// <summary>
        /// Each record of the camera whose interval touches the given minute, in dictionary
        /// enumeration order. The other scoped overloads follow the same pattern.
        /// </summary>
        public List<long> GetDataIDs(int camera_id, int hour, int minute)
        {
            List<long> ids = new List<long>();
            foreach (long rec_id in _camera_records.Keys)
            {
                if (_camera_records[rec_id].CameraID == camera_id)
                {
                    if (_camera_records[rec_id].MinuteHasData(hour, minute))
                    {
                        if (!ids.Contains(rec_id))
                        {
                            ids.Add(rec_id);
                        }
                    }
                }
            }
            return ids;
        }

        public List<long> GetDataIDs(int camera_id, int hour, int minute, int second)
        {
            List<long> ids = new List<long>();
            foreach (long rec_id in _camera_records.Keys)
            {
                if (_camera_records[rec_id].CameraID == camera_id)
                {
                    if (_camera_records[rec_id].SecondHasData(hour, minute, second))
                    {
                        if (!ids.Contains(rec_id))
                        {
                            ids.Add(rec_id);
                        }
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// The millisecond-scope overload used by the next and previous lookups, after they have
        /// chosen a single instant.
        /// </summary>
        public List<long> GetDataIDs(int camera_id, int hour, int minute, int second, int millisecond)
        {
            List<long> ids = new List<long>();
            foreach (long rec_id in _camera_records.Keys)
            {
                if (_camera_records[rec_id].CameraID == camera_id)
                {
                    if (_camera_records[rec_id].MillisecondHasData(hour, minute, second, millisecond))
                    {
                        if (!ids.Contains(rec_id))
                        {
                            ids.Add(rec_id);
                        }
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Hour scope, used by Remove(camera_id, hour) and GetOldestHourDataIDs.
        /// </summary>
        public List<long> GetDataIDs(int camera_id, int hour)
        {
            List<long> ids = new List<long>();
            foreach (long rec_id in _camera_records.Keys)
            {
                if (_camera_records[rec_id].CameraID == camera_id)
                {
                    if (_camera_records[rec_id].HourHasData(hour))
                    {
                        if (!ids.Contains(rec_id))
                        {
                            ids.Add(rec_id);
                        }
                    }
                }
            }
            return ids;
        }

        public List<long> GetDataIDs()
        {
            List<long> ids = new List<long>();
            ids = _camera_records.Select(c => c.Key).Distinct().ToList();
            return ids;
        }

        /// <summary>
        /// Ids of every record belonging to one camera, regardless of time.
        /// </summary>
        public List<long> GetDataIDs(int camera_id)
        {
            List<long> ids = new List<long>();
            ids = _camera_records.Where(c => c.Value.CameraID == camera_id).Select(c => c.Key).Distinct().ToList();
            return ids;
        }

        /// <summary>
        /// Finds the first hour of the day that any record touches and returns every record, of any
        /// camera, that touches that hour. Whole records come back, including ones that run on into
        /// later hours; an empty table gives an empty list.
        /// </summary>
        public List<long> GetOldestHourDataIDs()
        {
            List<long> id = new List<long>();
            for (int h = 0; h < 24; h++)
            {
                if (HourHasData(h))
                {
                    List<int> camids = GetCameraIDs();
                    foreach (int hh in camids)
                    {
                        id.AddRange(GetDataIDs(hh, h));
                    }
                    break;
                }
            }
            return id;
        }

        /// <summary>
        /// The same search narrowed to the first minute with data inside the first hour with data.
        /// The outer loop stops only once that minute has produced ids.
        /// </summary>
        public List<long> GetOldestMinuteDataIDs()
        {
            List<long> id = new List<long>();

            for (int h = 0; h < 24; h++)
            {
                if (HourHasData(h))
                {
                    for (int m = 0; m < 60; m++)
                    {
                        if (MinuteHasData(h, m))
                        {
                            List<int> camids = GetCameraIDs();
                            foreach (int mm in camids)
                            {
                                id.AddRange(GetDataIDs(mm, h, m));
                            }
                            break;
                        }
                    }
                    if (id.Count > 0)
                    {
                        break;
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Collects ids from the first oldest_x_minutes_to_get minutes that have data, in time
        /// order and across hour boundaries. Distinct lists a record that spans several of those
        /// minutes only once. Example: with data only at 08:58, 08:59 and 09:05, a request for 3
        /// gathers all three minutes' ids. A count of 0 or less still returns the first minute's
        /// ids, and fewer minutes than requested means the whole day is scanned.
        /// </summary>
        public List<long> GetOldestMinuteDataIDs(int oldest_x_minutes_to_get)
        {
            List<long> id = new List<long>();
            int oldest_minutes_found_count = 0;

            for (int h = 0; h < 24; h++)
            {
                if (HourHasData(h))
                {
                    for (int m = 0; m < 60; m++)
                    {
                        if (MinuteHasData(h, m))
                        {
                            List<int> camids = GetCameraIDs();
                            foreach (int mm in camids)
                            {
                                id.AddRange(GetDataIDs(mm, h, m));
                            }

                            ++ oldest_minutes_found_count;

                            if (oldest_minutes_found_count >= oldest_x_minutes_to_get)
                            {
                                break;
                            }
                        }
                    }
                    // The inner break only leaves the minute loop; this check stops the next hour
                    // from adding minutes beyond the requested count.
                    if (id.Count > 0 && (oldest_minutes_found_count >= oldest_x_minutes_to_get))
                    {
                        break;
                    }
                }
            }

            return id.Distinct().ToList();
        }

        /// <summary>
        /// Distinct camera ids across the records; the oldest-data lookups query each of them in
        /// turn.
        /// </summary>
        public List<int> GetCameraIDs()
        {
            List<int> i = _camera_records.Select(x => x.Value.CameraID).Distinct().ToList();
            return i;
        }

        /// <summary>
        /// True as soon as any record of this camera touches the hour. The per-camera minute,
        /// second and millisecond checks below follow the same pattern.
        /// </summary>
        public bool HourHasData(int camera_id, int hour)
        {
            bool hasData = false;

            foreach (CameraRecord cr in _camera_records.Values)
            {
                if (cr.CameraID == camera_id)
                {
                    hasData = cr.HourHasData(hour);
                    if (hasData)
                    {
                        break;
                    }
                }
            }

            return hasData;
        }

        public bool MinuteHasData(int camera_id, int hour, int minute)
        {
            bool hasData = false;

            foreach (CameraRecord cr in _camera_records.Values)
            {
                if (cr.CameraID == camera_id)
                {
                    hasData = cr.MinuteHasData(hour, minute);
                    if (hasData)
                    {
                        break;
                    }
                }
            }

            return hasData;
        }

        public bool SecondHasData(int camera_id, int hour, int minute, int second)
        {
            bool hasData = false;

            foreach (CameraRecord cr in _camera_records.Values)
            {
                if (cr.CameraID == camera_id)
                {
                    hasData = cr.SecondHasData(hour, minute, second);
                    if (hasData)
                    {
                        break;
                    }
                }
            }

            return hasData;
        }

        public bool MillisecondHasData(int camera_id, int hour, int minute, int second, int millisecond)
        {
            bool hasData = false;

            foreach (CameraRecord cr in _camera_records.Values)
            {
                if (cr.CameraID == camera_id)
                {
                    hasData = cr.MillisecondHasData(hour, minute, second, millisecond);
                    if (hasData)
                    {
                        break;
                    }
                }
            }

            return hasData;
        }

        /// <summary>
        /// Same check as MillisecondHasData(camera_id, hour, minute, second, millisecond).
        /// </summary>
        public bool MillisecondHasData_backup(int camera_id, int hour, int minute, int second, int millisecond)
        {
            bool hasData = false;

            foreach (CameraRecord cr in _camera_records.Values)
            {
                if (cr.CameraID == camera_id)
                {
                    hasData = cr.MillisecondHasData(hour, minute, second, millisecond);
                    if (hasData)
                    {
                        break;
                    }
                }
            }

            return hasData;
        }

        /// <summary>
        /// Scans hours 0–23 across all cameras and returns false for an empty table. Any record
        /// stored through Add(int, ...) counts, because start and end are then on the same day with
        /// start not after end.
        /// </summary>
        public bool DayHasData()
        {
            bool hasData = false;
            for (int h = 0; h < 24; h++)
            {
                hasData = HourHasData(h);
                if (hasData)
                {
                    break;
                }
            }
            return hasData;
        }

        public bool DayHasData(int camera_id)
        {
            bool hasData = false;
            for (int h = 0; h < 24; h++)
            {
                hasData = HourHasData(camera_id, h);
                if (hasData)
                {
                    break;
                }
            }
            return hasData;
        }

        /// <summary>
        /// Checks any camera; DayHasData and the oldest-data scans use it.
        /// </summary>
        public bool HourHasData(int hour)
        {
            bool hasData = false;

            foreach (long id in _camera_records.Keys)
            {
                hasData = _camera_records[id].HourHasData(hour);
                if (hasData)
                {
                    break;
                }
            }

            return hasData;
        }

        public bool MinuteHasData(int hour, int minute)
        {
            bool hasData = false;

            foreach (long id in _camera_records.Keys)
            {
                hasData = _camera_records[id].MinuteHasData(hour, minute);
                if (hasData)
                {
                    break;
                }
            }

            return hasData;
        }

        public bool SecondHasData(int hour, int minute, int second)
        {
            bool hasData = false;

            foreach (long id in _camera_records.Keys)
            {
                hasData = _camera_records[id].SecondHasData(hour, minute, second);
                if (hasData)
                {
                    break;
                }
            }

            return hasData;
        }

        public bool MillisecondHasData(int hour, int minute, int second, int millisecond)
        {
            bool hasData = false;

            foreach (long id in _camera_records.Keys)
            {
                hasData = _camera_records[id].MillisecondHasData(hour, minute, second, millisecond);
                if (hasData)
                {
                    break;
                }
            }

            return hasData;
        }

        /// <summary>
        /// One 24-slot array per camera, OR-ed over all of that camera's records, and a slot that
        /// is already true is not retested. Example: camera 3 records at 01:10–02:05 and
        /// 05:00–05:30 set slots 1, 2 and 5.
        /// </summary>
        public Dictionary<int, bool[]> GetHours()
        {
            Dictionary<int, bool[]> hours = new Dictionary<int, bool[]>();

            foreach (CameraRecord cr in _camera_records.Values)
            {
                // Reuses the camera's existing array so that each of its records adds to the same
                // slots.
                bool[] camera_hours = (hours.ContainsKey(cr.CameraID) ? hours[cr.CameraID] : new bool[24]);

                for (int i = 0; i < 24; i++)
                {
                    if (!camera_hours[i])
                    {
                        camera_hours[i] = cr.HourHasData(i);
                    }
                }

                hours[cr.CameraID] = camera_hours;
            }

            return hours;
        }

        /// <summary>
        /// Same as the per-camera arrays above but for one camera; a camera with no records gets an
        /// all-false array.
        /// </summary>
        public bool[] GetHours(int camera_id)
        {
            bool[] hours = new bool[24];
            for (int i = 0; i < 24; i++) { hours[i] = false; }

            foreach (CameraRecord cr in _camera_records.Values)
            {
                if (cr.CameraID == camera_id)
                {
                    for (int i = 0; i < 24; i++)
                    {
                        if (!hours[i])
                        {
                            hours[i] = cr.HourHasData(i);
                        }
                    }

                }
            }

            return hours;
        }

        /// <summary>
        /// 60 slots; slot i is true when any record of the camera touches minute i of the given
        /// hour.
        /// </summary>
        public bool[] GetMinutes(int camera_id, int hour)
        {
            bool[] mins = new bool[60];
            for (int i = 0; i < 60; i++) { mins[i] = false; }

            foreach (CameraRecord cr in _camera_records.Values)
            {
                if (cr.CameraID == camera_id)
                {
                    for (int i = 0; i < 60; i++)
                    {
                        if (!mins[i])
                        {
                            mins[i] = cr.MinuteHasData(hour, i);
                        }
                    }
                }
            }

            return mins;
        }

        /// <summary>
        /// Seconds of one minute, following the same pattern as GetMinutes.
        /// </summary>
        public bool[] GetSeconds(int camera_id, int hour, int minute)
        {
            bool[] secs = new bool[60];
            for (int i = 0; i < 60; i++) { secs[i] = false; }

            foreach (CameraRecord cr in _camera_records.Values)
            {
                if (cr.CameraID == camera_id)
                {
                    for (int i = 0; i < 60; i++)
                    {
                        if (!secs[i])
                        {
                            secs[i] = cr.SecondHasData(hour, minute, i);
                        }
                    }
                }
            }

            return secs;
        }
    }
}
