/*
 * Keeps decoded frames in MemoryCache.Default as one list of PositionData per video file name, and
 * refills that list from ffmpeg in the background. GetFrame looks up the requested position in the
 * cache. On a miss, ExtractFrames extracts that single frame, caches it and queues a read-ahead.
 * On a hit, GetBalanceCount measures how far the cached frames reach in the play direction, and
 * GetFrame queues _ReadAhead for the next batch when that distance is small. _ReadAhead runs one
 * at a time, adds an end-of-file marker entry when ffmpeg returns short, and can go on into the
 * next datafile; _sync guards every access to the lists.
 */
using ValriRen.NVR.VideoDatabase.DataFileLenses;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.Caching;
using System.Threading;

using static ValriRen.NVR.VideoDatabase.FramePlayer;

namespace ValriRen.NVR.VideoDatabase.FrameExtraction
{
    public class CachingFrameExtractor : IFrameExtractor
    {
        /// <summary>
        /// Arguments of one extraction handed to a thread-pool callback. _ReadAhead changes
        /// Position and VideoFilename on this object as it goes, and every PositionData it creates
        /// points to the same instance.
        /// </summary>
        class ExtractionParams
        {
            public string RequestID { get; set; }
            public int CameraID { get; set; }

            public string FFMPEGExePath { get; set; }
            public string VideoFilename { get; set; }
            public int FrameRate { get; set; }
            public string Codec { get; set; }
            public int Position { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }

            public VideoFileFrameIndexTable VideoIndex { get; set; }
            public PlayDirection Direction { get; set; }

            public int ReadAhead { get; set; }

            public ExtractionParams(string request_id, int camera_id, string ffmpeg_exe_path, string video_filename, VideoFileFrameIndexTable index, PlayDirection direction, int framerate, string codec, int position, int width, int height, int read_ahead)
            {
                this.FFMPEGExePath = ffmpeg_exe_path;
                this.VideoFilename = video_filename;

                this.FrameRate = framerate;
                this.Codec = codec;
                this.Position = position;
                this.Width = width;
                this.Height = height;

                this.VideoIndex = index;
                this.Direction = direction;

                this.RequestID = request_id;
                this.CameraID = camera_id;

                this.ReadAhead = read_ahead;


            }
        }

        /// <summary>
        /// One cached frame. Position is copied from the params when the entry is built, so later
        /// changes to the shared params do not move it. The end-of-file entry is one of these whose
        /// Position is the marker value and whose TotalFramesFound is set.
        /// </summary>
        class PositionData
        {
            public int Position { get; set; }
            public byte[] ImageData { get; set; }
            public string FFMPEGMessage { get; set; }
            public DateTime ReceiveTime { get; set; }
            public ExtractionParams EParams { get; set; }
            
            public int TotalFramesFound { get; set; }
            /// <summary>
            /// Milliseconds that GetFromCache sleeps before returning this frame. _ReadAhead sets
            /// it to the average extraction time per frame of the batch it came from.
            /// </summary>
            public double PlaybackDelay { get; set; }

            public PositionData(ExtractionParams extraction_params, byte[] image_data, string ffmpeg_message)
            {
                this.Position = extraction_params.Position;
                this.ImageData = image_data;
                this.FFMPEGMessage = ffmpeg_message;
                this.ReceiveTime = DateTime.Now;
                this.EParams = extraction_params;
                this.TotalFramesFound = -1;
                this.PlaybackDelay = 0;
            }
        }

        /// <summary>
        /// Base size of each read-ahead batch; the shortfall below MinimumFramesInCache is added on
        /// top.
        /// </summary>
        public int ReadAheadFrames { get; set; }
        /// <summary>
        /// When the cached reach ahead of the read position is at or below this count, GetFrame
        /// starts a read-ahead. ExtractFrames also uses it as the size of the first read-ahead
        /// after a miss.
        /// </summary>
        public int MinimumFramesInCache { get; set; }

        public int WaitTimeout { get; set; }

        public TimeSpan CacheExpiration { get; set; }

        ObjectCache _cache = null;

        /// <summary>
        /// Negative position used as the key of the end-of-file entry in a file's list.
        /// </summary>
        int _total_frames_found_marker = -99;

        /// <summary>
        /// Set to 1 while a read-ahead runs and read only by CanRead; the gate itself is _is_busy2.
        /// </summary>
        long _is_busy = 0; 
        object _sync = new object();

        object _entry_sync = new object();

        /// <summary>
        /// Gate for _ReadAhead: CompareExchange lets one run in, and any run queued while it is
        /// busy returns at once and drops its request.
        /// </summary>
        long _is_busy2 = 0; 

        /// <summary>
        /// Optional. When set, a read-ahead that reaches the end of a file asks this lens for the
        /// adjacent datafile and continues there.
        /// </summary>
        public IDatafileLens GetNextDatafileHandler { get; set; }
        
        public CachingFrameExtractor()
        {
            this.ReadAheadFrames = 60;
            this.MinimumFramesInCache = 5;
            this.WaitTimeout = 2000;
            this.CacheExpiration = new TimeSpan(0, 5, 0);
            _cache = System.Runtime.Caching.MemoryCache.Default;
        }

        public bool GetFrame(string request_id, int camera_id, string ffmpeg_exe_path, string video_filename, VideoFileFrameIndexTable vindex, PlayDirection direction, int framerate, string codec, int position, int width, int height, out byte[] image_data, out string ffmpeg_message)
        {
            bool ok = false;
            image_data = new byte[0];
            ffmpeg_message = string.Empty;

            #region read from cache
            Stopwatch sw_g = new Stopwatch();
            sw_g.Start();
            PositionData pos_data;
            ok = GetFromCache(video_filename, position, out pos_data);
            sw_g.Stop();
            Debug.WriteLine(string.Format("caching extractor getframe speed : {0} success : {1}", sw_g.ElapsedMilliseconds, ok));
            #endregion

            if (!ok)
            {
                // A miss extracts only the requested frame (count 1), then reads it back from the
                // cache so that pos_data is filled the same way as on a hit.
                ok = this.ExtractFrames(request_id, camera_id, ffmpeg_exe_path, video_filename, vindex, direction, framerate, codec, position, width, height, 1, out image_data, out ffmpeg_message);
                if (ok)
                    ok = GetFromCache(video_filename, position, out pos_data);
            }

            if (ok)
            {
                image_data = pos_data.ImageData;
                ffmpeg_message = pos_data.FFMPEGMessage;

                int first_in_cache, last_in_cache;
                // The balance is the distance from the read position to the furthest cached
                // position in the play direction; for any other direction it is 0.
                int balance = GetBalanceCount(video_filename, direction, position, out first_in_cache, out last_in_cache);
                if (balance <= this.MinimumFramesInCache)
                {
                    // Example: minimum 5, read-ahead 60, balance 3 gives 62 frames, starting at
                    // last_in_cache + 1, or in reverse ending at first_in_cache - 1.
                    int rah = this.MinimumFramesInCache - balance + this.ReadAheadFrames;

                    #region fix position
                    // Example in reverse: first cached 40 and rah 62 give Math.Max(1, -22) = 1, so
                    // rah becomes 39 and the batch covers 1..39, ending just before the cached
                    // range. Going forward, the batch starts right after the last cached frame.
                    if (direction == PlayDirection.Reverse || direction == PlayDirection.SingleReverse)
                    {
                        position = Math.Max(1, first_in_cache - rah);
                        rah = first_in_cache - position;
                    }
                    else
                        position = last_in_cache + 1;
                    #endregion

                    // In reverse, rah is 0 once the first cached position is 1, and nothing is
                    // queued.
                    if (rah > 0)
                    {
                        ExtractionParams eparams = new ExtractionParams(request_id, camera_id, ffmpeg_exe_path, video_filename, vindex, direction, framerate, codec, position, width, height, rah);
                        Debug.WriteLine(string.Format("cachingframeextractor read ahead requested{0}, balance : {1}", rah, balance));
                        // If a read-ahead is already running, this request is dropped by the gate
                        // in _ReadAhead rather than waiting.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this._ReadAhead), eparams);
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// Counts only when position_read itself is cached; otherwise it returns 0 with both
        /// outputs 0. It measures distance, not number of frames, so gaps in the list count as
        /// well. Example: cached 10..30 and read 25 gives 5 going forward and 15 in reverse.
        /// </summary>
        int GetBalanceCount(string video_filename, PlayDirection direction, int position_read, out int first_position_in_cache, out int last_position_in_cache)
        {
            int balance_count = 0;

            first_position_in_cache = 0;
            last_position_in_cache = 0;

            lock (_sync)
            {
                if (_cache.Contains(video_filename) && (_cache[video_filename] as List<PositionData>).FindIndex(p => p.Position == position_read) != -1)
                {
                    List<int> positions = (_cache[video_filename] as List<PositionData>).Select(p => p.Position).ToList();
                    positions.Sort();

                    last_position_in_cache = positions[positions.Count - 1];
                    first_position_in_cache = positions[0];

                    if (direction == PlayDirection.Forward || direction == PlayDirection.SingleForward)
                    {
                        balance_count = Math.Abs(last_position_in_cache - position_read);
                    }

                    if (direction == PlayDirection.Reverse || direction == PlayDirection.SingleReverse)
                    {
                        balance_count = Math.Abs(position_read - first_position_in_cache);
                    }
                }
            }

            return balance_count;
        }

        /// <summary>
        /// When the list holds the position more than once, the first match is returned. The
        /// PlaybackDelay sleep happens while _sync is held, so other cache access waits for it as
        /// well.
        /// </summary>
        bool GetFromCache(string video_filename, int position, out PositionData position_data)
        {
            bool ok = false;
            position_data = null;

            Stopwatch sw_spin = new Stopwatch();
            sw_spin.Start();
            int first, last;
            long balance = GetBalanceCount(video_filename, PlayDirection.Forward, position, out first, out last);
            sw_spin.Stop();
            Debug.WriteLine(string.Format("spin until speed : {0}", sw_spin.ElapsedMilliseconds));

            lock (_sync)
            {
                if (_cache.Contains(video_filename) && (_cache[video_filename] as List<PositionData>).FindIndex( p => p.Position == position ) != -1)
                {
                    position_data = (_cache[video_filename] as List<PositionData>).First(p => p.Position == position);
                    Debug.WriteLine("frame from cache");
                    ok = true;
                    if (position_data.PlaybackDelay > 0)
                    {
                        Thread.Sleep( Convert.ToInt32( position_data.PlaybackDelay ));
                    }
                }
            }

            return ok;
        }

        bool EOF(string video_filename, int position_requested)
        {
            /*
             This method will return true if the data in the cache tells us
             we are beyond the end of a file.
             
             */
            bool ok = false;
            lock(_sync)
            {
                if (_cache.Contains(video_filename) && (_cache[video_filename] as List<PositionData>).FindIndex( p => p.Position == _total_frames_found_marker) != -1)
                {
                    int total = (_cache[video_filename] as List<PositionData>).First(p => p.Position == _total_frames_found_marker).TotalFramesFound;

                    // A total of -1 means nothing was recorded. Example: total 120 makes position
                    // 121 past the end, but not 120.
                    if (total > -1)
                    {
                        ok = position_requested > total;
                    }
                }
            }

            return ok;
        }

        bool CanRead()
        {
            return (Interlocked.Read(ref _is_busy) == 0);
        }

        /// <summary>
        /// The list for a file is created, with sliding expiration, on the first frame added.
        /// Positions are not checked for duplicates, so a frame extracted twice is stored twice.
        /// </summary>
        void AddToCache(PositionData position_data)
        {
            lock (_sync)
            {
                if (!_cache.Contains(position_data.EParams.VideoFilename))
                {
                    CacheItemPolicy policy = new CacheItemPolicy();
                    policy.SlidingExpiration = this.CacheExpiration;
                    _cache.Set(position_data.EParams.VideoFilename, new List<PositionData>(), policy);
                }

                (_cache[position_data.EParams.VideoFilename] as List<PositionData>).Add(position_data);
                Debug.WriteLine(string.Format("Added frame {0}", position_data.Position));
            }
        }

        /// <summary>
        /// Extracts e_params.ReadAhead frames from e_params.Position and caches them one position
        /// each. When ffmpeg returns fewer frames than asked, it records the end of file and, if a
        /// next datafile exists, loops to take the remainder from position 1 of that file. Errors
        /// are logged, and both busy flags are cleared in finally.
        /// </summary>
        void _ReadAhead(Object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy2, 1, 0) == 0)
            {
                try
                {
                Debug.WriteLine("cachingframeextractor reading ahead");
                Interlocked.Exchange(ref _is_busy, 1);

                ExtractionParams e_params = state as ExtractionParams;

                bool oka22 = false;
                byte[] data = new byte[0];
                string console = string.Empty;

                bool loopback = false;

                // Shrinks by the number of frames already stored each time the loop crosses into
                // another file.
                int frames_to_extract = e_params.ReadAhead;

                do
                {
                    Stopwatch sw = new Stopwatch();
                    if (!this.EOF(e_params.VideoFilename, e_params.Position))
                    {
                        sw.Start();
                        oka22 = FFMPEG.FrameExtractor.ExtractFrames(e_params.FFMPEGExePath, e_params.VideoFilename, e_params.Codec,
                            FFMPEG.FrameExtractor.ConvertPositionToSeconds(e_params.FrameRate, e_params.Position), e_params.Width, e_params.Height, frames_to_extract, out data, out console);
                        sw.Stop();
                    }

                    if (oka22)
                    {
                        PositionData pd = null;
                        // With a count of 1, the whole ffmpeg output is stored as one frame at
                        // e_params.Position.
                        if (frames_to_extract == 1)
                        {
                            pd = new PositionData(e_params, data, console);
                            #region add to cache
                            AddToCache(pd);
                            #endregion

                            loopback = false;
                        }
                        else
                        {
                            int position = e_params.Position;
                            List<byte[]> frames = FFMPEG.FrameExtractor.ParseFrames(data);
                            Debug.WriteLine(string.Format("cachingframeextractor extracted {0} frames of {1} requested , in {2} ms", frames.Count, frames_to_extract, sw.ElapsedMilliseconds));
                            // Integer division, so the per-frame delay is truncated: 1000 ms over
                            // 60 frames gives 16.
                            double pp = frames.Count > 0 ? sw.ElapsedMilliseconds / frames.Count : 0;

                            foreach (byte[] frame in frames)
                            {
                                // Frames get consecutive positions starting at the batch's first
                                // position.
                                e_params.Position = position;
                                pd = new PositionData(e_params, frame, console);
                                pd.PlaybackDelay = pp;
                        
                                #region add to cache
                                AddToCache(pd);
                                #endregion

                                position++;
                            }

                            #region check for end of file
                            // A short batch is taken as the end of the file. Example: start 100,
                            // ask 60, get 20 gives positions 100..119, position ends at 120, and
                            // TotalFramesFound is 119.
                            if (frames.Count < frames_to_extract)
                            {
                                #region add eof marker
                                pd = new PositionData(e_params, new byte[0], console);
                                pd.Position = this._total_frames_found_marker;
                                pd.TotalFramesFound = position - 1;
                                pd.PlaybackDelay = pp;
                                #region add to cache
                                AddToCache(pd);
                                #endregion
                                Debug.WriteLine("end of file");
                                #endregion

                                #region check whether to move to next file
                                if (e_params.VideoIndex != null && this.GetNextDatafileHandler != null)
                                {
                                    PlayDirection direction = PlayDirection.Forward;
                                    if (e_params.Direction == PlayDirection.Reverse || e_params.Direction == PlayDirection.SingleReverse)
                                        direction = PlayDirection.Reverse;

                                    // The lookup time is the edge of the current file's index in
                                    // the play direction: its last timestamp going forward, its
                                    // first in reverse.
                                    DateTime time = e_params.VideoIndex.TimeIndex[e_params.VideoIndex.TimeIndex.Count - 1];
                                    if (direction == PlayDirection.Reverse)
                                        time = e_params.VideoIndex.TimeIndex[0];

                                    VideoFileFrameIndexTable vindex;
                                    long data_id = 0;
                                    string datafile_name;
                                    Database.LowLevel.IndexIO.DatafileInfo datafile_info;
                                    bool eof;

                                    if (GetNextDatafileHandler.GetNextDatafile(e_params.RequestID, e_params.CameraID, time, direction, out vindex, out data_id, out datafile_name, out datafile_info, out eof))
                                    {
                                        // Continues in the new file from position 1 with the
                                        // frames still owed; for example, 60 asked and 20 received
                                        // leaves 40.
                                        e_params.VideoFilename = datafile_name;
                                        e_params.Position = 1;
                                        FFMPEG.FrameExtractor.ConvertPositionToSeconds(e_params.FrameRate, e_params.Position);
                                        frames_to_extract = frames_to_extract - frames.Count;

                                        loopback = true;
                                    }
                                    else
                                    {
                                        loopback = false;
                                    }
                                }
                                else
                                {
                                    loopback = false;
                                }
                                #endregion
                            }
                            else
                            {
                                loopback = false;
                            }
                            #endregion
                        }
                    }
                    else
                    {
                        loopback = false;
                    }


                } while (loopback);
                }
                catch (Exception ex)
                {
                    ValriRen.NVR.Logging.Log.WriteToDebugErrorLog("CachingFrameExtractor", "_ReadAhead", ex.Message);
                }
                finally
                {
                    // Both flags are cleared even after an exception, so a later GetFrame can
                    // start a new read-ahead.
                    _is_busy2 = 0;
                    Debug.WriteLine("cachingframeextractor DONE reading ahead");
                    Interlocked.Exchange(ref _is_busy, 0);
                }
            }
            else
            {
                Debug.WriteLine("cachingframeextractor BUSY");
            }
        }

        /// <summary>
        /// Synchronous extraction used on a cache miss. It stores the output as one entry at
        /// position, unless the file's end-of-file entry shows position is past the end, and then
        /// queues a read-ahead of MinimumFramesInCache frames.
        /// </summary>
        bool ExtractFrames(string request_id, int camera_id, string ffmpeg_exe_path, string video_filename, VideoFileFrameIndexTable vindex, PlayDirection direction, int framerate, string codec, int position, int width, int height, int frames, out byte[] data, out string console_output)
        {
            bool ok = false;
            data = new byte[0];
            console_output = string.Empty;

            #region get first frame
            if (!this.EOF(video_filename, position))
            {
                ok = FFMPEG.FrameExtractor.ExtractFrames(ffmpeg_exe_path, video_filename, codec, FFMPEG.FrameExtractor.ConvertPositionToSeconds(framerate, position), width, height, frames, out data, out console_output);
            }

            if (ok)
            {
                // The queued read-ahead starts from the same position as the frame just extracted.
                ExtractionParams eparams = new ExtractionParams(request_id, camera_id, ffmpeg_exe_path, video_filename, vindex, direction, framerate, codec, position, width, height, this.MinimumFramesInCache);
                PositionData ped = new PositionData(eparams, data, console_output);

                #region add to cache
                AddToCache(ped);
                #endregion

                ThreadPool.QueueUserWorkItem(new WaitCallback(this._ReadAhead), eparams);
            }
            #endregion

            return ok;
        }
    }
}
