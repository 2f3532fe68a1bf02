/*
 * Lists what a search and playback view needs from its player: camera names and number mappings,
 * which days, hours and minutes hold recordings, playback control, still image saving and user
 * authorization. Frames reach the view through the BeforeGotFrame and GotFrame events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// What a search/playback view asks of its player (a local file or folder, or a server).
    /// </summary>
    public interface IPlayerUIHelper
    {
        ValriRen.NVR.UserAccess.UserInformation CurrentUser { get; set; }
        event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;
        /// <summary>
        /// Both events carry SearchFrameInformationArgs; BeforeGotFrame is the earlier of the two.
        /// </summary>
        event EventHandler<SearchFrameInformationArgs> GotFrame;
        string GetCameraName(int camera_id);
        Dictionary<int, string> GetCameraNames();
        int GetCameraNumber(int camera_id);
        int GetConnectionID();
        bool[] GetDays(string username, DateTime date);
        /// <summary>
        /// Two mappings to a device id: one from a camera number, one from a display position
        /// number.
        /// </summary>
        int GetDeviceIDFromCameraNumber(int camera_number);
        int GetDeviceIDFromPositionNumber(int position_number);
        Dictionary<int, int> GetDisplayPositions();
        /// <summary>
        /// Keyed by int, with one bool array per key for the given camera and date.
        /// </summary>
        Dictionary<int, bool[]> GetHours(string username, int camera_number, DateTime date);
        string GetLastSearchImageResolution(int connection_id);
        int GetMaximumSupportedCameras();
        bool[] GetMinutes(string username, int camera_number, DateTime date);
        System.Windows.Media.Imaging.BitmapSource GetSampleImage(int camera_id);
        void GetStartImage(int camera_number, DateTime date);
        bool IsPlaying();
        ValriRen.NVR.Networking.SearchImage LastImage();
        List<ValriRen.NVR.DeviceDiscovery.CaptureDevice> LoadDevices();
        void Play(FramePlayer.PlayDirection direction);
        /// <summary>
        /// Receives the view's zoom slider and scroll viewer along with the image.
        /// </summary>
        void SaveStillImage(VideoBookmark bookmark, ImageSource image_source, System.Windows.Window parent_window, Slider zoom_slider, ScrollViewer zoom_scroll);
        void SetPlaySpeed(int speed);
        void SetRemoteSearchViewingResolution(int connection_id, string resolution);
        /// <summary>
        /// show_reject_dialog defaults to true when the caller omits it.
        /// </summary>
        bool UserAuthorization(ValriRen.NVR.UserAccess.UserAuthority authority, bool show_reject_dialog = true);
        List<int> GetAllCameraIDs(string username);
    }
}
