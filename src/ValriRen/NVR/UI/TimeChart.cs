/*
 * Builds a recording timeline from two stacked block grids: a one-row, 60-column minute bar with a
 * label strip above it, and an hour chart with a row per camera. TimeChart keeps a map from camera
 * ID to hour-chart row. It turns clicks on either chart into a SelectedDate whose hour is the
 * selected hour column and whose minute is the selected minute column, and raises TimeChartClicked
 * with the camera of the selected hour row. Layout is recalculated on load and resize so the
 * minute bar matches the hour chart's width.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
namespace ValriRen.NVR.UI {
    /// <summary>
    /// Places two BlockBarGrids in a caller-supplied grid: a text label strip in the first row and
    /// the clickable 60-column minute bar in the second. Clicks from either are forwarded as
    /// MinuteChartClicked.
    /// </summary>
    public class MinuteTimeChart {
        private BlockBarGrid _tg;
        private BlockBarGrid _tglabel;
        private Grid _label_grid;
        private Grid _minute_grid;
        private Grid _main_grid;
        public event BlockBarGrid.TimeGridClickedDelegate MinuteChartClicked;
        public MinuteTimeChart(Grid grid) {
            _main_grid = grid;
            _label_grid = new Grid();
            _minute_grid = new Grid();
            RowDefinition rd = new RowDefinition();
            rd.Height = System.Windows.GridLength.Auto;
            grid.RowDefinitions.Add(rd);
            rd = new RowDefinition();
            grid.RowDefinitions.Add(rd);
            grid.Children.Add(_label_grid);
            grid.Children.Add(_minute_grid);
            Grid.SetRow(_label_grid, 0);
            Grid.SetRow(_minute_grid, 1);
            _label_grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _tg = new BlockBarGrid(_minute_grid);
            _tglabel = new BlockBarGrid(_label_grid);
            _tg.Name = "Minutes";
            _tglabel.Name = "MinutesLabels";
            _tg.GridLinesStyle.Visible = false;
            _tglabel.GridLinesStyle.Visible = false;
            // The minute bar has one row whose row label is empty; the same row-label span of 6 is
            // set on both bars.
            int dimensions = 1;
            string[] vertical = new string[dimensions];
            for (int i = 0; i < dimensions; i++) {
                vertical[i] = string.Empty;
            }
            _tg.RowLabelStyle.Content = vertical;
            _tg.RowLabelStyle.ColumnSpan = 6;
            _tg.TriggerClickEvent = true;
            _tg.Draw(60, dimensions);
            vertical = new string[1];
            vertical[0] = "Minutes";

            _tglabel.TextbarStyle.ContentInterval = 5;
            // Only every fifth slot gets text (0, 5, ..., 55) and the other entries stay null;
            // each label is given a span of five columns.
            string[] minutes = new string[60];
            for (int i = 0; i < 60; i += _tglabel.TextbarStyle.ContentInterval) {
                minutes[i] = i.ToString();
            }
            _tglabel.TextbarStyle.Content = minutes;
            _tglabel.BarType = BlockBarGrid.ElementType.TextBar;
            _tglabel.RowLabelStyle.Visible = true;
            _tglabel.RowLabelStyle.BackColour = System.Windows.Media.Brushes.SlateGray;
            _tglabel.TextbarStyle.ContentBackColour = System.Windows.Media.Brushes.SlateGray;
            _tglabel.TextbarStyle.ContentColumnSpan = 5;
            _tglabel.RowLabelStyle.Content = vertical;
            _tglabel.RowLabelStyle.ColumnSpan = 6;
            _tglabel.Draw(60, 1);

            _label_grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            _minute_grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            grid.SizeChanged += new System.Windows.SizeChangedEventHandler(grid_SizeChanged);
            _tg.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
            // Clicks on the label strip go through the same handler as clicks on the minute bar.
            _tglabel.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
        }
        void _tg_TimeGridClicked(object sender,BlockBarGrid.TimeGridEventArgs e) {
            if (MinuteChartClicked != null) {
                MinuteChartClicked(this, e);
            }
        }
        /// <summary>
        /// Keeps the label strip as wide as the minute bar, pins the bar to 10 units high, and
        /// sizes both host rows to the children's actual heights.
        /// </summary>
        void grid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            _label_grid.Width = _minute_grid.ActualWidth;
            _minute_grid.Height = 10;
            _main_grid.RowDefinitions[0].Height = new System.Windows.GridLength(_label_grid.ActualHeight);
            _main_grid.RowDefinitions[1].Height = new System.Windows.GridLength(_minute_grid.ActualHeight);
        }
        /// <summary>
        /// Combined rendered height of the label strip and minute bar, which TimeChart uses for its
        /// first row. It is 0 before WPF layout has run.
        /// </summary>
        public double GetHeight() {
            double hr = _label_grid.ActualHeight + _minute_grid.ActualHeight;
            return hr;
        }
        /// <summary>
        /// The argument order differs from EnableBlock: the minute is passed first as the column,
        /// then the row.
        /// </summary>
        public void EnableMinute(int row, int minute, bool enable) {
            _tg.EnableBlock(minute, row, enable);
        }
        public void SelectMinute(int column, int row, bool select_next_visible) {
            _tg.SelectBlock(column, row, select_next_visible);
        }
        public void ClearSelectedBlock() {
            _tg.ClearSelectedBlock();
        }
        public BlockBarGrid.BarContentProperties GetSelectedBlock() {
            BlockBarGrid.BarContentProperties bcp = _tg.GetSelectedBlock();
            return bcp;
        }
}
public class TimeChart {
    /// <summary>
    /// Payload of TimeChartClicked: which chart was clicked, the camera owning the selected hour
    /// row, and the hour, minute and combined SelectedDate.
    /// </summary>
    public class TimeChartClickedEventArgs : EventArgs {

        public int CameraID { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public DateTime SelectedDate { get; set; }
        public ChartType SelectedChart { get; set; }
    }
    public enum ChartType {
        HourChart,
        MinuteChart,
        All
    }
    public DateTime SelectedDate { get; set; }
    public event EventHandler<TimeChartClickedEventArgs> TimeChartClicked;

    /// <summary>
    /// Maps each camera ID to its hour-chart row. It is filled by _AddToNextAvailableRow and
    /// emptied only by ClearRows, and lookups by row scan the values.
    /// </summary>
    private Dictionary<int, int> _cameraid_to_row = new Dictionary<int, int>();

    private Grid _main_grid;
    private MinuteTimeChart _minute_chart;
    private HourTimeChart _hour_chart;
    private Grid minute_grid = new Grid();
    private Grid hour_grid = new Grid();

    /// <summary>
    /// The minute chart's grid goes in row 0 and the hour chart's in row 1, and UpdateLayout later
    /// sets the row 0 height. maximum_cameras is handed to HourTimeChart, and the row loops here
    /// are bounded by its MaximumRows.
    /// </summary>
    public TimeChart(Grid grid, int maximum_cameras) {
        _main_grid = grid;
        SelectedDate = DateTime.Now;
        RowDefinition rd = new RowDefinition();
        _main_grid.RowDefinitions.Add(rd);

        rd = new RowDefinition();
        _main_grid.RowDefinitions.Add(rd);

        _main_grid.Children.Add(minute_grid);
        _main_grid.Children.Add(hour_grid);
        Grid.SetRow(minute_grid, 0);
        Grid.SetRow(hour_grid, 1);

        hour_grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;

        _minute_chart = new MinuteTimeChart(minute_grid);
        _hour_chart = new HourTimeChart(hour_grid, maximum_cameras);

        _main_grid.SizeChanged += new System.Windows.SizeChangedEventHandler(_main_grid_SizeChanged);

        _hour_chart.HourChartrClicked += new BlockBarGrid.TimeGridClickedDelegate(_hour_chart_HourBarClicked);
        _minute_chart.MinuteChartClicked += new BlockBarGrid.TimeGridClickedDelegate(_minute_chart_MinuteBarClicked);
        _main_grid.Loaded += _main_grid_Loaded;
    }

    private void _main_grid_Loaded(object sender,System.Windows.RoutedEventArgs e) {
        UpdateLayout();
    }
    /// <summary>
    /// Ignored unless an hour block is selected. The new time takes the hour from the selected hour
    /// column and the minute from the clicked minute column, keeping the date: hour column 14 and
    /// minute column 35 give 14:35:00. SelectedDate is updated even with no handler attached, but
    /// the event is raised only if the hour row maps to a camera.
    /// </summary>
    private void _minute_chart_MinuteBarClicked(object sender,BlockBarGrid.TimeGridEventArgs e) {
        if (_hour_chart.GetSelectedBlock() != null) {
            SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, _hour_chart.GetSelectedBlock().Column, e.BarContent.Column, 0);
            var chart_clicked = TimeChartClicked;
            if (chart_clicked != null) {
                var chart_args = new TimeChartClickedEventArgs();
                chart_args.SelectedChart = ChartType.MinuteChart;
                chart_args.CameraID = _GetCameraIDFromRow(_hour_chart.GetSelectedBlock().Row);
                if (chart_args.CameraID != int.MaxValue) {
                    chart_args.Hour = SelectedDate.Hour;
                    chart_args.Minute = SelectedDate.Minute;
                    chart_args.SelectedDate = SelectedDate;
                    chart_clicked(this, chart_args);
                }
            }
        }
    }
    /// <summary>
    /// The clicked column becomes the hour, and the minute comes from the minute chart's selection,
    /// or 0 if none. The event is skipped when the clicked row has no camera.
    /// </summary>
    private void _hour_chart_HourBarClicked(object sender,BlockBarGrid.TimeGridEventArgs e) {
        SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, e.BarContent.Column, _minute_chart.GetSelectedBlock() != null ? _minute_chart.GetSelectedBlock().Column : 0, 0);
        var chart_clicked = TimeChartClicked;
        if (chart_clicked != null) {
            var chart_args = new TimeChartClickedEventArgs();
            chart_args.SelectedChart = ChartType.HourChart;
            chart_args.CameraID = _GetCameraIDFromRow(e.BarContent.Row);
            if (chart_args.CameraID != int.MaxValue) {
                chart_args.Hour = SelectedDate.Hour;
                chart_args.Minute = SelectedDate.Minute;
                chart_args.SelectedDate = SelectedDate;
                chart_clicked(this, chart_args);
            }
        }
    }

    /// <summary>
    /// Reverse lookup by scanning the map. Returns int.MaxValue when no camera holds the row, which
    /// the click handlers use to suppress the event.
    /// </summary>
    private int _GetCameraIDFromRow(int row) {
        int camera_id = int.MaxValue;
        foreach (int cam_id in _cameraid_to_row.Keys) {
            if (_cameraid_to_row[cam_id] == row) {
                camera_id = cam_id;
                break;
            }
        }
        return camera_id;
    }

    void _main_grid_SizeChanged(object sender,System.Windows.SizeChangedEventArgs e) {
        UpdateLayout();
    }

    /// <summary>
    /// Gives row 0 the minute chart's current height and sets the minute grid to the hour chart's
    /// internal grid width, so both bars share one width. Runs on Loaded and on each resize of the
    /// host grid.
    /// </summary>
    public void UpdateLayout() {
        _main_grid.RowDefinitions[0].Height = new System.Windows.GridLength(_minute_chart.GetHeight());
        minute_grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        hour_grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
        minute_grid.Width = _hour_chart.GetInteralGridWidth();
    }
    /// <summary>
    /// Returns 99999 for an unknown camera; most public callers check _CameraIDExists first.
    /// </summary>
    private int _GetRowFromID(int cameraid) {
        int row = 99999;
        if (_cameraid_to_row.ContainsKey(cameraid)) {
            row = _cameraid_to_row[cameraid];
        }
        return row;
    }

    private bool _CameraIDExists(int cameraid) {
        bool exists = _cameraid_to_row.ContainsKey(cameraid);
        return exists;
    }

    /// <summary>
    /// Only the hour chart is handled; a minute chart request or an unknown camera does nothing.
    /// </summary>
    public void EnableBlock(ChartType chart, int hour, int camera_id, bool enable) {
        if (_CameraIDExists(camera_id) && chart == ChartType.HourChart) {
            _hour_chart.EnableHour(_GetRowFromID(camera_id), hour, enable);
        }
    }



    /// <summary>
    /// Assigns the camera a row if it has none. Then, for each index, it shows the row and enables
    /// or disables that hour, hours[0] being column 0.
    /// </summary>
    public void UpdateHourBlocks(int camera_id, bool[] hours) {
        _AddToNextAvailableRow(camera_id);
        for (int hor = 0; hor < hours.Length; hor++) {
            _hour_chart.ShowRow(_GetRowFromID(camera_id));
            _hour_chart.EnableHour(_GetRowFromID(camera_id), hor, hours[hor]);
        }
    }
    public void UpdateHourBlocks(Dictionary<int, bool[]> hours) {
        foreach (int camera_id in hours.Keys) {
            UpdateHourBlocks(camera_id, hours[camera_id]);
        }
    }

    /// <summary>
    /// Gives an unmapped camera the lowest row no other camera holds: with {7: 0, 9: 2}, camera 4
    /// gets row 1. An already mapped camera keeps its row, and when every row below MaximumRows is
    /// taken the camera stays unmapped.
    /// </summary>
    private void _AddToNextAvailableRow(int camera_id) {
        if (!_cameraid_to_row.ContainsKey(camera_id)) {
            for (int row = 0; row < _hour_chart.MaximumRows; row++) {
                bool exists = false;
                foreach (int cam_id in _cameraid_to_row.Keys) {
                    // The assignment is inside the test: exists records whether this camera owns
                    // the row, and the loop stops at the first match.
                    if (exists = row == _cameraid_to_row[cam_id]) {
                        break;
                    }
                }
                if (!exists) {
                    _cameraid_to_row[camera_id] = row;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Sets the given content as the tooltip for each hour flagged true and clears it to null for
    /// the rest. Unknown cameras are ignored by the per-hour overload.
    /// </summary>
    public void SetHourToolTip(bool[] hours, int camera_id, object wpf_content) {
        for (int hor = 0; hor < hours.Length; hor++) {
            if (hours[hor]) {
                SetHourToolTip(camera_id, hor, wpf_content);
            }
            else {
                SetHourToolTip(camera_id, hor, null);
            }
        }
    }
    /// <summary>
    /// The minute chart has a single row, so row 0 is always used; minutes[i] drives minute column
    /// i.
    /// </summary>
    public void UpdateMinuteBlocks(bool[] minutes) {
        for (int min = 0; min < minutes.Length; min++) {
            _minute_chart.EnableMinute(0, min, minutes[min]);
        }
    }

    /// <summary>
    /// A fresh bool array is all false, so this disables the 24 hour columns in every row. The loop
    /// variable runs over row indices, not camera IDs, and the camera map is left intact.
    /// </summary>
    public void ClearHourBlocks() {
        bool[] hrs = new bool[24];
        hrs.Initialize();
        for (int camera_id = 0; camera_id < _hour_chart.MaximumRows; camera_id++) {
            for (int hor = 0; hor < hrs.Length; hor++) {
                _hour_chart.EnableHour(camera_id, hor, hrs[hor]);
            }
        }
    }
    public void ClearMinuteBlocks() {
        bool[] mins = new bool[60];
        mins.Initialize();
        UpdateMinuteBlocks(mins);
    }
    /// <summary>
    /// Camera of the row holding the selected hour block. Null with no selection, int.MaxValue if
    /// that row has no camera.
    /// </summary>
    public int? GetSelectedCameraID() {
        int? cam_id = null;
        var hr = GetSelectedBlock(ChartType.HourChart);
        if (hr != null) {
            cam_id = _GetCameraIDFromRow(hr.Row);
        }
        return cam_id;
    }
    /// <summary>
    /// Public counterpart of _GetCameraIDFromRow that returns null instead of int.MaxValue for a
    /// row with no camera.
    /// </summary>
    public int? GetCameraIDFromRow(int row) {
        int? cam_id = null;
        foreach (int camera_id in _cameraid_to_row.Keys) {
            if (_cameraid_to_row[camera_id] == row) {
                cam_id = camera_id;
                break;
            }
        }
        return cam_id;
    }

    /// <summary>
    /// Walks the rows in order and stops at the first row that belongs to a camera and for which
    /// HasHourInformation returns a value. It returns that row index, or 0 when no row qualifies;
    /// cam_id only serves to end the outer loop.
    /// </summary>
    public int? GetFirstRowWithHourData() {
        int? cam_id = null;
        int row_number = 0;
        for (int row = 0; row < _hour_chart.MaximumRows; row++) {
            foreach (var rw in _cameraid_to_row) {
                if (rw.Value == row) {
                    if (_hour_chart.HasHourInformation(row).HasValue) {
                        cam_id = rw.Key;
                        row_number = row;
                        break;
                    }
                }
            }
            if (cam_id != null) {
                break;
            }
        }
        return row_number;
    }

    public int? GetSelectedHour() {
        int? hour = null;
        var hr = GetSelectedBlock(ChartType.HourChart);
        if (hr != null) {
            hour = hr.Column;
        }
        return hour;
    }
    public int? GetSelectedMinute() {
        int? minute = null;
        var min = GetSelectedBlock(ChartType.MinuteChart);
        if (min != null) {
            minute = min.Column;
        }
        return minute;
    }

    /// <summary>
    /// The camera must already have a row, or nothing is selected.
    /// </summary>
    public void SelectHourBlock(int camera_id, int hour, bool select_next_visible) {
        SelectBlock(ChartType.HourChart, hour, camera_id, select_next_visible);
    }

    /// <summary>
    /// Needs a selected hour block. That row's camera is used only so SelectBlock's existence check
    /// passes, since the minute chart has just row 0.
    /// </summary>
    public void SelectMinuteBlock(int minute, bool select_next_visible) {
        var cam_hour_chart = GetSelectedBlock(ChartType.HourChart);
        if (cam_hour_chart != null) {
            int camera_id = _GetCameraIDFromRow(cam_hour_chart.Row);
            SelectBlock(ChartType.MinuteChart, minute, camera_id, select_next_visible);
        }
    }

    /// <summary>
    /// After selecting, SelectedDate is rebuilt from the blocks the charts report as selected,
    /// keeping the date. No event is raised here, unlike a click.
    /// </summary>
    public void SelectBlock(ChartType chart_type, int column, int camera_id, bool select_next_visible) {
        if (_CameraIDExists(camera_id)) {
            switch (chart_type) {
                case ChartType.HourChart:
                    _hour_chart.SelectHour(column, _GetRowFromID(camera_id), select_next_visible);
                    if (_hour_chart.GetSelectedBlock() != null) {
                        // The minute falls back to 0 when no minute block is selected.
                        SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, _hour_chart.GetSelectedBlock().Column, _minute_chart.GetSelectedBlock() != null ? _minute_chart.GetSelectedBlock().Column : 0, 0);
                    }
                    break;
                case ChartType.MinuteChart:
                    _minute_chart.SelectMinute(column, 0, select_next_visible);
                    if (_minute_chart.GetSelectedBlock() != null) {
                        // With no hour block selected, the hour of SelectedDate is kept.
                        SelectedDate = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, _hour_chart.GetSelectedBlock() != null ? _hour_chart.GetSelectedBlock().Column : SelectedDate.Hour, _minute_chart.GetSelectedBlock().Column, 0);
                    }
                    break;
            }
        }
    }

    public void ClearSelectedBlock(ChartType chart_type) {
        switch (chart_type) {
            case ChartType.HourChart:
                _hour_chart.ClearSelectedBlock();
                break;
            case ChartType.MinuteChart:
                _minute_chart.ClearSelectedBlock();
                break;
            case ChartType.All:
                _hour_chart.ClearSelectedBlock();
                _minute_chart.ClearSelectedBlock();
                break;
        }

    }
    /// <summary>
    /// ChartType.All has no case here, so it returns null.
    /// </summary>
    public BlockBarGrid.BarContentProperties GetSelectedBlock(ChartType chart_type) {
        BlockBarGrid.BarContentProperties bcp = null;
        switch (chart_type) {
            case ChartType.HourChart:
                bcp = _hour_chart.GetSelectedBlock();
                break;
            case ChartType.MinuteChart:
                bcp = _minute_chart.GetSelectedBlock();
                break;
        }
        return bcp;
    }

    public string GetCameraName(int camera_id) {
        string name = string.Empty;
        if (_CameraIDExists(camera_id)) {
            name = _hour_chart.GetRowTitle(_GetRowFromID(camera_id));
        }
        return name;
    }

    /// <summary>
    /// A null or empty name leaves the current row title in place.
    /// </summary>
    public void SetCameraName(int camera_id, string name) {
        if (_CameraIDExists(camera_id)) {
            if (!string.IsNullOrEmpty(name))
                _hour_chart.SetRowTitle(_GetRowFromID(camera_id), name);
        }
    }
    public void SetCameraName(Dictionary<int, string> names) {
        foreach (int camera_id in names.Keys) {
            SetCameraName(camera_id, names[camera_id]);
        }
    }
    public void SetCameraNameToolTip(int camera_id, object wpf_content) {
        if (_CameraIDExists(camera_id)) {
            _hour_chart.SetRowTitleToolTip(_GetRowFromID(camera_id), wpf_content);
        }
    }
    public void SetHourToolTip(int camera_id, int hour, object wpf_content) {
        if (_CameraIDExists(camera_id)) {
            _hour_chart.SetHourToolTip(_GetRowFromID(camera_id), hour, wpf_content);
        }
    }
    public void HideHourRow(int camera_id) {
        if (_CameraIDExists(camera_id)) {
            _hour_chart.HideRow(_GetRowFromID(camera_id));
        }
    }
    public void ShowHourRow(int camera_id) {
        if (_CameraIDExists(camera_id)) {
            _hour_chart.ShowRow(_GetRowFromID(camera_id));
        }
    }

    /// <summary>
    /// Hides every row no camera maps to, using the same ownership scan as _AddToNextAvailableRow.
    /// </summary>
    public void HideUnassignedHourRows() {
        for (int row = 0; row < _hour_chart.MaximumRows; row++) {
            bool exists = false;
            foreach (int cam_id in _cameraid_to_row.Keys) {
                if (exists = _cameraid_to_row[cam_id] == row) {
                    break;
                }
            }
            if (!exists) {
                _hour_chart.HideRow(row);
            }
        }
    }
    /// <summary>
    /// Hides all rows and forgets every mapping, so the next UpdateHourBlocks call assigns rows
    /// from 0 again.
    /// </summary>
    public void ClearRows() {
        for (int row = 0; row < _hour_chart.MaximumRows; row++) {
            _hour_chart.HideRow(row);
        }
        _cameraid_to_row.Clear();
    }
}
}
