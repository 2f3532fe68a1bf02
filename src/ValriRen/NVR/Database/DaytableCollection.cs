/*
 * Keeps a map from day-table IDs to calendar dates and answers calendar queries over it: which
 * years, months and days have records, which IDs fall on a date, and which IDs hold the oldest or
 * newest date. Add removes the first existing ID whose stored date equals the incoming date, then
 * stores the new ID and writes it back onto the DayTable. Clone and Copy replace the whole map
 * with a new dictionary built from the given entries. GetNewDaytableID hands out the smallest
 * unused ID from 1 to 60000.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.Database
{
    [Serializable]
    public class DayTableCollection
    {
        /// <summary>
        /// Keys are day-table IDs and values are dates; Add stores only the date part, but Copy
        /// stores values exactly as given, so time components can appear.
        /// </summary>
        private Dictionary<long, DateTime> _daytable_records = new Dictionary<long, DateTime>();

        /// <summary>
        /// 複製新的物件
        /// </summary>
        public DayTableCollection Clone()
        {
            DayTableCollection _new_object = new DayTableCollection();
            _new_object.Copy(_daytable_records);
            return _new_object;
        }

        public void Copy(Dictionary<long, DateTime> daytable_records)
        {
            // Building a new dictionary means later changes to the caller's dictionary do not
            // reach this collection; a null argument makes the constructor throw.
            _daytable_records = new Dictionary<long, DateTime>(daytable_records);
        }

        /// <summary>
        /// 檢查這個DayTable物件是否有儲存在Collection
        /// </summary>
        public bool Exists(long daytable_id)
        {
            return _daytable_records.ContainsKey(daytable_id);
        }

        /// <summary>
        /// 檢查這個DayTable物件是否有儲存在Collection
        /// </summary>
        public bool Exists(DateTime date)
        {
            DateTime[] dates = GetDates();
            // The match is exact, so a stored value that carries a time of day is not found by its
            // date.
            return dates.Contains(date.Date);
        }

        /// <summary>
        /// 新增一個DayTable記錄, 
        /// </summary>
        public void Add(long daytable_id, DayTable daytable)
        {
            long? daytable_id_for_removal = null;
            foreach (var key in _daytable_records.Keys)
            {
                // daytable.Date is nullable and .Value throws when it is empty; the loop stops at
                // the first match, so at most one earlier ID is evicted.
                if (_daytable_records[key].Date == daytable.Date.Value)
                {
                    daytable_id_for_removal = key;
                    break;
                }
            }
            // Removal waits until after the loop because removing from the dictionary while
            // enumerating its Keys would throw.
            if (daytable_id_for_removal.HasValue)
            {
                _daytable_records.Remove(daytable_id_for_removal.Value);
            }

            // If daytable_id already exists, the indexer overwrites its date rather than throwing
            // as Add would.
            _daytable_records[daytable_id] = daytable.Date.Value.Date;
            daytable.DataID = daytable_id;
        }

        /// <summary>
        /// 拿到儲存在Collection的日期資訊
        /// </summary>
        public DateTime[] GetDates()
        {
            DateTime[] result = new DateTime[_daytable_records.Values.Count];
            _daytable_records.Values.CopyTo(result, 0);

            return result;
        }

        public DateTime? GetDate(long daytable_id)
        {
            DateTime? result = null;
            if (_daytable_records.ContainsKey(daytable_id))
            {
                result = _daytable_records[daytable_id];
            }
            return result;
        }

        /// <summary>
        /// 拿到這個月份在Collection裡面的資訊
        /// </summary>
        public bool[] GetDays(int year, int month)
        {
            // Slot index is day minus one, e.g. 2024-02-29 sets days[28]; slots past the month's
            // length stay false.
            bool[] days = new bool[31];
            for (int i = 0; i < days.Length; i++)
            {
                days[i] = false;
            }
            int days_in_month = DateTime.DaysInMonth(year, month);

            foreach (var item in _daytable_records.Values)
            {
                if (item.Year == year && item.Month == month)
                {
                    days[item.Day - 1] = true;
                }
            }

            return days;
        }

        /// <summary>
        /// 拿到這個年份在Collection裡面的資訊
        /// </summary>
        public bool[] GetMonths(int year)
        {
            // Slot i stands for month i + 1; every record is scanned once per month, so the cost
            // is twelve times the record count.
            bool[] months = new bool[12];

            for (int i = 0; i < months.Length; i++)
            {
                months[i] = false;

                foreach (var item in _daytable_records.Values)
                {
                    if (item.Year == year && item.Month == i + 1)
                    {
                        months[i] = true;
                    }
                }
            }

            return months;
        }

        /// <summary>
        /// 拿到有資料的年份
        /// </summary>
        public List<int> GetYears()
        {
            // Years come back in the dictionary's enumeration order of first appearance, not
            // sorted.
            List<int> year = new List<int>();

            foreach (var item in _daytable_records.Values)
            {
                if (!year.Contains(item.Year))
                {
                    year.Add(item.Year);
                }
            }

            return year;
        }

        /// <summary>
        /// Get all DayTable IDs.
        /// </summary>
        public List<long> GetAllDayTableID()
        {
            return _daytable_records.Keys.ToList();
        }

        public List<long> GetDayTableID(DateTime date)
        {
            return GetDayTableID(date.Year, date.Month, date.Day);
        }

        /// <summary>
        /// Get all day table IDs available for this date.
        /// </summary>
        public List<long> GetDayTableID(int year, int month, int day)
        {
            List<long> result_ids = new List<long>();
            foreach (var daytable_id in _daytable_records.Keys)
            {
                // Year, month and day are compared separately, so any time of day on the stored
                // value is ignored here.
                if (_daytable_records[daytable_id].Year == year
                    && _daytable_records[daytable_id].Month == month
                    && _daytable_records[daytable_id].Day == day)
                {
                    if (!result_ids.Contains(daytable_id))
                    {
                        result_ids.Add(daytable_id);
                    }
                }
            }
            return result_ids;
        }

        /// <summary>
        /// 確定這年月日資訊有沒有相對應的DayTableID
        /// </summary>
        public bool HasDayTableID(int year, int month, int day)
        {
            return GetDayTableID(year, month, day).Count > 0;
        }

        public bool HasDayTableID(DateTime date)
        {
            return GetDayTableID(date).Count > 0;
        }

        public long? GetOldestDateID()
        {
            long? result = null;
            DateTime oldest = DateTime.MaxValue;
            foreach (long dt_id in _daytable_records.Keys)
            {
                // Using <= means that among IDs sharing the oldest date the last one enumerated
                // wins; an empty collection returns null.
                if (_daytable_records[dt_id].Date <= oldest)
                {
                    oldest = _daytable_records[dt_id].Date;
                    result = dt_id;
                }
            }
            return result;
        }

        public long? GetMostRecentDateID()
        {
            long? result = null;
            DateTime recent = DateTime.MinValue;
            foreach (long dt_id in _daytable_records.Keys)
            {
                // Using >= makes the last enumerated ID win among ties for the newest date; an
                // empty collection returns null.
                if (_daytable_records[dt_id].Date >= recent)
                {
                    recent = _daytable_records[dt_id].Date;
                    result = dt_id;
                }
            }
            return result;
        }

        /// <summary>
        /// 刪除indicated的DayTableRecord
        /// </summary>
        public void Remove(long daytable_id)
        {
            _daytable_records.Remove(daytable_id);
        }

        #region _change_recording_page
        public long GetNewDaytableID()
        {
            long newDaytableID = 0;
            List<long> daytable_id_list = GetAllDayTableID();
            // Only IDs inside 1..60000 are kept, so converting them to int cannot overflow.
            List<int> daytable_id_int = daytable_id_list.FindAll(i => i >= 1 && i <= 60000).ConvertAll(i => Convert.ToInt32(i));

            // Example: existing IDs {1, 2, 4} give 3; if all 60000 IDs are taken, First throws
            // InvalidOperationException.
            newDaytableID = Enumerable.Range(1, 60000).Except(daytable_id_int).First();
            return newDaytableID;
        }
        #endregion
    }
}
