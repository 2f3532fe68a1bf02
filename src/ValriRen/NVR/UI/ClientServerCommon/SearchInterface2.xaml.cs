/*
 * Lets a user browse recorded video by date and time and play it through an IPlayerUIHelper.
 * InitSearch fills the calendar with the month's days that have video and fills a TimeChart with
 * hour and minute blocks per camera. Calendar and chart clicks then ask the player for hours,
 * minutes and a start frame. Frames come back through the player's GotFrame event and are moved
 * onto the UI thread, where they update the picture, its time text and the seconds slider.
 * _current_time then gates play, clip, bookmark and save. Player must be set and Initialize called
 * before any search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// The search and playback view. It drives its Player: the days with video on the calendar,
    /// hours and minutes on the time chart, a click shows the frame at that time, and the play,
    /// reverse, step and speed controls play from there. The buttons whose work belongs to the
    /// host raise events.
    /// </summary>
    public partial class SearchInterface2 : UserControl
    {
        /// <summary>
        /// Carried by the information and create-clip events: the time of the shown frame (null
        /// before any frame), its camera and the picture on screen.
        /// </summary>
        public class ImageInformationEventArgs : EventArgs
        {
            public DateTime? Time { get; set; }
            public int CameraID { get; set; }
            public ImageSource Snapshot { get; set; }
        }

        public class SecondsSliderValueChangedEventArgs : EventArgs
        {
            public DateTime Time { get; set; }
            public double SecondsSliderValue { get; set; }
        }

        public event EventHandler OpenFile;
        public event EventHandler ViewInFileBookmarks;
        public event EventHandler<BookmarkEventArgs> BookmarkClicked;
        public event EventHandler<SecondsSliderValueChangedEventArgs> SecondsSliderValueChanged;
        public event EventHandler<ImageInformationEventArgs> InformationButtonClicked;
        public event EventHandler<ImageInformationEventArgs> CreateClipButtonClicked;

        private IPlayerUIHelper _player;
        private TimeChart _time_chart;
        /// <summary>
        /// The camera whose frames are shown. InitSearch, SelectTime, chart clicks and incoming
        /// frames all change it.
        /// </summary>
        private int _camera_id;
        /// <summary>
        /// Time of the frame on screen. It is null until a frame arrives and again after clearing,
        /// and while null it blocks play, clip, bookmark, save and slider events.
        /// </summary>
        private DateTime? _current_time;
        /// <summary>
        /// True while _SetSeconds changes the slider from code, so SliderSeconds_ValueChanged does
        /// not report that change as a user move.
        /// </summary>
        private bool _setting_seconds;
        // True once InitSearch was given a camera: the player then has recordings to ask about.
        private bool _searching;

        public SearchInterface2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Frames arrive through the player's GotFrame; a new player replaces the old one's
        /// subscription.
        /// </summary>
        public IPlayerUIHelper Player
        {
            get { return _player; }
            set
            {
                if (_player != null)
                {
                    // Unsubscribing first stops a replaced player from still pushing frames into
                    // this view.
                    _player.GotFrame -= _player_GotFrame;
                }
                _player = value;
                if (_player != null)
                {
                    _player.GotFrame += _player_GotFrame;
                }
            }
        }

        public bool LocalSearchInterface { get; set; }

        // This view has no camera-selection or setup buttons; the host keeps both hidden.
        public bool ShowSelectCameraButton { get; set; }
        public bool ShowSetupButton { get; set; }

        public bool SetSearchInterfaceVisible
        {
            get { return GridSearch.Visibility == Visibility.Visible; }
            // Hidden rather than Collapsed, so the search panel keeps its space in the layout.
            set { GridSearch.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public bool ShowOpenFileButton
        {
            get { return ButtonOpenFile.Visibility == Visibility.Visible; }
            set { ButtonOpenFile.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowInfileBookmarksPanel
        {
            get { return ButtonInFileBookmarks.Visibility == Visibility.Visible; }
            set { ButtonInFileBookmarks.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowInfoButton
        {
            get { return ButtonInformation.Visibility == Visibility.Visible; }
            set { ButtonInformation.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool ShowCreateClipButton
        {
            get { return ButtonCreateClip.Visibility == Visibility.Visible; }
            set { ButtonCreateClip.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool SliderEnabled
        {
            get { return SliderSeconds.IsEnabled; }
            set { SliderSeconds.IsEnabled = value; }
        }

        /// <summary>
        /// Called once, after Player is set.
        /// </summary>
        public void Initialize()
        {
            new ImageZoomHandler(SliderZoom, ScrollViewerImage, ScaleTransformImage, GridImage);
            // The calendar handlers are subscribed here rather than in the constructor, so calling
            // Initialize twice would run each handler twice per event.
            Calendar.DateSelected += Calendar_DateSelected;
            Calendar.MonthChanged += Calendar_MonthChanged;
        }

        /// <summary>
        /// Shows the date's month with nothing selected; nothing is asked of the player.
        /// </summary>
        public void InitSearch(DateTime date)
        {
            // With _searching false, calendar and chart clicks do nothing until a search with a
            // camera is started.
            _searching = false;
            _NewTimeChart();
            _ClearImage();
            // One false flag for each possible day of a month, so no day is marked as having
            // video.
            Calendar.UpdateDates(date, new bool[31], false);
            Calendar.DisplayDate(date);
        }

        /// <summary>
        /// Shows the days of the date's month that hold video for the camera, selects the date and
        /// shows its first frame; the first camera with video that day stands in for one without.
        /// </summary>
        public void InitSearch(DateTime date, int camera_id)
        {
            _searching = true;
            _camera_id = camera_id;
            _NewTimeChart();
            _ClearImage();
            Calendar.UpdateDates(date, _player.GetDays(string.Empty, date), false);
            Calendar.DisplayDate(date);
            Calendar.SelectDateWithoutEventTrigger(date);
            // _ShowDay draws the day's hour blocks and returns the hour flags per camera.
            // _FirstTrue then picks the selected camera's first hour with video.
            int? hour = _FirstTrue(_ShowDay(date.Date), _camera_id);
            if (!hour.HasValue)
            {
                // The camera has no video that day (a folder names none): show the first camera that has,
                // on a new chart, since the chart may have a row for one camera only.
                foreach (var camera in _player.GetHours(string.Empty, -1, date.Date).OrderBy(c => c.Key))
                {
                    if (Array.IndexOf(camera.Value, true) >= 0)
                    {
                        _camera_id = camera.Key;
                        _NewTimeChart();
                        hour = _FirstTrue(_ShowDay(date.Date), _camera_id);
                        break;
                    }
                }
            }
            if (hour.HasValue)
            {
                DateTime hour_time = date.Date.AddHours(hour.Value);
                bool[] minutes = _player.GetMinutes(string.Empty, _camera_id, hour_time);
                _time_chart.UpdateMinuteBlocks(minutes);
                // Index of the first minute with video. For example, flags true from minute 12
                // give hour_time plus 12 minutes; with no true flag, Math.Max turns -1 into 0 and
                // the start of the hour is asked for.
                int minute = Array.IndexOf(minutes, true);
                _player.GetStartImage(_camera_id, hour_time.AddMinutes(Math.Max(minute, 0)));
            }
        }

        /// <summary>
        /// Shows the day, hour and minute of the time and the frame at it.
        /// </summary>
        public void SelectTime(int camera_id, DateTime time)
        {
            // Unlike InitSearch, this leaves _searching as it was, so later clicks still depend on
            // an earlier InitSearch with a camera.
            _camera_id = camera_id;
            Calendar.UpdateDates(time, _player.GetDays(string.Empty, time), false);
            Calendar.DisplayDate(time);
            Calendar.SelectDateWithoutEventTrigger(time);
            _ShowDay(time.Date);
            _time_chart.UpdateMinuteBlocks(_player.GetMinutes(string.Empty, camera_id, time));
            // The frame arrives later through GotFrame; until then the previous picture stays on
            // screen.
            _player.GetStartImage(camera_id, time);
        }

        public void ClearInterface()
        {
            _searching = false;
            _NewTimeChart();
            _ClearImage();
            // Unlike InitSearch(date), this does not move the displayed month.
            Calendar.UpdateDates(DateTime.Now, new bool[31], false);
        }

        /// <summary>
        /// Returns the camera's first hour with video, or null when the camera is absent or has no
        /// true flag. For flags true only at hours 7 and 9, it returns 7.
        /// </summary>
        private static int? _FirstTrue(Dictionary<int, bool[]> hours, int camera_id)
        {
            if (hours.ContainsKey(camera_id))
            {
                int hour = Array.IndexOf(hours[camera_id], true);
                if (hour >= 0)
                {
                    return hour;
                }
            }
            return null;
        }

        private void _NewTimeChart()
        {
            // The old chart's controls and rows are removed so the new chart can build its own in
            // the same grid.
            GridTimeChart.Children.Clear();
            GridTimeChart.RowDefinitions.Clear();
            // One row per supported camera; without a player, the chart gets a single row.
            _time_chart = new TimeChart(GridTimeChart, _player == null ? 1 : _player.GetMaximumSupportedCameras());
            _time_chart.TimeChartClicked += _time_chart_TimeChartClicked;
        }

        private void _ClearImage()
        {
            _current_time = null;
            ImageFrame.Source = null;
            TextBlockTime.Text = string.Empty;
            // Reset through _SetSeconds so the change is not reported as a user move.
            _SetSeconds(0, 0);
        }

        private Dictionary<int, bool[]> _ShowDay(DateTime date)
        {
            var hours = _player.GetHours(string.Empty, _camera_id, date);
            _time_chart.SelectedDate = date;
            // Old hour and minute blocks are cleared so nothing from the previous day remains.
            // Minute blocks are filled only once an hour is chosen.
            _time_chart.ClearHourBlocks();
            _time_chart.ClearMinuteBlocks();
            _time_chart.UpdateHourBlocks(hours);
            return hours;
        }

        private void _SetSeconds(int maximum, int value)
        {
            _setting_seconds = true;
            SliderSeconds.Maximum = maximum;
            SliderSeconds.Value = value;
            // The Tag records the camera the slider position belongs to, for handlers that read it
            // from the sender.
            SliderSeconds.Tag = _camera_id;
            _setting_seconds = false;
        }

        private void Calendar_DateSelected(object sender, BasicCalendar.DateSelectionChangedEventArgs e)
        {
            if (_searching)
            {
                // Picking a day redraws its hours but leaves the shown frame and the minute row
                // empty until a chart click.
                _ShowDay(e.Date.Date);
            }
        }

        private void Calendar_MonthChanged(object sender, BasicCalendar.DateSelectionChangedEventArgs e)
        {
            if (_searching)
            {
                // Each month the user pages to is reloaded from the player.
                Calendar.UpdateDates(e.Date, _player.GetDays(string.Empty, e.Date), false);
            }
        }

        private void _time_chart_TimeChartClicked(object sender, TimeChart.TimeChartClickedEventArgs e)
        {
            if (!_searching)
            {
                return;
            }
            _camera_id = e.CameraID;
            if (e.SelectedChart == TimeChart.ChartType.HourChart)
            {
                // An hour click loads that hour's minutes. A minute click keeps the current minute
                // row and only asks for the frame.
                _time_chart.UpdateMinuteBlocks(_player.GetMinutes(string.Empty, e.CameraID, e.SelectedDate));
            }
            _player.GetStartImage(e.CameraID, e.SelectedDate);
        }

        private void _player_GotFrame(object sender, SearchFrameInformationArgs e)
        {
            // GotFrame can be raised off the UI thread, so the update is queued on the Dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Only frames whose state is ImageData and that carry bytes are shown; anything
                // else leaves the view unchanged.
                if (e.ImageData == null || e.ImageData.State != Networking.ImageState.ImageData || e.ImageData.Data == null)
                {
                    return;
                }
                // A negative camera number keeps the current camera.
                if (e.CameraNumber >= 0)
                {
                    _camera_id = e.CameraNumber;
                }
                _current_time = e.ImageData.Time;
                ImageFrame.Source = new GlassFrameStreamViewer.SGImageWrapper(e.ImageData.Data);
                TextBlockTime.Text = e.ImageData.Time.ToString("dddd, dd MMMM yyyy  HH:mm:ss.fff");
                if (e.MinutePositionInfo != null)
                {
                    // CurrentPosition counts from 1; the slider holds the frame's index in the minute.
                    _SetSeconds(e.MinutePositionInfo.TotalFrames, e.MinutePositionInfo.CurrentPosition - 1);
                }
            }));
        }

        private ImageInformationEventArgs _ImageInformation()
        {
            // Snapshot is whatever ImageFrame shows, so it is null before the first frame.
            return new ImageInformationEventArgs { Time = _current_time, CameraID = _camera_id, Snapshot = ImageFrame.Source };
        }

        private void SliderSeconds_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Reported only for user moves, and only once a frame is shown.
            if (!_setting_seconds && _current_time.HasValue && SecondsSliderValueChanged != null)
            {
                SecondsSliderValueChanged(SliderSeconds, new SecondsSliderValueChangedEventArgs { Time = _current_time.Value, SecondsSliderValue = e.NewValue });
            }
        }

        private void SliderSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_player != null)
            {
                // The slider value is truncated to a whole speed step.
                _player.SetPlaySpeed((int)e.NewValue);
            }
        }

        private void _Play(FramePlayer.PlayDirection direction)
        {
            // The play controls do nothing until a frame has been shown.
            if (_player != null && _current_time.HasValue)
            {
                _player.Play(direction);
            }
        }

        private void ButtonPlay_Click(object sender, RoutedEventArgs e) { _Play(FramePlayer.PlayDirection.Forward); }
        private void ButtonReverse_Click(object sender, RoutedEventArgs e) { _Play(FramePlayer.PlayDirection.Reverse); }
        private void ButtonStepForward_Click(object sender, RoutedEventArgs e) { _Play(FramePlayer.PlayDirection.SingleForward); }
        private void ButtonStepBack_Click(object sender, RoutedEventArgs e) { _Play(FramePlayer.PlayDirection.SingleReverse); }
        /// <summary>
        /// Stop is sent as a play direction, so it is also ignored before a frame is shown.
        /// </summary>
        private void ButtonStop_Click(object sender, RoutedEventArgs e) { _Play(FramePlayer.PlayDirection.Stop); }

        private void ButtonOpenFile_Click(object sender, RoutedEventArgs e)
        {
            if (OpenFile != null)
            {
                OpenFile(this, EventArgs.Empty);
            }
        }

        private void ButtonInFileBookmarks_Click(object sender, RoutedEventArgs e)
        {
            if (ViewInFileBookmarks != null)
            {
                ViewInFileBookmarks(this, EventArgs.Empty);
            }
        }

        private void ButtonInformation_Click(object sender, RoutedEventArgs e)
        {
            // Unlike create-clip, the information event is raised even with no frame, in which
            // case Time is null.
            if (InformationButtonClicked != null)
            {
                InformationButtonClicked(this, _ImageInformation());
            }
        }

        private void ButtonCreateClip_Click(object sender, RoutedEventArgs e)
        {
            if (_current_time.HasValue && CreateClipButtonClicked != null)
            {
                CreateClipButtonClicked(this, _ImageInformation());
            }
        }

        private void ButtonBookmark_Click(object sender, RoutedEventArgs e)
        {
            if (_current_time.HasValue && BookmarkClicked != null)
            {
                // The bookmark starts at the shown frame's time and carries the picture on screen.
                BookmarkClicked(this, new BookmarkEventArgs { Bookmark = new VideoBookmark { StartDate = _current_time.Value, CameraID = _camera_id, Snapshot = ImageFrame.Source } });
            }
        }

        private void ButtonSaveImage_Click(object sender, RoutedEventArgs e)
        {
            if (_current_time.HasValue)
            {
                var bookmark = new VideoBookmark { StartDate = _current_time.Value, CameraID = _camera_id };
                // The zoom slider and scroll viewer go with the frame, so the save can take the
                // current zoom into account.
                _player.SaveStillImage(bookmark, ImageFrame.Source, Window.GetWindow(this), SliderZoom, ScrollViewerImage);
            }
        }
    }
}
