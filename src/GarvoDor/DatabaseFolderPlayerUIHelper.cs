/*
 * Lets the player UI browse and play a folder of database day tables. LoadFolder must run first:
 * it creates the LocalDatabaseFolderPlayer in _player and the access object in _access, and the
 * other members read through these. Calendar queries (days, hours, minutes, first day) read the
 * player's day tables. Playback calls stop the player before starting again. Bookmarks are
 * serialised as XML to bookmarks.list in the folder. The player's frame events are raised again as
 * this helper's events. Clip extraction gathers the bookmark's day tables and indexed data files
 * through DatabaseFolderClipTables and passes them to PlayerClipExtractionHelper.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace GarvoDor
{
    /// <summary>
    /// Database backup folder player (a folder holding DAYTABLES), on the pattern of FolderPlayerUIHelper.
    /// </summary>
    public class DatabaseFolderPlayerUIHelper : IPlayerUIHelper, IFileOrFolderPlayerActions, IFolderPlayerUIHelperActions
    {
        #region Private Storage
        /// <summary>
        /// Null until LoadFolder assigns it, so any other member called before a folder is loaded
        /// dereferences null.
        /// </summary>
        private LocalDatabaseFolderPlayer _player;
        /// <summary>
        /// Wraps the same player; only ExtractClip reads it.
        /// </summary>
        private DatabaseFolderAccessMethod _access;
        /// <summary>
        /// Combined with the player's folder for both reading and saving, so each backup folder has
        /// its own bookmark list.
        /// </summary>
        const string BOOKMARKS_FILENAME = "bookmarks.list";
        #endregion // Private Storage

        #region Public Properties and Events
        public ValriRen.NVR.UserAccess.UserInformation CurrentUser
        {
            // A new, empty UserInformation is built on every get, and the setter ignores its
            // value.
            get { return new ValriRen.NVR.UserAccess.UserInformation(); }
            set { }
        }

        /// <summary>
        /// Raised with the player as sender, through the forwarding lambdas set up in LoadFolder.
        /// </summary>
        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;
        public event EventHandler<SearchFrameInformationArgs> GotFrame;
        #endregion // Public Properties and Events

        #region IFolderPlayerUIHelperActions
        /// <summary>
        /// Loads when the folder's day tables name at least one day.
        /// </summary>
        public bool LoadFolder(Window owner_window, string folder)
        {
            _player = new LocalDatabaseFolderPlayer(folder);
            // The lambdas read this helper's events when the player raises them, so handlers added
            // after LoadFolder still receive frames.
            _player.BeforeGotFrame += (s, e) => BeforeGotFrame?.Invoke(s, e);
            _player.GotFrame += (s, e) => GotFrame?.Invoke(s, e);
            _access = new DatabaseFolderAccessMethod(_player);
            // The result is true only when the collection has an oldest date ID, which means at
            // least one recorded day.
            return _player.GetDayTableCollection().GetOldestDateID().HasValue;
        }

        /// <summary>
        /// The oldest day and the cameras recorded on it.
        /// </summary>
        public KeyValuePair<DateTime, List<int>> GetFirstDay()
        {
            // Defaults: the current time and no cameras. They are returned when there is no oldest
            // ID or its day table fails to load.
            DateTime first_day = DateTime.Now;
            List<int> cameras = new List<int>();
            DayTableCollection dtc = _player.GetDayTableCollection();
            long? oldest_id = dtc.GetOldestDateID();
            DayTable dt;
            // The oldest ID is converted to a date and that day's table is loaded. Both steps must
            // succeed before the defaults are replaced.
            if (oldest_id.HasValue && _player.GetDayTable(dtc.GetDate(oldest_id.Value).Value, out dt))
            {
                first_day = dtc.GetDate(oldest_id.Value).Value;
                cameras = dt.GetCameraIDs();
            }
            return new KeyValuePair<DateTime, List<int>>(first_day, cameras);
        }

        public List<LocalSearchFilePlayer.InFileBookmark> GetBookmarks()
        {
            List<LocalSearchFilePlayer.InFileBookmark> list = null;
            // When the file is missing the list stays null, and the ?? below turns it into an
            // empty list. A deserialiser returning null ends the same way.
            if (File.Exists(Path.Combine(_player.Folder, BOOKMARKS_FILENAME)))
            {
                list = new ValriRen.Utilities.XML.Serialize().FromDisk<List<LocalSearchFilePlayer.InFileBookmark>>(Path.Combine(_player.Folder, BOOKMARKS_FILENAME));
            }
            return list ?? new List<LocalSearchFilePlayer.InFileBookmark>();
        }
        #endregion // IFolderPlayerUIHelperActions

        #region Interface Functions
        public string GetCameraName(int camera_id)
        {
            string camera_name;
            // Returns "Unknown" for any ID that has no stored name.
            return _player.CameraNames.TryGetValue(camera_id, out camera_name) ? camera_name : "Unknown";
        }

        public Dictionary<int, string> GetCameraNames() { return _player.CameraNames; }
        public int GetCameraNumber(int camera_id) { return 0; }
        public int GetConnectionID() { return 9999999; }
        public int GetDeviceIDFromCameraNumber(int camera_number) { return camera_number; }
        public int GetDeviceIDFromPositionNumber(int position_number) { return position_number; }
        public Dictionary<int, int> GetDisplayPositions() { return new Dictionary<int, int>(); }
        public string GetLastSearchImageResolution(int connection_id) { return string.Empty; }
        public int GetMaximumSupportedCameras() { return 1; }
        public System.Windows.Media.Imaging.BitmapSource GetSampleImage(int camera_id) { return null; }
        public List<ValriRen.NVR.DeviceDiscovery.CaptureDevice> LoadDevices() { return new List<ValriRen.NVR.DeviceDiscovery.CaptureDevice>(); }
        public void SetRemoteSearchViewingResolution(int connection_id, string resolution) { }
        public bool UserAuthorization(ValriRen.NVR.UserAccess.UserAuthority authority, bool show_reject_dialog = true) { return true; }
        /// <summary>
        /// The cameras come from the oldest recorded day only, and username is ignored.
        /// </summary>
        public List<int> GetAllCameraIDs(string username) { return GetFirstDay().Value; }

        public bool[] GetDays(string username, DateTime date)
        {
            // Returns one flag per day of the month and year in date, and username is ignored.
            return _player.GetDayTableCollection().GetDays(date.Year, date.Month);
        }

        /// <summary>
        /// A negative camera number returns the hours of every camera of the day.
        /// </summary>
        public Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date)
        {
            Dictionary<int, bool[]> hours = new Dictionary<int, bool[]>();
            DayTable dt;
            if (_player.GetDayTable(date, out dt))
            {
                // Zero and above select a single camera's hours. Any negative number, such as -1,
                // replaces the map with the day table's map for all cameras.
                if (camera_number > -1)
                {
                    hours[camera_number] = dt.GetHours(camera_number);
                }
                else
                {
                    hours = dt.GetHours();
                }
            }
            // Empty when the date has no day table.
            return hours;
        }

        public bool[] GetMinutes(string username, int camera_number, DateTime date)
        {
            DayTable dt;
            // The hour of date selects which hour's minutes are read. With no day table, all 60
            // flags are false.
            return _player.GetDayTable(date, out dt) ? dt.GetMinutes(camera_number, date.Hour) : new bool[60];
        }

        public void GetStartImage(int camera_number, DateTime date)
        {
            // Stops any running playback before fetching the start image for this camera and time.
            _player.Stop();
            _player.GetStartImage(camera_number, date);
        }

        public bool IsPlaying() { return _player.IsPlaying(); }

        public ValriRen.NVR.Networking.SearchImage LastImage() { return _player.LastImage(); }

        public void Play(FramePlayer.PlayDirection direction)
        {
            // Playback always restarts: the current run is stopped first, even when it already
            // plays in the same direction.
            _player.Stop();
            _player.Play(direction);
        }

        public void SaveStillImage(VideoBookmark bookmark, ImageSource image_source, Window parent_window, Slider zoom_slider, ScrollViewer zoom_scroll)
        {
            // The cast uses as, so an image source of any other type reaches PromptAndSave as
            // null.
            SaveUIZoomableImage.PromptAndSave(parent_window, bookmark, image_source as GlassFrameStreamViewer.SGImageWrapper, null, zoom_slider, zoom_scroll);
        }

        public void SetPlaySpeed(int speed) { _player.SetPlaySpeed(speed); }
        #endregion // Interface Functions

        #region IFileOrFolderPlayerActions
        public LocalSearchFilePlayer.InFileBookmark GetBookmarkFromCurrentPotition()
        {
            return _player.GetBookmarkForCurrentPosition();
        }

        public bool SaveBookmarks(List<LocalSearchFilePlayer.InFileBookmark> bookmarks)
        {
            // Writes the whole list to bookmarks.list in the player's folder, the same file
            // GetBookmarks reads.
            return new ValriRen.Utilities.XML.Serialize().ToDisk(Path.Combine(_player.Folder, BOOKMARKS_FILENAME), bookmarks);
        }

        /// <summary>
        /// Returns true without checking anything; GetMinuteImage below does nothing for this
        /// player.
        /// </summary>
        public bool GotLastMinuteImage() { return true; }

        public void GetMinuteImage(int cameraid, DateTime time, int position) { }

        public string GetExtendedData(string key)
        {
            // Keys with no value read as "N/A".
            return _player.ExtendedData.GetAsString(key, "N/A");
        }

        public Dictionary<string, string> GetExtendedData()
        {
            Dictionary<string, string> additional_info = new Dictionary<string, string>();
            foreach (string extended_key in _player.ExtendedData.GetNames())
            {
                additional_info[extended_key] = _player.ExtendedData.GetAsString(extended_key, "N/A");
            }
            // The bookmark count is read from disk on every call and stored under "bookmarks",
            // replacing any extended-data entry with that key.
            additional_info["bookmarks"] = GetBookmarks().Count.ToString();
            return additional_info;
        }

        public void SetExtendedData(string key, string data)
        {
            _player.UpdateExtendedData(key, data);
        }

        /// <summary>
        /// Hands PlayerClipExtractionHelper the day tables of the bookmark's days and references to their data files.
        /// </summary>
        public void ExtractClip(Window owner_window, VideoBookmark bookmark)
        {
            PlayerClipExtractionHelper.PlayerClipExtractionHelperParams extraction_params = new PlayerClipExtractionHelper.PlayerClipExtractionHelperParams();
            DayTableCollection collection;
            Dictionary<long, DayTable> records;
            Dictionary<long, DataFileReference> references;
            // Loads only the bookmark's own camera, for each day from the start date through the
            // end time.
            DatabaseFolderClipTables.Load(_access, bookmark.CameraID, bookmark.StartDate, bookmark.EndDate, out collection, out records, out references);
            extraction_params.Bookmark = bookmark;
            extraction_params.DaytableCollection = collection;
            extraction_params.DayTableRecords = records;
            extraction_params.DataFileReferences = references;
            extraction_params.OwnerWindow = owner_window;

            PlayerClipExtractionHelper clip_helper = new PlayerClipExtractionHelper();
            // A bool "fastclip" property on the bookmark selects the fast path; when it is absent
            // the normal extraction runs.
            if (bookmark.Properties.Get<bool>("fastclip", false))
            {
                clip_helper.ExtractClipFast(extraction_params);
            }
            else
            {
                clip_helper.ExtractClip(extraction_params);
            }
        }

        #endregion // IFileOrFolderPlayerActions
    }

    /// <summary>
    /// The day tables of a database folder's days and references to a camera's data files on them,
    /// in the form PlayerClipExtractionHelper catalogues (as a plain folder's LocalFolderPlayer holds them).
    /// </summary>
    public static class DatabaseFolderClipTables
    {
        /// <summary>
        /// Both dictionaries are keyed by ID: records by day-table ID, references by data ID. The
        /// collection is returned whole, not cut down to the requested days.
        /// </summary>
        public static void Load(IVideoDatabaseAccess access, int camera_id, DateTime start, DateTime end, out DayTableCollection collection, out Dictionary<long, DayTable> records, out Dictionary<long, DataFileReference> references)
        {
            collection = access.GetDayTableCollection();
            records = new Dictionary<long, DayTable>();
            references = new Dictionary<long, DataFileReference>();
            // start.Date begins at midnight, so the start day is included even when start falls
            // late in it. Example: start at 14:00 on one day and end at 09:00 the next visits both
            // midnights. An end exactly at the next midnight still includes that day.
            for (DateTime day = start.Date; day <= end; day = day.AddDays(1))
            {
                List<long> ids = collection.GetDayTableID(day);
                DayTable dt;
                // Only the first ID of each day is used. Days with no ID, a failed load or a null
                // table are skipped.
                if (ids.Count == 0 || !access.LoadDayTable(ids[0], out dt) || dt == null) continue;
                records[ids[0]] = dt;
                foreach (long data_id in dt.GetDataIDs(camera_id))
                {
                    DatafileInfo info;
                    VideoFileFrameIndexTable index;
                    IOResult result = access.FindData(data_id, out info);
                    // The data file's path comes from the "datapath" property of the result, or is
                    // empty when that property is absent.
                    string datapath = result.Properties.Get<string>("datapath", string.Empty);
                    // A data file is referenced only when the lookup succeeds and its frame index
                    // can be extracted; any other file is left out without an error.
                    if (result.IsSuccess && new VideoFileIndexer().ExtractIndex(datapath, out index))
                    {
                        references[data_id] = new DataFileReference() { CameraID = camera_id, Filename = datapath, ReferenceID = data_id, Index = index };
                    }
                }
            }
        }
    }
}
