/*
 * Finds the recorded data file, and its frame index, that covers or follows a given time for a
 * camera. It looks up the day's DayTable, picks a data id from it, then resolves that id to a file
 * path and index in LoadIndex. During forward playback it remembers, per request id, the lowest
 * start time it last returned, so that repeated calls step on to a later file instead of returning
 * the same one. GetDayTable and LoadIndex are virtual, which lets a subclass supply its own day
 * tables and file lookup.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace ValriRen.NVR.VideoDatabase.DataFileLenses
{
    public class DatafileLens : IDatafileLens
    {
        private IORequestGroup _iogroup = null;

        /// <summary>
        /// Per request id, the lowest start time of the data ids most recently returned. Forward
        /// searches compare against it, and reverse searches clear it.
        /// </summary>
        private Dictionary<string,DateTime> _last_starttime_retreived = new Dictionary<string, DateTime>();

        public DatafileLens(IORequestGroup iogroup)
        {
            if(iogroup != null)
                _iogroup = iogroup;
        }

        /// <summary>
        /// The file is located first, then LoadIndex overwrites the name, info and index. The
        /// position is the first frame at or after time, or 0 when no frame qualifies.
        /// </summary>
        public virtual bool GetDatafile(string request_id, int camera_id, DateTime time, out long data_id, out string datafile_name, out DatafileInfo dfi, out VideoFileFrameIndexTable vindex, out int position)
        {
            bool e = this._GetDatafile(request_id, camera_id, time, out datafile_name, out data_id, out dfi, out vindex, out position);
            if(e)
            {
                e = this.LoadIndex(data_id, out vindex, out datafile_name, out dfi);
                if(e)
                {
                    e = true;
                    if (!vindex.GetEqualOrGreaterThanPosition(time, out position))
                    {
                        position = 0;
                    }
                }
            }
            return e;
        }

        protected bool _GetDatafile(string request_id, int camera_id, DateTime time, out string datafile_name, out long data_id, out DatafileInfo dfi, out VideoFileFrameIndexTable vindex, out int position)
        {
            vindex = null;
            datafile_name = string.Empty; dfi = null; data_id = 0;
            position = 0;

            bool b;
            DayTable dt;
            b = this.GetDayTable(time, out dt);
            if (b)
            {
                b = false;
                // Searching from one millisecond before time puts records that begin exactly at
                // time after the search point.
                List<long> data_ids = dt.GetNextDataID(camera_id, time.AddMilliseconds(-1));
                if (data_ids.Count > 0)
                {
                    var vcb = new VideoCatalogBuilder("notused", null);
                    // Records the start time so that a following forward GetNextDatafile for this
                    // request skips the same file.
                    this._last_starttime_retreived[request_id] = vcb.GetLowestDate(dt, data_ids);
                    data_id = data_ids[0]; b = true;
                }
            }

            return b;
        }

        public virtual bool GetNextDatafile(string request_id, int camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out long data_id, out string datafile_name, out DatafileInfo datafile_info, out bool attempt_to_read_past_end)
        {
            bool e = this._GetNextDatafile(request_id, camera_id, time, direction, out vindex, out datafile_name, out data_id, out datafile_info, out attempt_to_read_past_end);
            if (e)
            {
                e = this.LoadIndex(data_id, out vindex, out datafile_name, out datafile_info);
            }
            return e;
        }

        protected bool _GetNextDatafile(string request_id, int camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out string datafile_name, out long data_id, out DatafileInfo datafile_info, out bool attempt_to_read_past_end)
        {
            vindex = null;
            datafile_name = string.Empty; datafile_info = null; data_id = 0;
            attempt_to_read_past_end = false;

            bool b;
            DayTable dt;
            b = this.GetDayTable(time, out dt);
            if (b)
            {
                b = false;
                List<long> data_ids = new List<long>();
                if (direction == FramePlayer.PlayDirection.Forward || direction == FramePlayer.PlayDirection.SingleForward)
                {
                    bool processed_retrieve = false;
                    // Repeats until a set of ids with a new lowest start time is found, or until
                    // none are left.
                    do
                    {
                        var vcb = new VideoCatalogBuilder("notused", null);
                        data_ids = dt.GetNextDataID(camera_id, time);
                        if (data_ids.Count > 0)
                        {
                            if (!this._last_starttime_retreived.ContainsKey(request_id))
                            {
                                this._last_starttime_retreived[request_id] = vcb.GetLowestDate(dt, data_ids);
                                processed_retrieve = true;
                            }
                            else
                            {
                                var d = vcb.GetLowestDate(dt, data_ids);
                                // The same file came back again. The search point moves forward
                                // one second and the query repeats. For example, if the last start
                                // was 10:00:00 and queries at 10:00:05, 10:00:06 and so on still
                                // return that file, the loop keeps stepping until a later file or
                                // an empty result appears. The search stays within this one day
                                // table.
                                if (d == this._last_starttime_retreived[request_id])
                                {
                                    data_ids.Clear();
                                    time = time.AddSeconds(1.0);
                                }
                                else
                                {
                                    this._last_starttime_retreived[request_id] = vcb.GetLowestDate(dt, data_ids);
                                    processed_retrieve = true;
                                }
                            }
                        }
                        else
                        {
                            processed_retrieve = true;
                        }
                    } while (!processed_retrieve);
                    
                    
                }
                if (direction == FramePlayer.PlayDirection.Reverse || direction == FramePlayer.PlayDirection.SingleReverse)
                {
                    // Clearing the stored start time means the next forward call will not skip a
                    // file because of an earlier forward search.
                    this._last_starttime_retreived.Remove(request_id);
                    data_ids = dt.GetPreviousDataID(camera_id, time);
                }
                // Directions other than the four handled above leave data_ids empty, so they end
                // up here as a failed search.
                if (data_ids.Count > 0)
                {
                    b = true; data_id = data_ids[0];
                }
                else
                    attempt_to_read_past_end = true; //this will only work for going forwards
            }
            return b;
        }

        public virtual bool LoadIndex(long data_id, out VideoFileFrameIndexTable vindex, out string datafile_name, out DatafileInfo datafile_info)
        {
            vindex = null;
            datafile_name = string.Empty;
            datafile_info = null;

            DatafileInfo dfi = null;
            // The data path comes from the "datapath" property of the FindData result, combined
            // with the file name stored in the DatafileInfo.
            SynchronousDatabaseHandler ddb = new SynchronousDatabaseHandler(this._iogroup);
            IOResult r = ddb.FindData(data_id, out dfi);
            if (r.IsSuccess)
            {
                datafile_name = System.IO.Path.Combine(r.Properties.Get<string>("datapath", string.Empty), dfi.Datafilename);
                datafile_info = dfi;

                // A blank combined path marks the result as failed before any attempt to read the
                // file. If FindData fails, all outputs keep their empty defaults.
                r.Set(!string.IsNullOrWhiteSpace(datafile_name));
                if (r.IsSuccess)
                {
                    r.Set(this.GetIndexFromFile(datafile_name, out vindex));
                }
                else
                {
                    r.Message = "Invalid or Empty Datafile name";
                }
            }
            else
            {
            }
            return r.IsSuccess;
        }

        public bool GetIndexFromFile(string filename, out VideoFileFrameIndexTable index)
        {
            index = null;

            // A new VideoFileIndexer is created for every call, and the index is read directly
            // from the file.
            VideoFileIndexer vfi = new VideoFileIndexer();
            bool b = vfi.ExtractIndex(filename, out index);

            return b;
        }

        public virtual bool GetDayTable(DateTime date, out DayTable dt)
        {
            bool bRet = false;

            dt = null;

            // The base lookup uses the static DayTableCache, which is shared by all lenses that do
            // not override this method.
            bRet = DayTableCache.GetDayTable(date, out dt);

            return bRet;
        }
    }
}
