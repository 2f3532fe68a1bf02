/*
 * Plays back video from a database folder one frame at a time. A datafile lens finds the
 * recordings and an external ffmpeg binary pulls single frames out of them. The constructor wires
 * a FramePlayer's GotFrame and AttemptToReadPast events to private handlers and loads the folder's
 * system table and extended-data bag. GetStartImage must run first: it loads the datafile and
 * position for a camera and time and sets the current camera id, which Play needs. Each frame the
 * player reports is decoded and raised as GotFrame; when playback runs off a file's end, the
 * adjacent datafile is swapped into the player, or an end-of-search image is raised instead.
 */
namespace GarvoDor
{
    using ValriRen.NVR.Database;
    using ValriRen.NVR.Database.LowLevel;
    using static ValriRen.NVR.Database.LowLevel.IndexIO;
    using ValriRen.NVR.FFMPEG;
    using ValriRen.NVR.Networking;
    using ValriRen.NVR.UI.ProgressUI;
    using ValriRen.NVR.Utilities;
    using ValriRen.NVR.VideoCapture.VideoIndexing;
    using ValriRen.NVR.VideoDatabase;
    using ValriRen.NVR.VideoDatabase.DataFileLenses;
    using ValriRen.NVR.VideoDatabase.FrameExtraction;
    using ValriRen.Utilities.XML.Binary;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;

    public class LocalDatabaseFolderPlayer
    {
        #region Fields & Props

        /// <summary>
        /// The Folder setter changes only this field. The lens and file manager keep the
        /// constructor's folder, while UpdateExtendedData saves to whatever this holds.
        /// </summary>
        private string _folder = string.Empty;
        /// <summary>
        /// -1 means no camera is selected; only a successful GetStartImage sets it, and Play does
        /// nothing while it is -1.
        /// </summary>
        private int _current_camera_id = -1;
        private string _ffmpeg_exe = string.Empty;
        private FramePlayer _player = new FramePlayer();
        /// <summary>
        /// Path of the datafile loaded in the player, or empty after a failed lookup; ExtendedData
        /// reports it under "datafile".
        /// </summary>
        private string _last_datafile = string.Empty;
        private BasicPropertyBag _extended_data = new BasicPropertyBag();

        private object _sync_last_res = new object();
        private object _sync = new object();

        /// <summary>
        /// Most recent image raised through GotFrame and returned by LastImage; Play clears it when
        /// playback starts.
        /// </summary>
        private SearchImage _last_image_data;

        private IDatafileLens _datafilelens;
        private IFrameExtractor _frame_extractor;
        private IDaytableFilemanager _filemanager;

        /// <summary>
        /// Cached on the first GetDayTableCollection call and never reloaded afterwards.
        /// </summary>
        private DayTableCollection _dtc;

        public Dictionary<int, string> CameraNames { get; set; }

        public BasicPropertyBag ExtendedData
        {
            get
            {
                // The returned bag is built from the stored one, then loses the camera-names
                // entry, which is exposed through CameraNames instead, and gains the current
                // datafile path when there is one.
                var extended_data = new BasicPropertyBag(_extended_data);
                extended_data.Remove(new ValriRen.NVR.Constants().PLAYER.EXTENDEDDATAKEYS.CAMERANAMES);
                if (!string.IsNullOrEmpty(_last_datafile))
                {
                    extended_data.Set("datafile", _last_datafile);
                }
                return extended_data;
            }
        }

        public string Folder { get { return _folder; } set { _folder = value; } }

        #endregion Fields & Props

        #region Events

        public event EventHandler<SearchFrameInformationArgs> GotFrame;

        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;

        #endregion Events

        #region Construction

        public LocalDatabaseFolderPlayer(string folder)
        {
            _folder = folder;
            CameraNames = new Dictionary<int, string>();

            FFMPEGResource ffmpeg = new FFMPEGResource();
            // The path written here is the ffmpeg executable later handed to the frame extractor
            // for every frame.
            ffmpeg.ExtractFFMPEG(out _ffmpeg_exe);

            _datafilelens = new DatabaseFolderDatafileLens(folder);
            _frame_extractor = new ValriRen.NVR.VideoDatabase.FrameExtraction.FrameExtractor();

            _player.ServingToRemote = false;
            _player.SetPlaySpeed(0);
            _player.GotFrame += _player_GotFrame;
            _player.AttemptToReadPast += _player_AttemptToReadPast;

            _filemanager = new DayTableFileManager(folder);

            SystemTable system = SystemTableCache.GetSystemTableReaderWriter().Read(folder);

            // "N/A" is the serial recorded when the folder yields no system table.
            string serial = "N/A";
            if (system != null)
            {
                serial = system.DatabaseID;
            }

            // Replaces the field initializer's empty bag with the one stored in the folder's index
            // file. The folder path is then written into it, and camera names are read from it
            // with an empty dictionary as fallback.
            _extended_data = _LoadExtendedData(folder);
            _extended_data.Set("Folder", folder);
            CameraNames = _extended_data.Get<Dictionary<int, string>>(new ValriRen.NVR.Constants().PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, new Dictionary<int, string>());
            if(!_extended_data.Exists("serial number"))
            {
                _extended_data.Set("Serial Number",serial);
            }
        }

        #endregion Construction

        /// <summary>
        /// Returns null until a frame index has been loaded into the player. Otherwise it pairs the
        /// frame information at the player's current position with the current camera id.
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

        #region Index

        private BasicPropertyBag _LoadExtendedData(string folder)
        {
            Serialize serializer = new Serialize();
            BasicPropertyBag extended_data = (BasicPropertyBag)serializer.FromDisk(Path.Combine(folder, new ValriRen.NVR.Constants().PLAYER.FOLDERPLAYER.FILENAME_INDEX));
            // A null result from the reader becomes an empty bag, so this never returns null.
            if (extended_data == null)
            {
                extended_data = new BasicPropertyBag();
            }
            return extended_data;
        }

        private void _SaveExtendedData(string folder, BasicPropertyBag extended_data)
        {
            Serialize serializer = new Serialize();
            serializer.ToDisk(Path.Combine(folder, new ValriRen.NVR.Constants().PLAYER.FOLDERPLAYER.FILENAME_INDEX), extended_data, true);

        }

        /// <summary>
        /// Each call rewrites the whole bag to the index file under the current Folder, including
        /// the "Folder" and serial entries added at construction.
        /// </summary>
        public void UpdateExtendedData(string key, string data)
        {
            _extended_data.Set(key, data);
            _SaveExtendedData(_folder, _extended_data);
        }

        #endregion Index

        /// <summary>
        /// Loads through the file manager only once. If that load fails, an empty collection is
        /// cached in its place, so later calls do not try again.
        /// </summary>
        public DayTableCollection GetDayTableCollection()
        {
            if (_dtc == null)
            {
                if (!_filemanager.LoadDayTableCollection(out _dtc))
                {
                    _dtc = new DayTableCollection();
                }
            }
            return _dtc.Clone();
        }

        /// <summary>
        /// Succeeds only when the collection lists the date and the first day-table id for it
        /// loads; any other ids for that date are ignored. On failure daytable is a new, empty
        /// DayTable, not null.
        /// </summary>
        public bool GetDayTable(DateTime date, out DayTable daytable)
        {
            var result = false;
            daytable = new DayTable();
            DayTableCollection dtc = GetDayTableCollection();
            if (dtc.Exists(date.Date))
            {
                List<long> dayids = dtc.GetDayTableID(date);
                if (dayids.Count > 0)
                {
                    DayTable dt;
                    if (_filemanager.LoadDayTable(dayids[0], out dt))
                    {
                        daytable.Add(dt);
                        result = true;
                    }
                }
            }
            return result;
        }

        #region Search Playback

        /// <summary>
        /// Asks the lens for the datafile next to the current one for the same camera, searching
        /// from the event frame's time in the event's direction.
        /// </summary>
        private void _player_AttemptToReadPast(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            VideoFileFrameIndexTable vindex = null;
            string datafile_name = string.Empty;
            DatafileInfo datafile_info = null;
            bool success = false;
            long dataid;
            bool lens_flag;
            success = _datafilelens.GetNextDatafile("internal_datalens", _player.FrameIndextable.CameraID, e.Frame.Time, e.Direction, out vindex, out dataid, out datafile_name, out datafile_info, out lens_flag);

            // Cleared on failure so ExtendedData stops naming a file once playback has run out of
            // data.
            _last_datafile = success ? datafile_name : string.Empty;

            if (success)
            {
                _player.FrameIndextableSourceFile = datafile_name;
                _player.DatafileInformation = datafile_info;
                _player.FrameIndextable = vindex;
                // The new index is entered from just outside its range: position -1 going forward
                // and TimeIndex.Count going back, e.g. 300 for a 300-entry index. Any other
                // direction leaves the position unchanged.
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
                SearchImage image_data = new SearchImage();
                image_data.State = ImageState.AttemptToReadPastEndOfSearch;
                _last_image_data = image_data;
                SearchFrameInformationArgs sfi = new SearchFrameInformationArgs(image_data);
                sfi.CameraNumber = _current_camera_id;
                sfi.DataFilename = datafile_name;
                GotFrame(this, sfi);
                e.Cancel = true;
            }

        }

        /// <summary>
        /// The codec comes from the index's "codec" entry and stays empty when that entry is
        /// absent.
        /// </summary>
        private void _player_GotFrame(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            byte[] filedata = new byte[0];
            VideoFileFrameIndexTable vindex = ((FramePlayer)sender).FrameIndextable;

            string codec = string.Empty;
            if (vindex.ExtendedData.ContainsKey("codec"))
            {
                codec = vindex.ExtendedData["codec"];
            }

            var sw = new Stopwatch();
            sw.Start();

            string message;

            // The frame is found by its position in the index. The index's frame rate is handed to
            // the extractor, along with the last play direction.
            bool success = _frame_extractor.GetFrame("internal_frameextractor", _current_camera_id, _ffmpeg_exe, _player.FrameIndextableSourceFile, vindex, ((FramePlayer)sender).LastPlayDirection(), vindex.FPS, codec, e.Frame.Position, 0, 0, out filedata, out message);
            sw.Stop();
            // On success the image carries the bytes, the frame time, the camera and the source
            // file. A failure raises only an Error state, without camera number or filename.
            // _last_image_data is set before GotFrame fires, so a handler calling LastImage sees
            // this image.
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
            // last image, so LastImage reports Error until the next frame arrives.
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
        /// Unlike Play, this is passed on even when no camera is selected (id -1).
        /// </summary>
        public void Stop()
        {
            _player.Play(_current_camera_id, FramePlayer.PlayDirection.Stop);
        }

        /// <summary>
        /// Never returns null: with nothing stored it builds a new image in the Error state.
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
        /// The lock keeps two start requests from interleaving while they load the shared player.
        /// The lens supplies the datafile, its index and the start position, and the player gets
        /// all three before GetFrame asks for that position. On failure an Error image is raised,
        /// and the camera id is left as it was.
        /// </summary>
        public void GetStartImage(int camera_id, DateTime selected_date)
        {
            SearchImage image_data = new SearchImage();
            lock (_sync)
            {
                long datafile_id;
                string datafile_name;
                ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo datafile_info;
                VideoFileFrameIndexTable vindex;
                int position;

                if (_datafilelens.GetDatafile("internal_datalens", camera_id, selected_date, out datafile_id, out datafile_name, out datafile_info, out vindex, out position))
                {

                    _player.FrameIndextableSourceFile = datafile_name;
                    _player.DatafileInformation = datafile_info;
                    _player.FrameIndextable = vindex;
                    _player.GetFrame(position);
                    _current_camera_id = camera_id;
                    _last_datafile = datafile_name;
                }
                else
                {
                    image_data.State = ImageState.Error;
                    _last_image_data = image_data;
                    _last_datafile = string.Empty;
                    GotFrame(this, new SearchFrameInformationArgs(image_data));
                }
            }
        }

        #endregion Search Playback
    }
}
