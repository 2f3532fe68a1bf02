/*
 * Lets playback walk a prebuilt in-memory catalog of recordings instead of the database. The
 * constructor groups the catalog's records into per-day DayTables, and those tables replace the
 * DayTableCache lookup in GetDayTable. DatafileLens's search logic then runs against these tables.
 * The data ids stored in the tables are the catalog keys, which LoadIndex resolves straight to a
 * file path and DatafileInfo. GetNextDatafile wraps the base search so it can roll forward one day
 * at a time until it reaches the lens's end time.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.Utilities;
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace ValriRen.NVR.VideoDatabase.DataFileLenses
{
    /// <summary>
    /// This class is the lens that is used to view a prebuilt catalog. The catalog object is similar in resposiblity to the database.
    /// The records held in the catalog are:
    ///     - The recorded data itself
    ///     - ...the index of records   (every frame is indexed)
    ///     - ...information about the recorded data 
    /// </summary>
    public class CameraRecordCatalogDataLens : DatafileLens, IDatafileLens
    {
        /// <summary>
        /// Upper bound for the day-by-day search in GetNextDatafile.
        /// </summary>
        private DateTime _end_time;
        private DateTime _start_time;
        /// <summary>
        /// Holds the same DayTables as _daytable_storage, but is searched by date in GetDayTable.
        /// </summary>
        private DayTableCollection _day_collection = new DayTableCollection();
        /// <summary>
        /// Keyed by each table's DataID, which is the count of stored tables at the moment it is
        /// added plus one.
        /// </summary>
        private Dictionary<long, DayTable> _daytable_storage = new Dictionary<long,DayTable>();
        private Dictionary<long, CameraRecordCatalog> _catalog = new Dictionary<long,CameraRecordCatalog>();

        /// <summary>
        /// The base receives a null IORequestGroup, so the database-backed base LoadIndex would get
        /// no request group; it is overridden below.
        /// </summary>
        public CameraRecordCatalogDataLens(Dictionary<long,CameraRecordCatalog> catalog, DateTime start_time, DateTime end_time)
            : base(null)
        {
            this._catalog = catalog;

            this._start_time = start_time;
            this._end_time = end_time;

            // The camera number comes from the first catalog entry only, and every record below is
            // added under that one camera.
            int camera_id = 0;
            foreach (long k in catalog.Keys)
            {
                camera_id = catalog[k].DataFileInformation.CameraNumber;
                break;
            }

            DayTable last = new DayTable();

            //
            // In this case we build a database day (this._day_collection) from the catalog
            //
            foreach (long k in catalog.Keys)
            {
                List<DayTable> dts;
                // The date check only applies once last has a date. When a record falls on a
                // different date, the current table is stored and a new one is started. For
                // example, records dated Mon, Mon, Tue give a Monday table with DataID 1 and a
                // Tuesday table with DataID 2.
                if (last.Date != null && last.Date != catalog[k].CameraRecord.StartTime.Date)
                {
                    last.DataID = new long?(this._daytable_storage.Count + 1L);
                    this._daytable_storage[last.DataID.Value] = last;
                    this._day_collection.Add(last.DataID.Value, last);
                    last = new DayTable();

                    // If a table for the new record's date is already stored, records are added to
                    // it instead of to a fresh table.
                    foreach (DayTable c in this._daytable_storage.Values)
                    {
                        if (c.Date != null && (DateTime)c.Date == catalog[k].CameraRecord.StartTime.Date)
                        {
                            last = c;
                            break;
                        }
                    }
                }
                // The catalog key k is stored as the record's data id, which is what LoadIndex
                // later looks up in _catalog.
                last.Add(camera_id, catalog[k].CameraRecord.StartTime, catalog[k].CameraRecord.EndTime, k, out dts);
            }            
            // The table still being filled when the loop ends is stored here, because the loop
            // only stores a table when the date changes.
            last.DataID = new long?(this._daytable_storage.Count + 1L);
            this._daytable_storage[last.DataID.Value] = last;
            this._day_collection.Add(last.DataID.Value, last);
        }

        #region INTEROP 2
        public override bool GetNextDatafile(string request_id, int camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out long data_id, out string datafile_name, out DatafileInfo datafile_info, out bool attempt_to_read_past_end)
        {
            bool b = false;

            vindex = null;
            datafile_name = string.Empty; datafile_info = null; data_id = 0L;
            attempt_to_read_past_end = false;

            // Tries one day at a time, stopping at the first success or once time passes
            // _end_time. On failure the out values are whatever the last base call left.
            while (!b && time <= this._end_time)
            {
                bool b2 = this._GetDay(time);
                if (b2)
                {
                    b2 = base.GetNextDatafile(request_id,
                                                    camera_id,
                                                    time,
                                                    direction,
                                                    out vindex,
                                                    out data_id,
                                                    out datafile_name,
                                                    out datafile_info,
                                                    out attempt_to_read_past_end);
                    if (b2)
                    {
                        b = true;
                    }
                    else
                    {
                        // If nothing is found on this day, the search moves to midnight of the
                        // next day and tries again.
                        time = time.AddDays(1.0);
                        time = DateAndTime.DateTimeTime(time, 0, 0, 0, 0);
                        b = false;
                    }
                }
                else
                {
                    time = time.AddDays(1.0);
                    time = DateAndTime.DateTimeTime(time, 0, 0, 0, 0);
                }
            }
            return b;
        }

        /// <summary>
        /// Only reports whether a table exists for the date; the table itself is thrown away.
        /// </summary>
        private bool _GetDay(DateTime date)
        {
            DayTable dt;
            bool b = this.GetDayTable(date, out dt);
            return b;
        }

        /// <summary>
        /// If several tables match the date, only the first id returned by the collection is used.
        /// </summary>
        public override bool GetDayTable(DateTime date, out DayTable dt)
        {
            bool bRet = false;

            dt = null;

            // get the datatable which is match the given date
            var data_table_ids = this._day_collection.GetDayTableID(date);

            // verify that we found a match 
            if (data_table_ids.Count > 0)
            {
                long data_id = data_table_ids[0];
                dt = this._daytable_storage[data_id];
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Reads path and info from the catalog entry instead of the database. The Dictionary
        /// indexer throws KeyNotFoundException for an id that is not a catalog key.
        /// </summary>
        public override bool LoadIndex(long data_id, out VideoFileFrameIndexTable vindex, out string datafile_name, out DatafileInfo datafile_info)
        {
            datafile_name = this._catalog[data_id].DataFilePath;
            datafile_info = this._catalog[data_id].DataFileInformation;

            bool b = this.GetIndexFromFile(datafile_name, out vindex);
            return b;
        }
        #endregion //INTEROP 2
    }
}
