/*
 * Presents a folder of recorded video through the player UI interfaces. The LocalFolderPlayer does
 * the loading, optionally behind a cancellable progress dialog. After that, calendar queries go
 * through the player's DayTableCollection, which maps dates to record IDs. Those IDs then look up
 * DayTableRecords entries that hold per-camera hours and minutes. Frames pass from the player's
 * events straight to this helper's events. Bookmarks mix generated month entries, marked with a
 * "*" prefix, with a list stored as XML in the folder. Saving strips the marked entries before
 * writing the rest back.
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
    public class FolderPlayerUIHelper : IPlayerUIHelper, IFileOrFolderPlayerActions, IFolderPlayerUIHelperActions
    {
        #region Private Storage
        /// <summary>
        /// The folder player owns the loaded day tables, data file references, camera names and
        /// extended data that the methods below read.
        /// </summary>
        private LocalFolderPlayer _player;
        /// <summary>
        /// Only ever set to 0 in this class, so GotLastMinuteImage reports true.
        /// </summary>
        private long _is_busy;
        #endregion // Private Storage

        #region Public Properties and Events
        /// <summary>
        /// The getter builds a new UserInformation each time and the setter discards its value.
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
        public FolderPlayerUIHelper()
        {
            _player = new LocalFolderPlayer();
            _player.BeforeGotFrame += _player_BeforeGotFrame;
            _player.GotFrame += _player_GotFrame;
        }
        #endregion // Constructor and Member Variables

        #region Helper Functions.

        /// <summary>
        /// A file of saved user bookmarks, kept inside the loaded folder and written as XML.
        /// </summary>
        const string BOOKMARKS_FILENAME = "bookmarks.list";
        /// <summary>
        /// The prefix that marks generated month bookmarks; SaveBookmarks removes entries carrying
        /// it before writing.
        /// </summary>
        const string BOOKMARKS_NAME_MARKER = "*";
        const string FORMAT_DATEHOURMINUTE="yyyyMMddHHmm";

        /// <summary>
        /// Unlike the single-file load, this dialog allows cancellation and shows a message when
        /// the user cancels. Without an owner window, the folder loads directly with no progress
        /// callback.
        /// </summary>
        public bool LoadFolder(System.Windows.Window owner_window, string folder)
        {
            bool success = false;
            if (owner_window != null)
            {
                // Display the dialog box, increasing the display load
                ProgressDialogInitArgs init_params = new ProgressDialogInitArgs();
                init_params.SupportsCancellation = true;
                init_params.State = folder;
                init_params.WindowSize = new System.Windows.Size(280, 330);
                init_params.Owner = owner_window;
                init_params.DisplayFailureMessage = true;
                init_params.FailureMessage = "Failed To Process Folder";
                init_params.DisplaySuccessMessage = false;
                init_params.CancellationMessage = "Operation cancelled by user.";
                init_params.Callback = _AsyncLoadFile;
                init_params.DisplayCancellationMessage = true;
                
                success = AsyncProgressDialog.ShowDialog(init_params);
            }
            else
            {
                success = _AsyncLoadFile(folder, null);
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
            // The progress callback is passed into the player so it can report progress during the
            // folder load itself.
            bool success = _player.LoadFolder((string)state, async_cb);

            if (!success && async_cb != null)
            {
                // The failure text only appears through the dialog; a direct call just gets false.
                async_cb("The folder does not contain a\r\nvalid ValriRen video database backup.");
            }

            return success;
        }



        /// <summary>
        /// Returns the date of the oldest day table record. If the collection reports no oldest ID,
        /// it falls back to the current time. The camera list in the pair is always empty.
        /// </summary>
        public KeyValuePair<DateTime, List<int>> GetFirstDay()
        {
            DateTime first_day = DateTime.Now;

            // The first real day is the first day in the day table collection, not just the Year Month, Day, Hour

            long? oldest_id = _player.DayTableCollection.GetOldestDateID();

            if (oldest_id.HasValue)
            {
                first_day = _player.DayTableRecords[oldest_id.Value].Date.Value;
            }

            return new KeyValuePair<DateTime, List<int>>(first_day, new List<int>());
        }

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
            // The frame is forwarded as it arrives, with no minute position data added.
            Interlocked.Exchange(ref _is_busy, 0);
            GotFrame(sender, e);
        }




        /// <summary>
        /// Does nothing, and the busy flag is never set.
        /// </summary>
        public void GetMinuteImage(int cameraid, DateTime time, int position)
        {
        }


        public bool GotLastMinuteImage()
        {
            return Interlocked.Read(ref _is_busy) == 0;
        }

        private void _player_BeforeGotFrame(object sender, SearchFrameInformationArgs e)
        {
            // Passes the player's pre-frame event on, unchanged, to this helper's subscribers.
            BeforeGotFrame(sender, e);
        }
        #endregion // Player Event Proccesing

        #region Interface Functions




        /// <summary>
        /// Looks the ID up in the player's camera names. An unknown ID gives "Unknown".
        /// </summary>
        public string GetCameraName(int camera_id)
        {
            string camera_name = "Unknown";
            if (_player.CameraNames.ContainsKey(camera_id))
            {
                camera_name = _player.CameraNames[camera_id];
            }


            return camera_name;
        }

        public Dictionary<int, string> GetCameraNames()
        {
            // Returns the dictionary exposed by the player's CameraNames property.
            return _player.CameraNames;
        }

        public int GetCameraNumber(int camera_id)
        {
            return 0;
        }

        public int GetConnectionID()
        {
            // Returns a fixed connection ID whatever the state.
            return 9999999;
        }


        public bool[] GetDays(string username,  DateTime date)
        {
            // The flags cover all cameras for the date's year and month; username is not used.
            return _player.DayTableCollection.GetDays(date.Year, date.Month);
        }

        /// <summary>
        /// Return the actual deviceid from the specified camera number.
        /// </summary>
        /// <param name="camera_number"></param>
        /// <returns></returns>
        public int GetDeviceIDFromCameraNumber(int camera_number)
        {
            // Camera numbers and device IDs are treated as the same value here.
            return camera_number;
        }

        public int GetDeviceIDFromPositionNumber(int position_number)
        {
            return position_number;
        }

        /// <summary>
        /// Return dictionary of camera ids with camera numbers as keys
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, int> GetDisplayPositions()
        {

            // Always empty; no display positions are assigned in folder mode.
            return new Dictionary<int, int>();
        }


        /// <summary>
        /// Uses the first day table ID found for the date. A camera_number of 0 or more returns
        /// only that camera's hours; -1 or less returns the hours of every camera in the record.
        /// The result is empty if no table exists for the date.
        /// </summary>
        public Dictionary<int, bool[]> GetHours(string username,  int camera_number, DateTime date)
        {
            Dictionary<int, bool[]> hours = new Dictionary<int,bool[]>();

            List<long> ids = _player.DayTableCollection.GetDayTableID(date);

            if (ids.Count > 0)
            {
                if (camera_number > -1)
                {
                    hours[camera_number] = _player.DayTableRecords[ids[0]].GetHours(camera_number);
                }
                else
                {
                    hours = _player.DayTableRecords[ids[0]].GetHours();
                }
            }
            
            return hours;
        }

        public string GetLastSearchImageResolution(int connection_id)
        {
            return string.Empty;
        }

        public int GetMaximumSupportedCameras()
        {
            return 1;
        }

        public bool[] GetMinutes(string username,  int camera_number, DateTime date)
        {
            // The default is 60 false flags, returned when no day table matches the date.
            bool[] test = new bool[60];

            List<long> ids = _player.DayTableCollection.GetDayTableID(date);

            if (ids.Count > 0)
            {
                // Minutes are taken for the requested camera within date.Hour of the first
                // matching day table.
                test = _player.DayTableRecords[ids[0]].GetMinutes(camera_number, date.Hour);
            }

            return test;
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
            _player.Stop();
            // Stopping first makes the seek start fresh. Unlike file mode, camera_number is passed
            // through to the player.
            _player.GetStartImage(camera_number, date);
        }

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
            _player.Stop();
            _player.Play(direction);
        }

        /// <summary>
        /// When user comes to export an image, need to know where to save and have some user access
        /// </summary>
        /// <param name="image_source"></param>
        public void SaveStillImage(ValriRen.NVR.VideoDatabase.VideoBookmark bookmark, ImageSource image_source, System.Windows.Window parent_window, Slider zoom_slider, ScrollViewer zoom_scroll)
        {
            // A null layout configuration is passed, so the caption defaults from file mode are
            // not applied.
            SaveUIZoomableImage.PromptAndSave(parent_window, bookmark, image_source as GlassFrameStreamViewer.SGImageWrapper, null, zoom_slider, zoom_scroll);
        }

        public void SetPlaySpeed(int speed)
        {
            _player.SetPlaySpeed(speed);
        }

        public void SetRemoteSearchViewingResolution(int connection_id, string resolution)
        {
        }

        public bool UserAuthorization(ValriRen.NVR.UserAccess.UserAuthority authority, bool show_reject_dialog = true)
        {
            // Every authority is granted and show_reject_dialog is never read.
            return true;
        }

        #endregion // Interface Functions


        #region IFileOrFolderPlayerActions
        public LocalSearchFilePlayer.InFileBookmark GetBookmarkFromCurrentPotition()
        {
            return _player.GetBookmarkForCurrentPosition();
        }

        /// <summary>
        /// For each month with recordings, makes one generated bookmark at the first recorded day.
        /// For example, a month with recordings on days 3 and 17 gives one entry for day 3,
        /// described as "*", the year, a space and the full month name. These have CameraID -1 and
        /// frame position 0. Saved bookmarks from the folder's XML file are appended after them.
        /// </summary>
        public List<LocalSearchFilePlayer.InFileBookmark> GetBookmarks()
        {
            List<DateTime> date_slots = new List<DateTime>();

            foreach (int year in _player.DayTableCollection.GetYears())
            {
                bool[] months = _player.DayTableCollection.GetMonths(year);

                // The month flags are 0-based, so index i stands for month i + 1; the same holds
                // for days with j + 1.
                for (int i = 0; i < months.Length; i++)
                {
                    if (!months[i]) continue;

                    bool[] days = _player.DayTableCollection.GetDays(year, i + 1);

                    for (int j = 0; j < days.Length; j++)
                    {
                        if (!days[j]) continue;

                        date_slots.Add(DateAndTime.DateTimeDate(new DateTime(), year, i + 1, j+1));
                        // Stopping at the first recorded day yields at most one slot per month.
                        break;
                    }
                }
            }

            List<LocalSearchFilePlayer.InFileBookmark> list = new List<LocalSearchFilePlayer.InFileBookmark>();

            foreach (DateTime slot in date_slots)
            {
                // A slot becomes a bookmark only if its date still resolves to a day table ID.
                if (_player.DayTableCollection.GetDayTableID(slot).Count > 0)
                {
                    LocalSearchFilePlayer.InFileBookmark l = new LocalSearchFilePlayer.InFileBookmark();
                    l.FrameInformation = new FramePlayer.FrameInformation(slot, 0);
                    l.Description = BOOKMARKS_NAME_MARKER + slot.Year + " " + slot.ToString("MMMM");
                    l.CameraID = -1;

                    list.Add(l);
                }
            }

            bool file_exists = false;

            // Any error while checking for the file counts as the file being absent.
            try
            {
                file_exists = File.Exists(Path.Combine(_player.Folder,BOOKMARKS_FILENAME));
            }
            catch (Exception)
            {
            }


            if (file_exists)
            {
                ValriRen.Utilities.XML.Serialize add_bookmarks = new ValriRen.Utilities.XML.Serialize();
                List<LocalSearchFilePlayer.InFileBookmark> more_bookmarks = add_bookmarks.FromDisk<List<LocalSearchFilePlayer.InFileBookmark>>(Path.Combine(_player.Folder, BOOKMARKS_FILENAME));

                // A null from FromDisk is skipped, leaving only the generated entries.
                if (more_bookmarks != null)
                {
                    list.AddRange(more_bookmarks);
                }
            }

            return list;
        }

        /// <summary>
        /// Removes from the caller's list, in place, every entry whose DisplayName starts with "*",
        /// so the generated month entries are not saved. It then writes the rest to the folder's
        /// bookmark file and returns the serializer's result.
        /// </summary>
        public bool SaveBookmarks(List<LocalSearchFilePlayer.InFileBookmark> bookmarks)
        {
            bookmarks.RemoveAll(new Predicate<LocalSearchFilePlayer.InFileBookmark>(b => { return b.DisplayName.StartsWith(BOOKMARKS_NAME_MARKER); }));
            ValriRen.Utilities.XML.Serialize my_serializer = new ValriRen.Utilities.XML.Serialize();
            return my_serializer.ToDisk(Path.Combine(_player.Folder, BOOKMARKS_FILENAME), bookmarks);
        }
        #endregion // IFileOrFolderPlayerActions

        /// <summary>
        /// Hands the player's loaded structures to the clip helper. The bookmark's "fastclip"
        /// property, false when absent, chooses the fast extraction path.
        /// </summary>
        public void ExtractClip(System.Windows.Window owner_window, VideoBookmark bookmark)
        {
            PlayerClipExtractionHelper.PlayerClipExtractionHelperParams extraction_params = new PlayerClipExtractionHelper.PlayerClipExtractionHelperParams();

            extraction_params.Bookmark = bookmark;
            extraction_params.DataFileReferences = _player.DataFileReferences;
            extraction_params.DaytableCollection = _player.DayTableCollection;
            extraction_params.DayTableRecords = _player.DayTableRecords;
            extraction_params.OwnerWindow = owner_window;

            PlayerClipExtractionHelper clip_helper = new PlayerClipExtractionHelper();

            if (bookmark.Properties.Get<bool>("fastclip", false))
            {
                clip_helper.ExtractClipFast(extraction_params);
            }
            else
            {
                clip_helper.ExtractClip(extraction_params);
            }
        }

        #region IFileOrFolderPlayerActions
        public string GetExtendedData(string key)
        {
            string data = "N/A";
            
            // Show right now even if not available
            data = _player.ExtendedData.GetAsString(key, data);
            return data;
        }

        /// <summary>
        /// Copies every extended data entry under its own name. The "bookmarks" count is added only
        /// when at least one entry exists; with none, the result holds only "Error".
        /// </summary>
        public Dictionary<string, string> GetExtendedData()
        {
            Dictionary<string, string> additional_info = new Dictionary<string, string>();

            foreach (string extended_key in _player.ExtendedData.GetNames())
            {
                additional_info[extended_key] = _player.ExtendedData.GetAsString(extended_key, "N/A");
            }

            if (additional_info.Count > 0)
            {
                // GetBookmarks also counts the generated month entries and reads the XML file
                // again.
                additional_info["bookmarks"] = GetBookmarks().Count.ToString();
            }
            else
            {
                additional_info["Error"] = "No Information";
            }

            return additional_info;
        }


        #endregion

        public void SetExtendedData(string key, string data)
        {
            // The key is passed unchanged, with no lowercasing, and is written even if no folder
            // is loaded.
            _player.UpdateExtendedData(key, data);
        }

        public List<int> GetAllCameraIDs(string username)
        {
            // Always empty, whatever cameras the folder holds.
            return new List<int>(); 
        }
    }
}
