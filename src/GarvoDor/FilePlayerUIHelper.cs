/*
 * Presents one indexed video file through the player UI interfaces. LoadFile extracts the file's
 * frame index, optionally behind a progress dialog. A successful load stores the index, points the
 * LocalSearchFilePlayer at the file and rebuilds a VideoFileTable from the index's time list.
 * Calendar queries read that table, and every camera query answers with the one camera ID found in
 * the index. Frames pass from the player's events through _player_GotFrame, which adds the frame's
 * place within its minute before raising GotFrame. Methods that read _index without a null check
 * expect a successful load to have happened first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

using ValriRen.NVR.VideoCapture;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.VideoDatabase;
using ValriRen.Utilities;
using ValriRen.Utilities.StringManipulation;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.Database;
using ValriRen.NVR.UI.ProgressUI;
using ValriRen.NVR.UI;
using System.Threading;

namespace GarvoDor
{
    /// <summary>
    /// Local File Player - Part of GUI Project because need to have access to User Access Management
    /// </summary>
    public class FilePlayerUIHelper : IPlayerUIHelper, IFileOrFolderPlayerActions
    {
        #region Private Storage
        /// <summary>
        /// Frame player for the loaded file. It is created once in the constructor and reused for
        /// every later load.
        /// </summary>
        private LocalSearchFilePlayer _player;
        /// <summary>
        /// Index of the loaded file. It is null until _LoadFile succeeds and is replaced on each
        /// later successful load.
        /// </summary>
        private VideoFileFrameIndexTable _index;
        /// <summary>
        /// Set to 1 by GetMinuteImage when it requests a frame, and back to 0 when _player_GotFrame
        /// forwards one. It is read and written only through Interlocked.
        /// </summary>
        private long _is_busy;
        #endregion // Private Storage

        #region Public Properties and Events
        /// <summary>
        /// The getter builds a new UserInformation on every call and the setter discards its value,
        /// so no user state is kept here.
        /// </summary>
        public ValriRen.NVR.UserAccess.UserInformation CurrentUser
        {
            get
            { 
                return new ValriRen.NVR.UserAccess.UserInformation();
            }

            set
            {
            }
        }

        public event EventHandler<ValriRen.NVR.VideoDatabase.SearchFrameInformationArgs> BeforeGotFrame;
        #endregion // Public Properties and Events

        #region Constructor and Member Variables
        /// <summary>
        /// Constructor
        /// </summary>
        public FilePlayerUIHelper()
        {
            // The handlers are attached once here; every frame the player delivers reaches this
            // helper's events through them.
            _player = new LocalSearchFilePlayer();
            _player.BeforeGotFrame += _player_BeforeGotFrame;
            _player.GotFrame += _player_GotFrame;
        }
        #endregion // Constructor and Member Variables

        #region Helper Functions.

        /// <summary>
        /// With an owner window, the load runs as the callback of AsyncProgressDialog, with the
        /// filename as its State, and the dialog's result is returned. Without one, the load runs
        /// directly on the caller's thread.
        /// </summary>
        public bool LoadFile(System.Windows.Window owner_window, string filename)
        {
            bool success = false;
            if (owner_window != null)
            {
                // Display the dialog box, increasing the display load
                ProgressDialogInitArgs init_params = new ProgressDialogInitArgs();
                init_params.State = filename;
                init_params.WindowSize = new System.Windows.Size(280, 320);
                init_params.Owner = owner_window;
                init_params.DisplayFailureMessage = true;
                init_params.FailureMessage = "Failed To Open File";
                init_params.DisplaySuccessMessage = false;
                init_params.Callback = _AsyncLoadFile;
                success = AsyncProgressDialog.ShowDialog(init_params);
            }
            else
            {
                // A null progress callback makes _AsyncLoadFile skip all progress and failure
                // messages.
                success = _AsyncLoadFile(filename, null);
            }
            return success;
        }


        /// <summary>
        /// Do the actual work to load the file
        /// </summary>
        /// <param name="state"></param>
        /// <param name="async_cb"></param>
        /// <returns></returns>
        private bool _AsyncLoadFile(object state, ProgressUIUpdateCallbackDelegate async_cb)
        {
            if (async_cb != null) async_cb("Reading...");
            // State is the filename that LoadFile passed as init_params.State or as the direct
            // argument.
            bool success = _LoadFile((string)state);

            // The failure text is only shown through the dialog; a direct call just gets false.
            if (!success && async_cb != null)
            {
                async_cb("This is not a valid MP4 created by a \r\nversion 8 or higher ValriRen DVR/NVR");
            }

            return success;
        }

        /// <summary>
        /// Load the file, get the index, and create a File Table
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private bool _LoadFile(string filename)
        {
            VideoFileFrameIndexTable index;

            // The result goes into a local first, so a failed extraction leaves _index untouched.
            bool is_successful = GetIndexFromFile(filename, out index);

            if (is_successful)
            {
                // All three updates happen only on success. After a failed load, the previously
                // loaded file, index and table stay in use.
                _index = index;

                _player.SetDataFileName(filename);
                // The table is rebuilt for the index's camera and filled from its TimeIndex.
                // Calendar, minute and first-day queries all read this table.
                _file_table = new VideoFileTable(_index.CameraID);
                _file_table.Convert(_index.TimeIndex);
            }

            return is_successful;
        }


        /// <summary>
        /// Before any load, this reads the empty table created with camera 0 at construction.
        /// </summary>
        public DateTime GetFirstDay()
        {
            return _file_table.GetFirstDay();
        }

        /// <summary>
        /// Starts as an empty table for camera 0, so calendar queries have a non-null table before
        /// a file is loaded.
        /// </summary>
        private VideoFileTable _file_table = new VideoFileTable(0);

        /// <summary>
        /// Attempt to read the index from a file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private bool GetIndexFromFile(string filename, out VideoFileFrameIndexTable index)
        {
            index = null;

            VideoFileIndexer index_extractor = new VideoFileIndexer();

            return index_extractor.ExtractIndex(filename, out index);
        }
        #endregion

        #region Player Event Processing
        /// <summary>
        /// When the actual parent window gets a frame, add minute date for that frame
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _player_GotFrame(object sender, SearchFrameInformationArgs e)
        {
            // The frames of the indexed minute that contains the frame's time.
            var segment = _file_table.GetFrames(e.ImageData.Time);
            
            // A frame whose time is in no indexed minute (an Error frame carries no time) is
            // forwarded without minute position.
            if (segment.Count > 0)
            {
                e.MinutePositionInfo = new MinutePositionInformation();
                // The result is 1-based. If the minute's first frame is at position 1200 and this
                // frame is at 1203, then 1203 - 1200 + 1 = 4. TotalFrames is Count - 1, so a
                // minute holding 60 frames reports 59.
                e.MinutePositionInfo.CurrentPosition = e.CurrentFramePosition - segment[0].Position + 1;
                e.MinutePositionInfo.TotalFrames = segment.Count - 1;
            }

            // The busy flag is cleared only when GotFrame has subscribers; with none, it stays at
            // its last value.
            if (GotFrame != null)
            {
                // The flag is cleared before handlers run, so a handler calling GotLastMinuteImage
                // already sees true.
                Interlocked.Exchange(ref _is_busy, 0);
                GotFrame(sender, e);
            }
        }

        /// <summary>
        /// Finds the minute containing time and takes the frame at the 0-based position. It sets
        /// busy and seeks to that frame's time through GetStartImage. A position outside the minute
        /// does nothing and leaves the flag unchanged. cameraid is not used; the index's camera is.
        /// </summary>
        public void GetMinuteImage(int cameraid, DateTime time, int position)
        {
            if (_file_table != null)
            {
                var segment = _file_table.GetFrames(time);

                if (position >= 0 && position < segment.Count)
                {
                    Interlocked.Exchange(ref _is_busy, 1);
                    GetStartImage(_index.CameraID, segment[position].TimeInformation);
                }
            }
        }


        /// <summary>
        /// True once the frame requested by GetMinuteImage has been forwarded, or when no request
        /// is pending.
        /// </summary>
        public bool GotLastMinuteImage()
        {
            return Interlocked.Read(ref _is_busy) == 0;
        }

        /// <summary>
        /// Passes the player's pre-frame event on, unchanged, to this helper's BeforeGotFrame
        /// subscribers.
        /// </summary>
        private void _player_BeforeGotFrame(object sender, SearchFrameInformationArgs e)
        {
            BeforeGotFrame(sender, e);
        }
        #endregion // Player Event Proccesing

        #region Interface Functions




        /// <summary>
        /// camera_id is not used. The name comes from the index's "cameraname" extended data, or
        /// else from the file-name part of the loaded path. It is "Unknown" before any load.
        /// </summary>
        public string GetCameraName(int camera_id)
        {
            string camera_name = "Unknown";

            if (_index!=null)
            {
                if (_index.ExtendedData.ContainsKey("cameraname"))
                {
                    camera_name = _index.ExtendedData["cameraname"];
                }
                else
                {
                    camera_name = System.IO.Path.GetFileName(_player.GetDataFileName());
                }
            }

            return camera_name;
        }

        public Dictionary<int, string> GetCameraNames()
        {
            // Builds a one-entry map: the file's camera ID and its name.
            return new Dictionary<int,string>(){{_index.CameraID, GetCameraName(_index.CameraID)}};
        }

        /// <summary>
        /// Returns 0 for any camera.
        /// </summary>
        public int GetCameraNumber(int camera_id)
        {
            return 0;
        }

        /// <summary>
        /// Returns a fixed connection ID whatever the state.
        /// </summary>
        public int GetConnectionID()
        {
            return 9999999;
        }

        /// <summary>
        /// username is not used; the month's day flags come from the file table.
        /// </summary>
        public bool[] GetDays(string username,  DateTime date)
        {
            return _file_table.GetDays(date);
        }

        /// <summary>
        /// Return the actual deviceid from the specified camera number.
        /// </summary>
        /// <param name="camera_number"></param>
        /// <returns></returns>
        public int GetDeviceIDFromCameraNumber(int camera_number)
        {
            // The argument is not used, because the file holds exactly one camera.
            return _index.CameraID;
        }

        public int GetDeviceIDFromPositionNumber(int position_number)
        {
            return _index.CameraID;
        }

        /// <summary>
        /// Return dictionary of camera ids with camera numbers as keys
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, int> GetDisplayPositions()
        {
            Dictionary<int, int> positions = new Dictionary<int, int>();

            if (_index != null)
            {
                // The single camera sits at display position 0. Before a load, the map is empty.
                positions[0] = _index.CameraID;
            }

            return positions;
        }


        public Dictionary<int, bool[]> GetHours(string username,  int camera_number, DateTime date)
        {
            Dictionary<int, bool[]> hours = new Dictionary<int,bool[]>();

            if(_index != null){
                // The result is keyed by the file's camera ID whatever camera_number is passed.
                hours[_index.CameraID] = _file_table.GetHours(date);
            }
            
            return hours;
        }

        public string GetLastSearchImageResolution(int connection_id)
        {
            return string.Empty;
        }

        public int GetMaximumSupportedCameras()
        {
            // A file holds a single camera stream.
            return 1;
        }

        public bool[] GetMinutes(string username,  int camera_number, DateTime date)
        {
            // username and camera_number are not used; the minutes come from the one file table.
            return _file_table.GetMinutes(date);
        }

        public System.Windows.Media.Imaging.BitmapSource GetSampleImage(int camera_id)
        {
            return null;
        }

        /// <summary>
        /// Get the first image from the camera close to the specified date/time
        /// </summary>
        /// <param name="camera_number"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public void GetStartImage(int camera_number, DateTime date)
        {
            // Playback is stopped before seeking. camera_number is replaced by the index's camera,
            // and the seek is skipped before any load.
            _player.Stop();

            if (_index != null)
            {
                _player.GetStartImage(_index.CameraID, date);
            }
        }

        /// <summary>
        /// Raised from _player_GotFrame after minute position data has been added to the frame.
        /// </summary>
        public event EventHandler<ValriRen.NVR.VideoDatabase.SearchFrameInformationArgs> GotFrame;

        public bool IsPlaying()
        {
            return _player.IsPlaying();
        }


        public ValriRen.NVR.Networking.SearchImage LastImage()
        {
            return _player.LastImage();
        }

        public List<ValriRen.NVR.DeviceDiscovery.CaptureDevice> LoadDevices()
        {
            return new List<ValriRen.NVR.DeviceDiscovery.CaptureDevice>();
        }

        public void Play(ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection direction)
        {
            // Stopping first makes Play restart in the requested direction rather than run on top
            // of current playback.
            _player.Stop();
            _player.Play(direction);
        }

        /// <summary>
        /// When user comes to export an image, need to know where to save and have some user access
        /// </summary>
        /// <param name="image_source"></param>
        public void SaveStillImage(ValriRen.NVR.VideoDatabase.VideoBookmark bookmark, ImageSource image_source, System.Windows.Window parent_window, Slider zoom_slider, ScrollViewer zoom_scroll)
        {
            ValriRen.NVR.Utilities.UI.ImageLayoutConfiguration image_config =
                  new ValriRen.NVR.Utilities.UI.ImageLayoutConfiguration();

            // The save prompt starts with every caption item unchecked.
            image_config.StartWithCaptionItemsUnchecked = true;
            // The `as` cast passes null when image_source is not an SGImageWrapper.
            SaveUIZoomableImage.PromptAndSave(parent_window, bookmark, image_source as GlassFrameStreamViewer.SGImageWrapper, image_config, zoom_slider, zoom_scroll);
        }

        public void SetPlaySpeed(int speed)
        {
            _player.SetPlaySpeed(speed);
        }

        public void SetRemoteSearchViewingResolution(int connection_id, string resolution)
        {
            // unused here
        }

        public bool UserAuthorization(ValriRen.NVR.UserAccess.UserAuthority authority, bool show_reject_dialog = true)
        {
            // Every authority is granted and show_reject_dialog is never read, so no rejection
            // dialog appears from here.
            return true;
        }



        #endregion // Interface Functions



        #region IFileOrFolderPlayerActions
        /// <summary>
        /// Returns "N/A" when no file is loaded or the key is absent. The key is looked up exactly
        /// as given, while SetExtendedData stores keys lowercased.
        /// </summary>
        public string GetExtendedData(string key)
        {
            string data = "N/A";
            // Show right now even if not available

            if ( _index != null && _index.ExtendedData.ContainsKey(key))
            {
                data = _index.ExtendedData[key];
            }
            
            return data;
        }

        /// <summary>
        /// Builds a display table of labels and values from the index, the extended data and the
        /// file on disk. If no file is loaded, it holds only an "Error" entry.
        /// </summary>
        public Dictionary<string, string> GetExtendedData()
        {
            Dictionary<string, string> additional_info = new Dictionary<string, string>();
            
            if (_file_table != null && _index != null)
            {
                additional_info["ID"] = GetExtendedData("id");
                additional_info["Date Created"] = GetExtendedData("created");
                additional_info["Camera ID"] = _index.CameraID.ToString();
                additional_info["Camera Number"] = GetExtendedData("cameranumber");
                additional_info["Camera Name"] = GetExtendedData("cameraname");
                additional_info["Serial Number"] = GetExtendedData("serialnumber");
                additional_info["Site Name"] = GetExtendedData("sitename");
                additional_info["IP Address"] = GetExtendedData("ipaddress");
                additional_info["Created By User"] = GetExtendedData("user");
                // Start and End are the first and last TimeIndex entries, so the index must hold
                // at least one time.
                additional_info["Start"] = _index.TimeIndex[0].ToString("yyyy MMM dd, HH:mm:ss.fff");
                additional_info["End"] = _index.TimeIndex[_index.TimeIndex.Count - 1].ToString("yyyy MMM dd, HH:mm:ss.fff");
                // The cast truncates to whole seconds: a span of 330.9 seconds shows as 330
                // seconds. Play Time is computed separately, from the index's DurationInSeconds.
                additional_info["Duration"] = SizeMeasurementToStringConversions.SecondsToString(
                    (int)_index.TimeIndex[_index.TimeIndex.Count - 1].Subtract(_index.TimeIndex[0]).TotalSeconds);
                additional_info["Total Frames"] = _index.TotalFrames.ToString("d");
                additional_info["Frames Per Second"] = _index.FPS.ToString();
                additional_info["Play Time"] = SizeMeasurementToStringConversions.SecondsToString(Convert.ToInt32(_index.DurationInSeconds));
                additional_info["Codec"] = GetExtendedData("codec");
                additional_info["Resolution"] = GetExtendedData("resolution");
                additional_info["Notes"] = GetExtendedData("notes");
                // The bookmark count comes from the player's bookmark list for this file.
                additional_info["Bookmarks"] = GetBookmarks().Count.ToString("d");
                additional_info["Filename"] = _player.GetDataFileName();
                
                // Any error reading the file size is swallowed, and the "File Size" entry is then
                // left out.
                try
                {
                    System.IO.FileInfo finfo = new FileInfo(_player.GetDataFileName());
                    additional_info["File Size"] = SizeMeasurementToStringConversions.FileSizeToString(finfo.Length);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                additional_info["Error"] = "No Information";
            }
            
            return additional_info;
        }

        #endregion


        public LocalSearchFilePlayer.InFileBookmark GetBookmarkFromCurrentPotition()
        {
            // The player builds the bookmark from its current playback position.
            return _player.GetBookmarkForCurrentPosition();
        }

        public List<LocalSearchFilePlayer.InFileBookmark> GetBookmarks()
        {
            return _player.GetBookmarks();
        }

        public bool SaveBookmarks(List<LocalSearchFilePlayer.InFileBookmark> bookmarks)
        {
            // The player persists the list; its success flag is returned.
            return _player.SaveBookmarks(bookmarks);
        }

        /// <summary>
        /// Builds the database-style structures the clip extractor expects, describing just this
        /// file. It creates one DataFileReference with ID 0 that points at the loaded file and
        /// index. It also creates day tables covering the index's first to last time, registered in
        /// a collection keyed by date.
        /// </summary>
        private void _IndexForClipExtration(out ValriRen.NVR.Database.DayTableCollection daytable_collection, 
            out Dictionary<long, ValriRen.NVR.Database.DayTable> daytable_record,
            out Dictionary<long, DataFileReference> datafile_references)
        {
            daytable_collection = new DayTableCollection();
            daytable_record = new Dictionary<long, DayTable>();
            datafile_references = new Dictionary<long, DataFileReference>();

             DataFileReference datareference = new DataFileReference();

             datareference.ReferenceID = 0;
             datareference.CameraID = _index.CameraID;
             datareference.Filename = _player.GetDataFileName();
             datareference.Index = _index;

             datafile_references[0] = datareference;

             DayTable daytable = new DayTable();
             List<DayTable> dayrecords;

             // Add records the file's time span for the camera under reference 0 and returns
             // further DayTable records through dayrecords.
             daytable.Add(datareference.CameraID, _index.TimeIndex[0], _index.TimeIndex[_index.TimeIndex.Count - 1], datareference.ReferenceID, out dayrecords);

             // The original table is appended after those records, so it receives the highest
             // DataID in the numbering below.
             dayrecords.Add(daytable);

             long count = 0;
             foreach (DayTable current_record in dayrecords)
             {
                 // DataIDs run from 0 in list order and double as keys in daytable_record.
                 current_record.DataID = count;
                 daytable_record[current_record.DataID.Value] = current_record;

                 // A record whose date already has a table is merged into the first table
                 // registered for that date; otherwise it becomes that date's collection entry.
                 // For example, records 0 and 1 on the same date: 0 is registered and 1 is added
                 // into record 0.
                 if (daytable_collection.HasDayTableID(current_record.Date.Value))
                 {
                     long id = daytable_collection.GetDayTableID(current_record.Date.Value)[0];
                     if (daytable_record.ContainsKey(id)) daytable_record[id].Add(current_record);
                 }
                 else
                 {
                     daytable_collection.Add(current_record.DataID.Value, current_record);
                 }

                 count++;
             }

        }
        /// <summary>
        /// Describes the loaded file as a one-file database and hands it, with the bookmark and
        /// window, to PlayerClipExtractionHelper. This class always uses the regular ExtractClip
        /// path.
        /// </summary>
        public void ExtractClip(System.Windows.Window owner_window, ValriRen.NVR.VideoDatabase.VideoBookmark bookmark)
        {
            DayTableCollection daytable_collection;
            Dictionary<long, DayTable> daytable_record;
            Dictionary<long, DataFileReference> datafile_references;

            _IndexForClipExtration(out daytable_collection, out daytable_record, out datafile_references);

            PlayerClipExtractionHelper.PlayerClipExtractionHelperParams extraction_params = new PlayerClipExtractionHelper.PlayerClipExtractionHelperParams();

            extraction_params.Bookmark = bookmark;
            extraction_params.DataFileReferences = datafile_references;
            extraction_params.DaytableCollection = daytable_collection;
            extraction_params.DayTableRecords = daytable_record;
            extraction_params.OwnerWindow = owner_window;

            PlayerClipExtractionHelper clip_helper = new PlayerClipExtractionHelper();
            clip_helper.ExtractClip(extraction_params);
        }

        /// <summary>
        /// Does nothing before a load. The key is lowercased before it is written both to the index
        /// and through the player.
        /// </summary>
        public void SetExtendedData(string key, string data)
        {
            if (_index != null)
            {
                _index.ExtendedData[key.ToLower()] = data;
                _player.UpdateExtendedData(key.ToLower(), data);
            }
        }

        public List<int> GetAllCameraIDs(string username)
        {
            // Holds only the loaded file's camera ID.
            return new List<int>(){_index.CameraID}; 
        }
    }
}
