/*
 * Serves datafiles and day tables straight from one database folder rather than through an IO
 * request group. To find a file, a data id is split into day and time parts, and the time part is
 * passed to V2DataFileFormat. The frame index is then read from that file, and its name is parsed
 * into DatafileInfo. Day tables come from a DayTableFileManager over the same folder; the day
 * table collection is loaded once and kept. Indexes are not cached, so every call reads the file
 * again.
 */
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using static ValriRen.NVR.VideoDatabase.FramePlayer;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRen.NVR.VideoDatabase.DataFileLenses
{
    public class DatabaseFolderDatafileLens : DatafileLens, IDatafileLens
    {
        /// <summary>
        /// Reads day tables and the day table collection from the folder given to the constructor.
        /// </summary>
        private IDaytableFilemanager _filemanager;
        /// <summary>
        /// Null until the collection first loads successfully. A failed load is tried again on the
        /// next call.
        /// </summary>
        private DayTableCollection _dtc = null;

        private string _folder = string.Empty;

        /// <summary>
        /// No request group is passed to the base lens, since files are found through the folder.
        /// </summary>
        public DatabaseFolderDatafileLens(string folder) : base(null)
        {
            this._folder = folder;
            _filemanager = new DayTableFileManager(folder);
        }

        /// <summary>
        /// Same two steps as the caching lens (base lookup, then LoadIndex), but with no lock and
        /// no read-ahead.
        /// </summary>
        public override bool GetNextDatafile(string request_id, int camera_id, DateTime time, PlayDirection direction, out VideoFileFrameIndexTable vindex, out long data_id, out string datafile_name, out DatafileInfo datafile_info, out bool attempt_to_read_past_end)
        {
            bool ok = false;
            ok = this._GetNextDatafile(request_id, camera_id, time, direction, out vindex, out datafile_name, out data_id, out datafile_info, out attempt_to_read_past_end);
            if (ok)
            {
                ok = this.LoadIndex(data_id, out vindex, out datafile_name, out datafile_info);
            }
            return ok;
        }

        public override bool GetDatafile(string request_id, int camera_id, DateTime time, out long data_id, out string datafile_name, out DatafileInfo dfi, out VideoFileFrameIndexTable vindex, out int position)
        {
            bool ok = false;
            ok = this._GetDatafile(request_id, camera_id, time, out datafile_name, out data_id, out dfi, out vindex, out position);
            if (ok)
            {
                ok = this.LoadIndex(data_id, out vindex, out datafile_name, out dfi);
                if (ok)
                {
                    // Falls back to frame 0 when no frame lies at or after the requested time.
                    if (!vindex.GetEqualOrGreaterThanPosition(time, out position))
                    {
                        position = 0;
                    }
                }
            }

            return ok;
        }

        public override bool LoadIndex(long data_id, out VideoFileFrameIndexTable vindex, out string datafile_name, out DatafileInfo datafile_info)
        {
            bool ok = false;
            vindex = null;
            datafile_name = string.Empty;
            datafile_info = null;

            int day, tm;
            // Only the time part, tm, is used below to locate the file.
            General.ConvertFromDataID(data_id, out day, out tm);

            V2DataFileFormat p = new V2DataFileFormat();
            datafile_name = p.FindDataFile(_folder, tm);
            // A null or empty name means no datafile matched. The outputs then keep the defaults
            // set above.
            ok = !string.IsNullOrEmpty(datafile_name);
            if (ok)
            {
                // Path.Combine puts the name under _folder; if the name is already rooted, it is
                // returned unchanged.
                datafile_name = Path.Combine(_folder, datafile_name);
                ok = base.GetIndexFromFile(datafile_name, out vindex);

                if (ok)
                {
                    ok = p.ParseDataFilename(datafile_name, out datafile_info, false);
                }
            }

            return ok;
        }

        /// <summary>
        /// Returns the first day table listed for the date. When the date is absent or has no ids,
        /// dt is a new empty DayTable and the result is false.
        /// </summary>
        public override bool GetDayTable(DateTime date, out DayTable dt)
        {
            bool ok = false;
            dt = new DayTable();

            DayTableCollection dtc = _GetDayTableCollection(_filemanager, _folder);

            // Exists is checked with the date part only, while GetDayTableID receives the full
            // DateTime.
            if (dtc.Exists(date.Date))
            {
                List<long> ids = dtc.GetDayTableID(date);
                if (ids.Count > 0)
                {
                    ok = _filemanager.LoadDayTable(ids[0], out dt);
                }
            }

            return ok;
        }

        /// <summary>
        /// Returns the kept collection once one has loaded. The file manager and path arguments
        /// matter only until then.
        /// </summary>
        private DayTableCollection _GetDayTableCollection(IDaytableFilemanager dtf, string datapath)
        {
            DayTableCollection dtc = null;
            if (_dtc != null)
            {
                dtc = _dtc;
            }

            if (dtc == null)
            {
                if (dtf.LoadDayTableCollection(out dtc))
                {
                    _dtc = dtc;
                }
                else
                {
                    // This empty fallback is not stored, so the next call tries to load from disk
                    // again.
                    dtc = new DayTableCollection();
                }
            }

            return dtc;
        }

    }
}
