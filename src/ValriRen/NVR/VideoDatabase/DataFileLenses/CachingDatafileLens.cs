/*
 * Keeps loaded frame indexes in an in-memory cache and fills that cache in the background with
 * neighbouring datafiles. GetNextDatafile and GetDatafile find a data id through the base lens
 * while holding _sync, then get the index through LoadIndex. LoadIndex answers from
 * MemoryCache.Default, keyed by the data id as a string, or loads the index from the base lens and
 * stores it with a sliding expiration. After a successful lookup, each public method queues a
 * thread-pool callback that steps through up to ReadAheadFiles further datafiles and calls
 * LoadIndex on each, so later requests find them cached.
 */
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Runtime.Caching;
using static ValriRen.NVR.VideoDatabase.FramePlayer;


namespace ValriRen.NVR.VideoDatabase.DataFileLenses
{
    public class CachingDatafileLens : DatafileLens, IDatafileLens
    {
        /// <summary>
        /// Carries the arguments of one read-ahead pass to a thread-pool callback. The callbacks
        /// overwrite Time and Direction on this same object as they step from file to file.
        /// </summary>
        class GetNextParams
        {
            public string RequestID { get; set; }
            public int CameraID { get; set; }

            public DateTime Time { get; set; }
            public PlayDirection Direction { get; set; }
            public VideoFileFrameIndexTable Index { get; set; }

            public GetNextParams(string request_id, int camera_id, DateTime time, PlayDirection direction, VideoFileFrameIndexTable index)
            {
                this.RequestID = request_id;
                this.CameraID = camera_id;
                this.Time = time;
                this.Direction = direction;
                this.Index = index;
            }
        }

        /// <summary>
        /// Value stored in the cache for one data id. It bundles the three outputs of LoadIndex so
        /// that a cache hit can return them without calling the base lens.
        /// </summary>
        class DatafileCacheInfo
        {
            public string DatafileName { get; set; }
            public VideoFileFrameIndexTable Index { get; set; }
            public DatafileInfo DatafileInfo { get; set; }

            public DateTime ReceiveTime { get; set; }

            public DatafileCacheInfo(string datafilename, VideoFileFrameIndexTable index, DatafileInfo datafileInfo)
            {
                this.DatafileName = datafilename;
                this.Index = index;
                this.DatafileInfo = datafileInfo;
            }
        }

        public TimeSpan CacheExpiration { get; set; }
        public int ReadAheadFiles { get; set; }
        /// <summary>
        /// Every background lookup passes this fixed request id to the base methods in place of the
        /// caller's id.
        /// </summary>
        private string READAHEAD_REQUESTID = "readahead";


        /// <summary>
        /// MemoryCache.Default is process-wide, so these entries share one store with any other
        /// user of the default cache; keys here are data id strings.
        /// </summary>
        ObjectCache _cache = null;
        /// <summary>
        /// Serializes the two foreground lookups. The read-ahead callbacks do not take this lock,
        /// so they can run alongside caller requests.
        /// </summary>
        object _sync = new object();

        /// <summary>
        /// Lets only one two-way scan from _GetDatafileCB run at a time. Passes queued by
        /// GetNextDatafile do not take this lock.
        /// </summary>
        object _cb_sync = new object();

        public CachingDatafileLens(IORequestGroup iogroup)
            : base(iogroup)
        {
            this.ReadAheadFiles = 2;
            this.CacheExpiration = new TimeSpan(0, 5, 0);
            _cache = System.Runtime.Caching.MemoryCache.Default;
        }

        public override bool GetNextDatafile(string request_id, int camera_id, DateTime time, PlayDirection direction, out VideoFileFrameIndexTable vindex, out long data_id, out string datafile_name, out DatafileInfo datafile_info, out bool attempt_to_read_past_end)
        {
            bool ok = false;

            lock (_sync)
            {
                ok = _GetNextDatafile(request_id, camera_id, time, direction, out vindex, out datafile_name, out data_id, out datafile_info, out attempt_to_read_past_end);

                if (ok)
                {
                    // The index from the base lookup is replaced by the one from LoadIndex, so a
                    // cached copy is returned when one exists.
                    ok = this.LoadIndex(data_id, out vindex, out datafile_name, out datafile_info);
                }

                if (ok)
                {
                    // Read-ahead starts at the edge of the file just returned, in the direction of
                    // play: its last timestamp going forward, its first in reverse. For any other
                    // direction, time keeps the caller's value.
                    if (direction == PlayDirection.Forward || direction == PlayDirection.SingleForward)
                        time = vindex.TimeIndex[vindex.TimeIndex.Count - 1];
                    if (direction == PlayDirection.Reverse || direction == PlayDirection.SingleReverse)
                        time = vindex.TimeIndex[0];

                    GetNextParams gnp = new GetNextParams(READAHEAD_REQUESTID, camera_id, time, direction, vindex);
                    ThreadPool.QueueUserWorkItem(new WaitCallback(_GetNextDataFileCB), gnp);
                }
            }
            return ok;
        }

        public override bool GetDatafile(string request_id, int camera_id, DateTime time, out long data_id, out string datafile_name, out DatafileInfo dfi, out VideoFileFrameIndexTable vindex, out int position)
        {
            bool ok = false;
            lock (_sync)
            {
                ok = _GetDatafile(request_id, camera_id, time, out datafile_name, out data_id, out dfi, out vindex, out position);

                if (ok)
                {
                    ok = this.LoadIndex(data_id, out vindex, out datafile_name, out dfi);
                    if (ok)
                    {
                        // Position becomes the first frame at or after the requested time. When
                        // there is none, for example when the time lies past the last frame, it
                        // falls back to 0.
                        if (!vindex.GetEqualOrGreaterThanPosition(time, out position))
                        {
                            position = 0;
                        }
                    }
                }

                if (ok)
                {
                    // The Stop direction is never used; _GetDatafileCB sets Direction and Time
                    // itself before each pass.
                    GetNextParams gnp = new GetNextParams(READAHEAD_REQUESTID, camera_id, time, PlayDirection.Stop, vindex);
                    ThreadPool.QueueUserWorkItem(new WaitCallback(_GetDatafileCB), gnp);
                }
            }
            return ok;
        }

        public override bool LoadIndex(long data_id, out VideoFileFrameIndexTable vindex, out string datafile_name, out DatafileInfo datafile_info)
        {
            bool ok = false;

            #region try to get from cache
            if (_cache.Contains(data_id.ToString()))
            {
                DatafileCacheInfo dci = _cache.Get(data_id.ToString()) as DatafileCacheInfo;
                datafile_name = dci.DatafileName;
                vindex = dci.Index;
                datafile_info = dci.DatafileInfo;

                ok = true;
                // This log line reads TimeIndex[0], so an index with an empty TimeIndex throws
                // here on a cache hit.
                Debug.WriteLine(string.Format("{0} from cache", vindex.TimeIndex[0]));
            }
            else
            {
                ok = base.LoadIndex(data_id, out vindex, out datafile_name, out datafile_info);
                if (ok)
                {
                    CacheItemPolicy policy = new CacheItemPolicy();
                    // With a sliding expiration, each read resets the timer. An index therefore
                    // stays cached as long as it is used at least once per CacheExpiration (five
                    // minutes by default).
                    policy.SlidingExpiration = this.CacheExpiration;
                    _cache.Set(data_id.ToString(), new DatafileCacheInfo(datafile_name, vindex, datafile_info), policy);
                    Debug.WriteLine(string.Format("{0} added to cache", vindex.TimeIndex[0]));
                }
            }
            #endregion
            
            return ok;
        }

        /// <summary>
        /// Scans both ways from the file GetDatafile located: forward from its last timestamp, then
        /// reverse from its first. Both passes reuse the same params object in turn.
        /// </summary>
        void _GetDatafileCB(Object state)
        {
            lock (_cb_sync)
            {
                GetNextParams gnp = state as GetNextParams;
                gnp.Direction = PlayDirection.Forward;
                gnp.Time = gnp.Index.TimeIndex[gnp.Index.TimeIndex.Count - 1];
                this._GetNextDataFileCB(gnp);

                gnp.Direction = PlayDirection.Reverse;
                gnp.Time = gnp.Index.TimeIndex[0];
                this._GetNextDataFileCB(gnp);
            }
        }

        /// <summary>
        /// Repeats the base lookup and LoadIndex ReadAheadFiles times. The results are thrown away;
        /// the only effect is that each index found lands in the cache. In Forward direction, each
        /// round moves Time to the end of the file it just loaded, so the next lookup reaches one
        /// file further.
        /// </summary>
        void _GetNextDataFileCB(Object state)
        {
            GetNextParams gnp = state as GetNextParams;

            bool ok = false;

            for (int i = 0; i < this.ReadAheadFiles; i++)
            {
                VideoFileFrameIndexTable vindex;
                string datafile_name;
                long data_id;
                DatafileInfo dfi;
                bool attempt_to_read_past_end;

                ok = _GetNextDatafile(gnp.RequestID, gnp.CameraID, gnp.Time, gnp.Direction, out vindex, out datafile_name, out data_id, out dfi, out attempt_to_read_past_end);
                if (ok)
                {
                    ok = this.LoadIndex(data_id, out vindex, out datafile_name, out dfi);
                }

                if (ok)
                {
                    if (gnp.Direction == PlayDirection.Forward)
                        gnp.Time = vindex.TimeIndex[vindex.TimeIndex.Count - 1];
                }
            }
        }

    }
}
