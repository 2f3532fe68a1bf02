/*
 * Builds and keeps its own index of a folder of video datafiles, then plays them back frame by
 * frame through a FramePlayer and an external ffmpeg binary. LoadFolder must succeed first. It
 * restores a saved index or, when there is none or the user agrees to rebuild, reads each
 * datafile's frame index in parallel, numbers the files as datafile references, sorts them into
 * day tables keyed by date and saves the result. GetStartImage then picks the day table for a date
 * and, within it, the datafile and position for a camera and time. When the player moves past
 * either end of a file, the handler searches that same day table for the next or previous
 * datafile; each reported frame is decoded at a seek time and raised as GotFrame.
 */
namespace GarvoDor
{
    using ValriRen.NVR.Database;
    using ValriRen.NVR.FFMPEG;
    using ValriRen.NVR.Networking;
    using ValriRen.NVR.UI.ProgressUI;
    using ValriRen.NVR.Utilities;
    using ValriRen.NVR.VideoCapture.VideoIndexing;
    using ValriRen.NVR.VideoDatabase;
    using ValriRen.Utilities.XML.Binary;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    public class LocalFolderPlayer
    {
        #region Fields & Props

        /// <summary>
        /// Maps each date to day-table ids. The first id registered for a date names the table that
        /// later files on that date are merged into.
        /// </summary>
        private DayTableCollection _daytable_collection = new DayTableCollection();
        /// <summary>
        /// Day tables by id, including tables that have also been merged into another table for the
        /// same date.
        /// </summary>
        private Dictionary<long, DayTable> _daytable_record = new Dictionary<long, DayTable>();
        /// <summary>
        /// Maps each reference id to a datafile name and its frame index.
        /// </summary>
        private DatafileReferenceManager _dfr_manager = new DatafileReferenceManager();
        private SearchImage _last_image_data;
        /// <summary>
        /// Day table for the date chosen by GetStartImage. Every switch between datafiles during
        /// playback searches only this table.
        /// </summary>
        private DayTable _dt = new DayTable();
        private int _current_camera_id = -1;
        private string _ffmpeg_exe = string.Empty;
        private FramePlayer _player = new FramePlayer();
        private ValriRen.NVR.Constants _constants = new ValriRen.NVR.Constants();
        private BasicPropertyBag _extended_data = new BasicPropertyBag();

        private object _sync = new object();

        /// <summary>
        /// ExtendedData, DayTableCollection and DayTableRecords return the fields themselves, so
        /// callers hold the live objects until LoadFolder or _LoadIndex replaces them.
        /// </summary>
        public BasicPropertyBag ExtendedData { get { return _extended_data; } }

        public Dictionary<int, string> CameraNames { get; set; }

        /// <summary>
        /// Set only when LoadFolder restores an index or reads at least one file;
        /// UpdateExtendedData saves into this folder.
        /// </summary>
        public string Folder { get; set; }

        public DayTableCollection DayTableCollection { get { return _daytable_collection; } }

        public Dictionary<long, DayTable> DayTableRecords { get { return _daytable_record; } }

        public Dictionary<long, DataFileReference> DataFileReferences { get { return _dfr_manager.GetReference(); } }

        #endregion Fields & Props

        #region Events

        public event EventHandler<SearchFrameInformationArgs> GotFrame;

        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;

        #endregion Events

        #region Construction

        /// <summary>
        /// All tables start empty and are filled only by LoadFolder.
        /// </summary>
        public LocalFolderPlayer()
        {
            CameraNames = new Dictionary<int, string>();

            FFMPEGResource ffmpeg = new FFMPEGResource();
            ffmpeg.ExtractFFMPEG(out _ffmpeg_exe);

            _player.ServingToRemote = false;
            _player.SetPlaySpeed(0);
            _player.GotFrame += _player_GotFrame;
            _player.AttemptToReadPast += _player_AttemptToReadPast;
        }

        #endregion Construction

        #region Folder

        /// <summary>
        /// Returns true when a saved index loaded or at least one datafile was read. async_cb
        /// receives status text, and its return value is taken as the user's cancel request.
        /// </summary>
        public bool LoadFolder(string folder, ValriRen.NVR.UI.ProgressUI.ProgressUIUpdateCallbackDelegate async_cb)
        {

            var is_any_success = false;

            async_cb("Loading index from folder...");

            // A restored index counts as success on its own. If it looks stale, the user decides
            // whether to rebuild.
            var run_full_load = !_LoadIndex(folder);

            if (!run_full_load)
            {
                is_any_success = true;

                async_cb("Checking if index is current...");
                if (_CheckForStaleIndex(folder))
                {
                    run_full_load = _AskToReindex();
                }
            }

            if (run_full_load)
            {
                async_cb("Indexing...");

                // A rebuild starts from empty tables and resets success, so a rebuild that reads
                // no file returns false even though the old index had loaded.
                is_any_success = false;
                _dfr_manager = new DatafileReferenceManager();
                _daytable_collection = new DayTableCollection();
                _daytable_record = new Dictionary<long, DayTable>();

                List<string> files = _GetDBFiles(folder);

                long reference_id = 0;
                long daytable_id = 0;

                long max = files.Count;
                object sync = new object();
                Parallel.For(0, max, (i) =>
                {
                    // This flag is local to each iteration and set only when that iteration called
                    // async_cb. The test below reads reference_id, the count of files read so far,
                    // not the loop index. Status therefore goes out while that count is 0, 200,
                    // 400 and so on, and every iteration before the first successful read reports.
                    var user_cancelled = false;

                    // only update the status every 200 files or else the UI updates cause a lock up
                    if (reference_id % 200 == 0)
                    {
                        // Keeps worker threads from calling async_cb at the same time.
                        lock (sync)
                        {
                            user_cancelled = async_cb("Processing File " + (reference_id + 1) + " of " + files.Count);
                        }
                    }

                    VideoFileFrameIndexTable index = null;
                    bool success = VideoDatabaseBackup.GetIndexFromFile(files[(int)i], out index);
                    if (success && !user_cancelled)
                    {
                        is_any_success = true;

                        // Each successful file gets a unique id from 0 upward in the order its
                        // read finishes, not its place in the list. For example, the third file to
                        // finish gets id 2.
                        long new_reference_id = System.Threading.Interlocked.Increment(ref reference_id) - 1;

                        DataFileReference dfr = new DataFileReference();
                        dfr.ReferenceID = new_reference_id;
                        dfr.CameraID = index.CameraID;
                        dfr.Filename = files[(int)i];
                        dfr.Index = index;
                        _dfr_manager.Add(dfr.ReferenceID, dfr);
                    }

                });

                // Day tables are built on one thread after all reads are done. The reference being
                // processed when a cancel comes back is still added before the loop stops.
                var reference_ids = _dfr_manager.GetIDs();

                var num_of_references = reference_ids.Count;
                var is_cancelled = false;
                for (var i = 0; i < reference_ids.Count(); i++)
                {
                    var user_cancelled = async_cb("Updating Index " + (i + 1) + " of " + num_of_references);
                    _AddToDayTable(_dfr_manager.GetIndex(reference_ids[i]), _dfr_manager.GetReference(reference_ids[i]), ref daytable_id);

                    if (user_cancelled)
                    {
                        is_cancelled = true;
                        break;
                    }
                }

                // Saved only when at least one file was read and the day tables were not cut
                // short, so a folder with no readable datafiles gets no index file.
                if (is_any_success && !is_cancelled)
                {
                    _SaveIndex(folder);
                }
            }

            // A cancelled rebuild still returns true and sets Folder when any file was read; only
            // the save is skipped.
            if (is_any_success)
            {
                Folder = folder;
            }

            return is_any_success;
        }

        /// <summary>
        /// Modal Yes/No prompt; only Yes starts a rebuild.
        /// </summary>
        private static bool _AskToReindex()
        {
            return MessageBox.Show("Datafiles exist that are newer than the index.\r\nReIndex files ?", "Alert", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Any error while listing the folder gives an empty list, and LoadFolder then reports
        /// failure.
        /// </summary>
        private List<string> _GetDBFiles(string folder)
        {
            var files = new List<string>();
            try
            {
                files.AddRange(Directory.GetFiles(folder, _constants.DATABASE.FILENAMES.DATAFILENAMEMASK));
            }
            catch (Exception)
            {
            }

            return files;
        }

        /// <summary>
        /// Needs an index with at least one timestamp: its first and last entries give the span
        /// passed to DayTable.Add, which returns further tables in l. dt is appended to l so it
        /// goes through the same loop. Only tables that have a date get an id and a record.
        /// </summary>
        private void _AddToDayTable(VideoFileFrameIndexTable index, DataFileReference dfr, ref long daytable_id)
        {
            DayTable dt = new DayTable();
            List<DayTable> l;
            dt.Add(dfr.CameraID, index.TimeIndex[0], index.TimeIndex[index.TimeIndex.Count - 1], dfr.ReferenceID, out l);

            l.Add(dt);

            foreach (DayTable td in l)
            {
                if (td.Date != null)
                {

                    td.DataID = daytable_id;

                    _daytable_record[td.DataID.Value] = td;
                    // The first table registered for a date stays that date's entry in the
                    // collection. A later table for the same date keeps its own record and is also
                    // merged into the first. With two files on one date, the first gets id 0 and
                    // enters the collection; the second gets id 1, is stored as record 1 and added
                    // to record 0.
                    if (_daytable_collection.HasDayTableID(td.Date.Value))
                    {
                        long tid = _daytable_collection.GetDayTableID(td.Date.Value)[0];

                        if (_daytable_record.ContainsKey(tid))
                        {
                            _daytable_record[tid].Add(td);
                        }
                    }
                    else
                    {
                        _daytable_collection.Add(td.DataID.Value, td);
                    }
                    // Advances only for dated tables and is shared by ref across every call in one
                    // rebuild, so ids never repeat.
                    daytable_id++;
                }
            }
        }

        #endregion Folder

        #region Index

        /// <summary>
        /// Writes the collection, the records and the datafile references under their own keys.
        /// Camera names are written only when there are any, and the extended-data entries are
        /// merged into the same bag.
        /// </summary>
        private void _SaveIndex(string folder)
        {
            BasicPropertyBag bag = new BasicPropertyBag();
            bag.Set(_constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABLECOLLECTION, _daytable_collection);
            bag.Set(_constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABELRECORDS, _daytable_record);
            bag.Set(_constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DATAFILEREFERENCE, _dfr_manager.GetReference());
            if (CameraNames.Count > 0)
            {
                bag.Set(_constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, CameraNames);
            }

            if (_extended_data.Count() > 0)
            {
                bag.Add(_extended_data);
            }
            Serialize serializer = new Serialize();
            serializer.ToDisk(Path.Combine(folder, _constants.PLAYER.FOLDERPLAYER.FILENAME_INDEX), bag, true);
        }

        /// <summary>
        /// Folder must already be set by a successful LoadFolder, because every call rewrites the
        /// whole index into that folder.
        /// </summary>
        public void UpdateExtendedData(string key, string data)
        {
            _extended_data.Set(key, data);
            _SaveIndex(this.Folder);
        }

        /// <summary>
        /// Only counts are compared: 120 matching files against 118 stored references is stale, and
        /// equal counts are not. An error while listing counts as not stale.
        /// </summary>
        private bool _CheckForStaleIndex(string folder)
        {
            var is_stale = false;
            try
            {
                is_stale = Directory.GetFiles(folder, _constants.DATABASE.FILENAMES.DATAFILENAMEMASK).Length != _dfr_manager.Count();
            }
            catch (Exception)
            {
            }
            return is_stale;
        }

        /// <summary>
        /// On success, references, day tables, records, camera names and extended data are all
        /// replaced from the saved index. On a null result nothing changes, and false sends
        /// LoadFolder into a full rebuild.
        /// </summary>
        private bool _LoadIndex(string folder)
        {
            bool success = false;

            FolderPlayerIndexIO.FolderPlayerIndex index = null;
            index = FolderPlayerIndexIO.Load(folder);

            if (index != null)
            {
                _dfr_manager.SetReference(index.DatafileReferences);
                _daytable_collection = index.DayTables;
                _daytable_record = index.DayTableRecords;
                CameraNames = index.CameraNames;
                _extended_data = index.ExtendedData;
                success = true;
            }

            return success;
        }

        #endregion Index

        #region Search Playback

        /// <summary>
        /// Moves playback into the neighbouring datafile, entered at position -1 going forward or
        /// TimeIndex.Count going back. When there is none, _GetNextDatafile has already raised the
        /// end-of-search image, so only Cancel is set here.
        /// </summary>
        private void _player_AttemptToReadPast(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            VideoFileFrameIndexTable vindex = null;
            string datafile_name = string.Empty;
            if (_GetNextDatafile(_player.FrameIndextable.CameraID, e.Frame.Time, e.Direction, out vindex, out datafile_name))
            {

                _player.FrameIndextableSourceFile = datafile_name;
                _player.FrameIndextable = vindex;
                if ((e.Direction == FramePlayer.PlayDirection.Forward) || (e.Direction == FramePlayer.PlayDirection.SingleForward))
                {
                    _player.SetCurrentPosition(-1);
                }
                if ((e.Direction == FramePlayer.PlayDirection.Reverse) || (e.Direction == FramePlayer.PlayDirection.SingleReverse))
                {
                    _player.SetCurrentPosition(vindex.TimeIndex.Count);
                }
            }
            else
            {
                //no more data in this direction!
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Forward directions ask the current day table for the next data id after time, and
        /// reverse directions for the previous one; any other direction leaves the list empty. An
        /// empty list raises an AttemptToReadPastEndOfSearch image through GotFrame, with an empty
        /// filename, and returns false.
        /// </summary>
        private bool _GetNextDatafile(int camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out string datafile_name)
        {
            bool success = false;
            vindex = null;
            datafile_name = string.Empty;

            List<long> dataids = new List<long>();

            if ((direction == FramePlayer.PlayDirection.Forward) || (direction == FramePlayer.PlayDirection.SingleForward))
            {
                dataids = _dt.GetNextDataID(camera_id, time);
            }

            if ((direction == FramePlayer.PlayDirection.Reverse) || (direction == FramePlayer.PlayDirection.SingleReverse))
            {
                dataids = _dt.GetPreviousDataID(camera_id, time);
            }

            if (dataids.Count > 0)
            {
                success = _LoadIndex(dataids, out vindex, out datafile_name);
            }
            else
            {
                SearchImage image_data = new SearchImage();
                image_data.State = ImageState.AttemptToReadPastEndOfSearch;
                _last_image_data = image_data;
                SearchFrameInformationArgs sfi = new SearchFrameInformationArgs(image_data);
                sfi.CameraNumber = _current_camera_id;
                sfi.DataFilename = datafile_name;
                GotFrame(this, sfi);
            }
            return success;
        }

        /// <summary>
        /// Uses only the first id, so the list must not be empty; both callers check Count first.
        /// Returns false when the reference manager has no entry for that id.
        /// </summary>
        private bool _LoadIndex(List<long> datafile_ids, out VideoFileFrameIndexTable vindex, out string datafile_name)
        {
            bool success = false;
            vindex = null;
            datafile_name = string.Empty;

            if (_dfr_manager.Exists(datafile_ids[0]))
            {
                datafile_name = _dfr_manager.GetFilename(datafile_ids[0]);
                vindex = _dfr_manager.GetIndex(datafile_ids[0]);
                success = true;
            }

            return success;
        }

        private bool GetFrame(string ffmpeg_exe, string video_file, string codec, int framerate, int position, out byte[] image_data)
        {
            image_data = new byte[0];

            // This is the seek time in seconds. At frame rate 10, position 25 seeks to 2.5.
            decimal stepPostponed = FrameExtractor.ConvertPositionToSeconds(framerate, position);
            string message = string.Empty;
            // The extractor's message is dropped; only the success flag and the image bytes reach
            // the caller.
            return FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec, stepPostponed, 0, 0, out image_data, out message);
        }

        /// <summary>
        /// The codec is read from the index's extended data under the constants' codec key and
        /// stays empty when missing.
        /// </summary>
        private void _player_GotFrame(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            byte[] filedata = new byte[0];
            VideoFileFrameIndexTable vindex = ((FramePlayer)sender).FrameIndextable;

            string codec = string.Empty;
            if (vindex.ExtendedData.ContainsKey(_constants.PLAYER.EXTENDEDDATAKEYS.CODEC))
            {
                codec = vindex.ExtendedData[_constants.PLAYER.EXTENDEDDATAKEYS.CODEC];
            }

            // The frame position becomes a seek time at the index's frame rate.
            bool success = GetFrame(_ffmpeg_exe,
                                    _player.FrameIndextableSourceFile,
                                    codec,
                                    vindex.FPS,
                                    e.Frame.Position,
                                    out filedata);
            // On success the image carries the bytes, the frame time, the camera, the source file
            // and the frame position. A failed extraction raises only an Error state.
            // _last_image_data is set before GotFrame fires.
            SearchImage image_data = new SearchImage();
            if (success)
            {
                image_data.State = ImageState.ImageData;
                image_data.Data = filedata;
                image_data.Time = e.Frame.Time;
                _last_image_data = image_data;
                SearchFrameInformationArgs sfi = new SearchFrameInformationArgs(image_data);
                sfi.CameraNumber = _current_camera_id;
                sfi.DataFilename = _player.FrameIndextableSourceFile;
                sfi.CurrentFramePosition = e.Frame.Position;
                GotFrame(this, sfi);
            }
            else
            {
                image_data.State = ImageState.Error;
                _last_image_data = image_data;
                GotFrame(this, new SearchFrameInformationArgs(image_data));
            }
            _last_image_data = image_data;
        }

        /// <summary>
        /// Takes the first day-table id for the date, and an id with no record gives an empty
        /// table. When the collection has no id for the date, _dt keeps the table from the previous
        /// call.
        /// </summary>
        private void _LoadDaytable(DateTime selecteddate)
        {
            List<long> dayids = _daytable_collection.GetDayTableID(selecteddate);
            if (dayids.Count > 0)
            {
                if (_daytable_record.ContainsKey(dayids[0]))
                {
                    _dt = _daytable_record[dayids[0]];
                }
                else
                {
                    _dt = new DayTable();
                }
            }
        }

        public bool IsPlaying()
        {
            return _player.IsPlaying();
        }

        public void SetPlaySpeed(int speed)
        {
            _player.SetPlaySpeed(speed);
        }

        public void Play(FramePlayer.PlayDirection direction)
        {
            // Ignored until GetStartImage has chosen a camera. Any direction but Stop clears the
            // last image, so LastImage gives Error until the next frame.
            if (_current_camera_id != -1)
            {
                if (direction != FramePlayer.PlayDirection.Stop)
                {
                    _last_image_data = null;
                }
                _player.Play(_current_camera_id, direction);
            }
        }

        /// <summary>
        /// Passed on to the player even when no camera is selected.
        /// </summary>
        public void Stop()
        {
            _player.Play(_current_camera_id, FramePlayer.PlayDirection.Stop);
        }

        /// <summary>
        /// Never returns null; an Error-state image is built when nothing is stored.
        /// </summary>
        public SearchImage LastImage()
        {
            if (_last_image_data != null)
            {
                return _last_image_data;
            }
            return new SearchImage() { State = ImageState.Error };
        }

        /// <summary>
        /// The lock keeps start requests from interleaving on the shared day table and player. The
        /// camera id changes only when a datafile was found. A failure raises an Error image and
        /// leaves the previous id in place.
        /// </summary>
        public void GetStartImage(int camera_id, DateTime selected_date)
        {
            SearchImage image_data = new SearchImage();
            lock (_sync)
            {
                _LoadDaytable(selected_date);
                if (_GetDatafile(_dt, camera_id, selected_date))
                {
                    _current_camera_id = camera_id;
                }
                else
                {
                    image_data.State = ImageState.Error;
                    _last_image_data = image_data;
                    GotFrame(this, new SearchFrameInformationArgs(image_data));
                }
            }
        }

        private bool _GetDatafile(DayTable dt, int camera_id, DateTime time)
        {
            bool success = false;
            // The search starts one millisecond before the requested time, e.g. 10:00:00.000 is
            // looked up as 09:59:59.999.
            List<long> dataids = dt.GetNextDataID(camera_id, time.AddMilliseconds(-1));
            if (dataids.Count > 0)
            {
                VideoFileFrameIndexTable vindex = null;
                string datafile_name = string.Empty;
                if (_LoadIndex(dataids, out vindex, out datafile_name))
                {
                    success = true;

                    int i = 0;
                    // Playback starts at the first index entry at or after the requested time, or
                    // at position 0 when there is none.
                    if (!vindex.GetEqualOrGreaterThanPosition(time, out i))
                    {
                        i = 0;
                    }
                    _player.FrameIndextableSourceFile = datafile_name;
                    _player.FrameIndextable = vindex;
                    _player.GetFrame(i);
                }
            }
            return success;
        }

        /// <summary>
        /// Returns null until a frame index is loaded. Otherwise it returns the frame information
        /// at the player's current position together with the current camera id.
        /// </summary>
        public LocalSearchFilePlayer.InFileBookmark GetBookmarkForCurrentPosition()
        {
            LocalSearchFilePlayer.InFileBookmark bookmark = null;
            if (_player.FrameIndextable != null)
            {
                int current_position = _player.GetCurrentPosition();
                var ffrinf = _player.GetFrameInformation(current_position);
                bookmark = new LocalSearchFilePlayer.InFileBookmark();
                bookmark.FrameInformation = ffrinf;
                bookmark.CameraID = _current_camera_id;
            }
            return bookmark;
        }

        #endregion Search Playback
    }
}
