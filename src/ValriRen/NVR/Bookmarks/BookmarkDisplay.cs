/*
 * Wraps a VideoBookmark as a bindable view model for a WPF list. Most properties read through to
 * the bookmark, format its dates and camera numbers as text, or read flags from its property bag.
 * Many setters are empty, so two-way bindings can write without changing anything. Setters that
 * change derived text also raise change events for the properties that depend on it.
 * UpdateMultiSelectedCameraIDList writes selected camera IDs and their capture numbers into the
 * property bag, and the CameraNumber getter reads that list back whenever the bookmark's camera
 * number is -1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.Bookmarks.Adorners;

using ValriRen.Utilities.StringManipulation;

namespace ValriRen.NVR.Bookmarks
{
    [Serializable]
    public class BookmarkDisplay : INotifyPropertyChanged
    {
        public VideoBookmark    Bookmark
        {
            get { return this._bookmark; }
            set
            {
                this._bookmark = value;
            }
        }

        public bool AllowAction
        {
            // True only when the end is strictly after the start, so a zero-length or reversed
            // clip disables the action; the empty setter means this always follows the bookmark's
            // dates.
            get { return (this._bookmark.EndDate > this._bookmark.StartDate); }
            set { }
        }

        public bool AllowGotoIncident
        {
            // Defaults to true when the key is absent, unlike the view flags below, which default
            // to false.
            get { return (this.Bookmark.Properties.Get<bool>(this._constants.BOOKMARKING.INTERFACE.ALLOW_GOTO_INCIDENT,true)); }
            set { }
        }

        public bool AllowViewWithGarvoDor
        {
            get { return (this.Bookmark.Properties.Get<bool>(this._constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_SGPLAYER,false)); }
            set { }
        }

        public bool AllowViewWithDefaultPlayer
        {
            get { return (this.Bookmark.Properties.Get<bool>(this._constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_DEFAULTPLAYER,false)); }
            set { }
        }
        public bool AllowViewContainingFolder
        {
            get { return (this.Bookmark.Properties.Get<bool>(this._constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_CONTAININGFOLDER, false)); }
            set { }
        }

        public bool CanBeDownloaded
        {
            get { return (this.Bookmark.Properties.Get<bool>(this._constants.BOOKMARKING.INTERFACE.CAN_BE_DOWNLOADED, false)); }
            set { }
        }

        private bool _AllowDownload = false;
        public bool AllowDownload
        {
            get { return this._AllowDownload; }
            // The value is cleared first and accepted only when CanBeDownloaded is true, so
            // assigning true to a bookmark without that flag leaves false; no change event is
            // raised.
            set 
            {
                this._AllowDownload = false;
                if (this.CanBeDownloaded)
                {
                    this._AllowDownload = value;
                }
            }
        }

        public bool AllowCopyToMemoryStick
        {
            get { return (this.Bookmark.Properties.Get<bool>(this._constants.BOOKMARKING.INTERFACE.ALLOW_COPY_TO, true)); }
            set { }
        }
        
        /// <summary>
        /// Null until the constructor assigns it, and nearly every getter dereferences it.
        /// </summary>
        private VideoBookmark   _bookmark = null;
        private Constants       _constants = new Constants();

        public bool IsComplete
        {
            get { return this._IsComplete; }
            set { this._IsComplete = value; }
        }

        public ImageSource      Snapshot
        {
            get { return this._bookmark.Snapshot; }
            set { this._bookmark.Snapshot = value; }
        }

        public string ClipType
        {
            // Title-cases the stored handler type, so a missing key shows as "Normal".
            get { return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this._bookmark.Properties.Get<string>(this._constants.BOOKMARKING.HANDLER_TYPE, "normal")); }
            set { }
        }
        public string ClipTypeToolTip
        {
            get { return this.ClipType; }
            set { }
        }

        public string CameraName
        {
            get
            {
                // A camera number of -1 marks a multi-camera bookmark, whose names are not listed
                // here.
                string _str = (this._bookmark.CameraNumber == -1)?"[Multiple Cameras]":this._bookmark.CameraName;
                return _str;
            }
            set { }
        }
        public string CameraNameToolTip
        {
            get;
            set;
        }

        public string SiteNameToolTip
        {
            get;
            set;
        }

        public string CreateStatusToolTip
        {
            get;
            set;
        }

        private List<BookmarkAdorner> _adorners = new List<BookmarkAdorner>();

        /// <summary>
        /// -2 means not yet captured; the first CameraNumber assignment, made by the constructor,
        /// records the bookmark's number and later assignments leave it unchanged.
        /// </summary>
        private int _original_camera_number = -2;
        public string CameraNumber
        {
            get
            {
                string _str = string.Empty;
                if (this._bookmark.CameraNumber == -1)
                {
                    var camera_numbers = this._bookmark.Properties.Get<List<int>>(this._constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, new List<int>());
                    // An empty stored list yields an empty string.
                    if (camera_numbers.Count == 0)
                    {

                    }
                    else
                    {
                        // Values below 999 are shown one-based, and values from 999 up are shown
                        // as "DB" plus their offset from 999, matching how
                        // UpdateMultiSelectedCameraIDList encodes them: [0, 2, 1004] gives "1, 3,
                        // DB5".
                        _str = string.Join(", ", camera_numbers.Select(cn=>(cn<999?(cn + 1).ToString():("DB"+(cn-999).ToString()))));
                    }
                }
                else
                {
                    // Shown one-based, so camera 0 displays as "1".
                    _str = (this._bookmark.CameraNumber + 1).ToString();
                }
                return _str;
            }
            set
            {
                if (this._original_camera_number == -2)
                {
                    this._original_camera_number = this._bookmark.CameraNumber;
                }
                // Takes the raw zero-based number, not the one-based text the getter returns;
                // non-numeric text such as "DB5" makes Convert.ToInt32 throw.
                this._bookmark.CameraNumber = System.Convert.ToInt32(value);
                // CameraNumberToolTip and CameraName are derived from the camera number, so they
                // are raised as well.
                this.NotifyPropertyChanged("CameraNumber");
                this.NotifyPropertyChanged("CameraNumberToolTip");
                this.NotifyPropertyChanged("CameraName");
            }
        }
        public string CameraNumberToolTip
        {
            get { return this.CameraNumber; }
            set { }
        }
        public string StartDate
        {
            // Day and month names come from the current culture.
            get { return this._bookmark.StartDate.ToString("ddd, MMM dd, yyyy"); }
            set { }
        }
        public string EndDate
        {
            get { return this._bookmark.EndDate.ToString("ddd, MMM dd, yyyy"); }
            set { }
        }

        public string StartTime
        {
            // 24-hour clock with milliseconds.
            get { return this._bookmark.StartDate.ToString("HH:mm:ss.fff"); }
            set { }
        }
        public string EndTime
        {
            get { return this._bookmark.EndDate.ToString("HH:mm:ss.fff"); }
            set { }
        }
        public string Duration
        {
            get
            {
                var duration = this._bookmark.EndDate.Subtract(this._bookmark.StartDate);
                // Convert.ToInt32 rounds rather than truncates, so 90.6 seconds becomes 91; an end
                // before the start gives a negative count.
                return ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString(System.Convert.ToInt32(duration.TotalSeconds), null);
            }
            set { }
        }
        public string ID
        {
            get { return this._bookmark.ID; }
            set { this._bookmark.ID = value; }
        }
        public string SiteName
        {
            get { return this._bookmark.SiteName; }
            set { this._bookmark.SiteName = value; }
        }
        public string Notes
        {
            get { return this._bookmark.Notes; }
            set { this._bookmark.Notes = value; }
        }
        public bool PrivateView
        {
            get { return this._bookmark.PrivateView; }
            set { this._bookmark.PrivateView = value; }
        }
        private bool _IsScheduled = false;
        public bool IsScheduled
        {
            get { return this._IsScheduled; }
            set 
            { 
                this._IsScheduled = value;
                // Only ActionButtonText is raised here.
                this.NotifyPropertyChanged("ActionButtonText");
            }
        }
        public bool UseCustomLayout
        {
            get { return this._bookmark.UseCustomImageLayout; }
            set { this._bookmark.UseCustomImageLayout = value; }
        }
        private string _CreateStatus = string.Empty;
        public string CreateStatus
        {
            get { return this._CreateStatus; }
            set 
            { 
                this._CreateStatus = value;
                // The tooltip mirrors the status, and both are raised so bound views refresh
                // together.
                this.CreateStatusToolTip = this._CreateStatus;
                this.NotifyPropertyChanged("CreateStatus");
                this.NotifyPropertyChanged("CreateStatusToolTip");
            }
        }
        private int _CreateProgress = 0;
        public int CreateProgress
        {
            get { return this._CreateProgress; }
            set 
            { 
                this._CreateProgress = value;
                this.NotifyPropertyChanged("CreateProgress");
            }
        }

        public string CreatedBy
        {
            get { return this._bookmark.CreatedbyUsername; }
            private set { }
        }

        public List<string> ExportTypes
        {
            get
            {
                List<string> _result = new List<string>();
                // Rebuilt on every read from the adorners in the order they were added,
                // title-cased for display.
                foreach (BookmarkAdorner adorner in this._adorners)
                {
                    _result.Add(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(adorner.HandlerType));
                }
                return _result;
            }
            set { }
        }

        public string ExportType
        {
            get { return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(this._bookmark.GetHandlerType()); }
            // Stored lower-cased, the same form ClearMultiSelectedCameraIDList writes for the
            // default adorner.
            set { this._bookmark.Properties.Set(this._constants.BOOKMARKING.HANDLER_TYPE, value.ToLower()); }
        }

        public string ActionButtonText
        {
            get
            {
                // While busy, the button offers cancel; otherwise it uses the bookmark's own
                // start-message text, or the default get-clip text when that key is absent.
                string _result =    (this.IsBusy)? this._constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_CANCEL : 
                                                   (this.Bookmark.Properties.Get<string>(this._constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_STARTMESSAGE, this._constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_GETCLIP));
                return _result;
            }
        }

        public bool AllowMultipleCameras
        {
            get 
            {
                return this.Bookmark.Properties.Get<bool>(this._constants.BOOKMARKING.INTERFACE.ALLOW_MULTIPLE_CAMERAS, false);
            }
            set { }
        }

        private bool _IsUpload()
        {
            bool _is_upload = false;
            // A bookmark with no property bag counts as not an upload rather than throwing.
            if (this._bookmark.Properties != null)
            {
                _is_upload = this._bookmark.Properties.Exists("uploadfilename");
            }
            return _is_upload;
        }

        /// <summary>
        /// Applies NonSerialized to the event's backing field, so subscribers are not serialized
        /// with the object.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// _bookmark must be assigned first because the setters below dereference it. Snapshot and
        /// CameraNumber write the bookmark's own values back; the CameraNumber assignment also
        /// records _original_camera_number. The other text setters are empty and have no effect.
        /// </summary>
        public BookmarkDisplay(VideoBookmark bookmark)
        {
            this._bookmark = bookmark;
            this.Snapshot = bookmark.Snapshot;
            this.CameraName = bookmark.CameraName;
            this.CameraNumber = bookmark.CameraNumber.ToString();

            this.StartDate = bookmark.StartDate.ToString("ddd, MMM dd, yyyy");
            this.StartTime = bookmark.StartDate.ToString("HH:mm:ss.fff");
            this.EndDate = bookmark.EndDate.ToString("ddd, MMM dd, yyyy");
            this.EndTime = bookmark.EndDate.ToString("HH:mm:ss.fff");

            this.ID = bookmark.ID;
            // The "N/A" placeholder is written into the bookmark itself, not just the display.
            if (string.IsNullOrWhiteSpace(this.SiteName))
            {
                this.SiteName = "N/A";
            }
            // These fields already hold these defaults; the assignments bypass the setters, so no
            // events fire.
            this._CreateProgress = 0;
            this._CreateStatus = string.Empty;
            this._IsScheduled = false;

        }


        private bool _IsComplete = false;
        private bool _IsBusy = false;
        private string _hash = string.Empty;

        public bool IsBusy
        {
            get { return this._IsBusy; }
            set
            {
                // NotBusy and ActionButtonText are derived from IsBusy, so all three are raised.
                this._IsBusy = value;
                this.NotifyPropertyChanged("IsBusy");
                this.NotifyPropertyChanged("NotBusy");
                this.NotifyPropertyChanged("ActionButtonText");
            }
        }
        public bool NotBusy
        {
            get { return !this.IsBusy; }
            private set { }
        }

        public string ClipSize
        {
            // Read as a stored string, with "N/A" when the key is missing.
            get { return this._bookmark.Properties.Get<string>("size", "N/A"); }
            private set { }
        }

        public bool InProgress()
        {
            // True while the clip is being created or is waiting on a schedule.
            return (this._IsBusy || this._IsScheduled);
        }

        public void AddAdorner(BookmarkAdorner adorner)
        {
            this._adorners.Add(adorner);
        }

        public void UpdateMultiSelectedCameraIDList(List<int> selected_ids, List<CaptureDevice> devices)
        {
            // An empty selection does nothing and keeps any earlier stored lists.
            if (selected_ids.Count > 0)
            {
                this.Bookmark.Properties.Set(this._constants.PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, selected_ids);
                var capture_numbers = new List<int>();
                foreach (var id in selected_ids)
                {
                    int capture_number = -1;
                    var device = devices.FirstOrDefault(d => d.ID == id);
                    if (device != null)
                    {
                        // A device that is not found, or has no camera number property, keeps -1
                        // and is stored as a database camera.
                        capture_number = device.Properties.Get<int>(this._constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1); 
                    }
                    // Database cameras are encoded as 999 plus their ID: IDs [3, 7], where device
                    // 3 has capture number 0 and device 7 is unknown, give [0, 1006], which
                    // displays as "1, DB7".
                    if (capture_number == -1)
                    {
                        // db camera
                        capture_numbers.Add(999 + id);
                    }
                    else
                    {
                        // usb camera
                        capture_numbers.Add(capture_number);
                    }
                }
                this.Bookmark.Properties.Set(this._constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, capture_numbers);


                // The two lists always have the same length here. A single selection becomes the
                // bookmark's own camera only if its device is found; otherwise the camera fields
                // stay as they were.
                if (selected_ids.Count == 1&&capture_numbers.Count==1)
                {
                        var selected_device = devices.FirstOrDefault(d => d.ID == selected_ids[0]);
                    if (selected_device != null)
                    {
                        this.Bookmark.CameraID = selected_ids[0];
                        this.Bookmark.CameraNumber = capture_numbers[0];
                        this.CameraNumber = capture_numbers[0].ToString();
                        this.Bookmark.CameraName = selected_device.FriendlyName;
                        this.NotifyPropertyChanged("CameraNumber");
                        this.NotifyPropertyChanged("CameraName");
                    }
                }
                else
                {
                    // Any larger selection switches the bookmark to the -1 multi-camera mode, so
                    // the CameraNumber getter lists the stored numbers.
                    this.CameraNumber = (-1).ToString();
                }
            }
        }
        public List<int> GetMultiSelectedCameraIDList()
        {
            // Returns a new empty list when nothing has been stored.
            return this.Bookmark.Properties.Get<List<int>>(this._constants.PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, new List<int>());
        }
        public void ClearMultiSelectedCameraIDList(bool reset_adorner_to_default)
        {
            // Both keys are removed together, since the CameraNumber getter reads the number list
            // whenever the camera number is -1. No change events are raised here.
            this.Bookmark.Properties.Remove(this._constants.PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST);
            this.Bookmark.Properties.Remove(this._constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER);
            foreach (var a in this._adorners)
            {
                // If several adorners are marked default, the last one in the list wins.
                if (reset_adorner_to_default && a.IsDefault)
                {
                    this.Bookmark.Properties.Set(this._constants.BOOKMARKING.HANDLER_TYPE, a.HandlerType.ToLower());
                }
            }
        }

        public void SetHandlerType(BookmarkAdorner adorner)
        {
            this.Bookmark.SetHandlerType(adorner);
                // Adorners that forbid layout changes also turn off any custom layout chosen
                // earlier.
                if (!adorner.AllowImageLayoutChange)
                {
                    this.UseCustomLayout = false;
                }
            // The handler type can change which camera fields and clip type apply, so the
            // dependent properties are raised.
            this.NotifyPropertyChanged("CameraNumber");
            this.NotifyPropertyChanged("AllowMultipleCameras");
            this.NotifyPropertyChanged("CameraName");
            this.NotifyPropertyChanged("ClipType");
        }

        public void TriggerPropertyChanged()
        {
            // An empty property name tells WPF bindings that every property may have changed.
            this.NotifyPropertyChanged(string.Empty);
        }
    }
}
