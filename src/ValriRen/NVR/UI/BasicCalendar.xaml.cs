/*
 * A WPF user control that draws one month as a grid of day cells, lets the user pick a day, and
 * colours days that are flagged as having data. InitCalendar collects the header and day cells
 * from GridDays once. After that, DisplayDate lays out a month and UpdateDates replaces the set of
 * flagged days. Selecting a day restyles the cells and raises DateSelected or
 * DateWithNoDataSelected. Changing month through the buttons or the month menu raises
 * MonthChanged. Public entry points that may be called off the UI thread re-queue themselves
 * through Dispatcher.BeginInvoke. These calls return before any change is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;


namespace ValriRen.NVR.UI {
    /// <summary>
    /// Interaction logic for BasicCalendar.xaml
    /// </summary>
    public partial class BasicCalendar : UserControl {



        /// <summary>
        /// Stored in a day cell's Tag. Day is the cell's day of month. A null Tag marks a hidden
        /// cell outside the displayed month.
        /// </summary>
        public class DayContents {
            public int Day { get; set; }
            // optional extra data:
            public Object Data { get; set; }
        }

        public class DateSelectionChangedEventArgs : EventArgs {
            public DateTime Date { get; set; }
            public bool AttemptMoveToExactTime { get; set; }
            public DateSelectionChangedEventArgs() {
                AttemptMoveToExactTime = false;
            }
        }

        /// <summary>
        /// The defaults, white background with black text and a 1-unit border, are the look of an
        /// ordinary day. The constructor derives the highlighted and selected styles from these.
        /// </summary>
        public class DayAppearanceAttributes {
            public Brush Background { get; set; }
            public Brush Foreground { get; set; }
            public Brush Border { get; set; }
            public Thickness BorderThickness { get; set; }

            public DayAppearanceAttributes() {
                Background = Brushes.White;
                Foreground = Brushes.Black;
                Border = Brushes.Black;
                BorderThickness = new Thickness(1);
            }

        }

        /// <summary>
        /// When false, _SelectDate still moves the selection but raises neither DateSelected nor
        /// DateWithNoDataSelected.
        /// </summary>
        public bool TriggerDateSelectedEvent { get; set; }

        public bool TriggerDateSelectedEventOnMonthChange { get; set; }

        public bool DisableOnDateClicked { get; set; }

        /// <summary>
        /// When true, a selected day without data also gets SelectedDayAttributes. When false, it
        /// keeps the normal look and only flagged days show as selected.
        /// </summary>
        public bool ShowAnySelect { get; set; }

        public DayAppearanceAttributes HighlightedDayAttributes { get; set; }
        public DayAppearanceAttributes NormalDayAttributes { get; set; }
        public DayAppearanceAttributes SelectedDayAttributes { get; set; }

        /// <summary>
        /// Raised only when the newly selected date is in the highlighted set.
        /// DateWithNoDataSelected covers the other case.
        /// </summary>
        public event EventHandler<DateSelectionChangedEventArgs> DateSelected;

        /// <summary>
        /// Raised by the month buttons and the month menu, with Date set to the new displayed date.
        /// It is not raised by DisplayDate or SetDisplayedDate.
        /// </summary>
        public event EventHandler<DateSelectionChangedEventArgs> MonthChanged;

        public event EventHandler<DateSelectionChangedEventArgs> DateWithNoDataSelected;

        /// <summary>
        /// Day cells in row-major order from grid rows 1 to 6. Cell index i shows day i minus the
        /// month's start column plus one.
        /// </summary>
        List<ContentControl> _days;
        List<ContentControl> _headers;

        /// <summary>
        /// The year and month decide which month is shown. Day_Clicked also moves the day part to
        /// the clicked day.
        /// </summary>
        DateTime _displayed_date;

        /// <summary>
        /// The year-1900 value set in the constructor and by _SelectDate(…, false) means nothing is
        /// selected.
        /// </summary>
        DateTime _selected_date;

        /// <summary>
        /// Holds date-only values and may contain dates from months other than the displayed one.
        /// Only those in the displayed month are painted.
        /// </summary>
        List<DateTime> _highlighted_days;

        /// <summary>
        /// Mirrors the last EnableInterface call. While false, Day_Clicked ignores clicks and the
        /// overlay swallows mouse presses.
        /// </summary>
        bool _interface_active;


        public BasicCalendar() {
            _days = new List<ContentControl>();
            _headers = new List<ContentControl>();
            _highlighted_days = new List<DateTime>();

            _displayed_date = DateTime.Now;
            // A year-1900 starting value means the first real selection always counts as a change,
            // so it raises an event.
            _selected_date = new DateTime(1900, 1, 1);
            _interface_active = true;

            // Must run before InitCalendar, which reads GridDays and ContextMenuMonths from the
            // XAML. No month is laid out until DisplayDate or SetDisplayedDate is called.
            InitializeComponent();

            NormalDayAttributes = new DayAppearanceAttributes();

            HighlightedDayAttributes = new DayAppearanceAttributes();
            HighlightedDayAttributes.Background = Brushes.Red;
            HighlightedDayAttributes.Foreground = Brushes.White;
            HighlightedDayAttributes.BorderThickness = new Thickness(2);

            SelectedDayAttributes = new DayAppearanceAttributes();
            SelectedDayAttributes.Background = Brushes.MediumVioletRed;
            SelectedDayAttributes.Foreground = Brushes.White;
            SelectedDayAttributes.BorderThickness = new Thickness(2);

            ShowAnySelect = false;
            TriggerDateSelectedEvent = true;
            TriggerDateSelectedEventOnMonthChange = false;
            DisableOnDateClicked = false;

            InitCalendar();
        }

        /// <summary>
        /// First unpaints each stored date and empties the list. It then resets every day of the
        /// displayed month to the normal style, so cells are cleared even when they were painted
        /// without being in the list.
        /// </summary>
        private void _ClearHighlightedDays() {
            for (int i = 0; i < _highlighted_days.Count; i++) {
                _SetDayUIHighlight(_highlighted_days[i], false);
            }
            _highlighted_days.Clear();

            for (int i = 1; i < DateTime.DaysInMonth(_displayed_date.Year, _displayed_date.Month) + 1; i++) {
                _SetDayUIHighlight(new DateTime(_displayed_date.Year, _displayed_date.Month, i), false);
            }
        }

        /// <summary>
        /// Contains checks the date part, so calling twice for one day stores it once. The cell is
        /// repainted only if the date is in the displayed month.
        /// </summary>
        private void _HighlightDay(DateTime date) {
            if (!_highlighted_days.Contains(date.Date)) {
                _highlighted_days.Add(date.Date);
            }
            _SetDayUIHighlight(date, true);
        }

        private void _HighLightUIDays() {
            foreach (DateTime date in _highlighted_days) {
                _SetDayUIHighlight(date, true);
            }
        }

        public bool IsHighLighted(DateTime date) {
            return _highlighted_days.Contains(date.Date);
        }

        /// <summary>
        /// Turns the cell's Tag day into a date in the displayed month and checks the highlighted
        /// set. Hidden cells with a null Tag report false. The day bound stops a stale Tag from
        /// building an invalid DateTime.
        /// </summary>
        private bool _IsHighLighted(ContentControl element) {
            bool ret = false;
            if (element.Tag != null) {
                DayContents content = (DayContents)element.Tag;
                if (content.Day <= DateTime.DaysInMonth(_displayed_date.Year, _displayed_date.Month)) {
                    ret = IsHighLighted(new DateTime(_displayed_date.Year, _displayed_date.Month, content.Day));
                }
            }
            return ret;
        }

        /// <summary>
        /// For a date outside the displayed month this does nothing. The highlighted list is the
        /// only record of such dates.
        /// </summary>
        private void _SetDayUIHighlight(DateTime date, bool highlight) {
            if (IsDisplayed(date)) {
                ContentControl element = _GetDayElement(date);
                if (element != null)
                    _ApplyHighightDecoration(element, highlight);
            }
        }

        /// <summary>
        /// Matches only on day of month and ignores year and month, so callers check IsDisplayed
        /// first. It returns null when no visible cell carries that day.
        /// </summary>
        private ContentControl _GetDayElement(DateTime date) {
            ContentControl ret = null;

            for (int i = 0; i < _days.Count; i++) {
                if ((_days[i].Tag as DayContents) != null) {
                    if ((_days[i].Tag as DayContents).Day == date.Day) {
                        ret = _days[i];
                        break;
                    }
                }
            }
            return ret;
        }

        public delegate void _UpdateDatesDelegate(DateTime date, bool[] days, bool trigger_selected_event);

        // days : who contains an entry for every day of the month to display. if the entry at a month is true, it will have highlighting applied
        public void UpdateDates(DateTime date, bool[] days, bool trigger_selected_event) {
            // days[i] true flags day i + 1 of date's month. For example, {false, true, true} flags
            // days 2 and 3. All earlier highlights are dropped first, including ones in other
            // months.
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new _UpdateDatesDelegate(this.UpdateDates), new object[] { date, days, trigger_selected_event });
            } else {

                List<int> temp_days = new List<int>();
                for (int i = 0; i < days.Length; i++) {
                    if (days[i]) {
                        temp_days.Add(i + 1);
                    }
                }
                int[] _days = new int[temp_days.Count];
                temp_days.CopyTo(_days);
                _ClearHighlightedDays();
                _AddHighlightedDates(date.Year, date.Month, _days, trigger_selected_event);
            }
        }

        /// <summary>
        /// Days past the month's end are skipped. The values from UpdateDates start at 1, so only
        /// the upper bound needs checking.
        /// </summary>
        private void _AddHighlightedDates(int year, int month, int[] days, bool trigger_selected_event) {
            int days_in_month = DateTime.DaysInMonth(year, month);
            for (int i = 0; i < days.Length; i++) {
                if (days[i] <= days_in_month) {
                   _HighlightDay(new DateTime(year, month, days[i]));
                }
            }
        }

        public delegate void _SetDisplayedDateDelegate(DateTime date);

        /// <summary>
        /// Shows the month of date and then selects date. Selecting raises the selection events if
        /// the date differs from the current selection and TriggerDateSelectedEvent is set.
        /// </summary>
        public void SetDisplayedDate(DateTime date) {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new _SetDisplayedDateDelegate(this.SetDisplayedDate), new object[] { date });
            } else {
                _SetDisplayedDate(date);
            }
        }

        private void _SetDisplayedDate(DateTime date) {
            // DisplayDate must come first, because _SelectDate acts only on dates in the displayed
            // month.
            DisplayDate(date);
            SelectDate(date);
        }

        private void _SetTitleDate(DateTime date) {
            // Uses the current culture's full month name followed by a comma and the four-digit
            // year.
            TextBlockMonthYear.Text = date.ToString("MMMM, yyyy");
        }

        /// <summary>
        /// Scans every child of GridDays for each row and column pair, so both lists come out in
        /// row-major order whatever the XAML child order is. Row 0 holds the headers. Every child
        /// must be a ContentControl, or the foreach cast throws. The cell lists are appended to and
        /// not cleared, so call this once.
        /// </summary>
        public void InitCalendar() {
            for (int i = 0; i < 7; i++) {
                for (int j = 0; j < 7; j++) {
                    foreach (ContentControl element in GridDays.Children) {
                        if (Grid.GetRow(element) == i && Grid.GetColumn(element) == j) {
                            if (i == 0) {
                                _headers.Add(element);
                            } else {
                                _days.Add(element);
                            }
                        }
                    }
                }
            }

            ContextMenuMonths.Items.Clear();
            // Each item carries its month number 1 to 12 in Tag and shows that month's name in the
            // current culture.
            for (int i = 0; i < 12; i++) {
                System.Windows.Controls.MenuItem mi = new System.Windows.Controls.MenuItem();
                mi.Header = new DateTime(1900, i + 1, 1).ToString("MMMM");
                mi.Tag = i + 1;
                mi.Click += new RoutedEventHandler(mi_Click);
                ContextMenuMonths.Items.Add(mi);
            }
        }

        void mi_Click(object sender, RoutedEventArgs e) {
            System.Windows.Controls.MenuItem mi = (System.Windows.Controls.MenuItem)sender;
            // Jumps to day 1 of the chosen month, because the current day (for example, 31) may
            // not exist in that month. The year is kept.
            DisplayDate(new DateTime(_displayed_date.Year, (int)mi.Tag, 1));

            _DoMonthChangedEvent();
        }

        /// <summary>
        /// Header i shows day i + 1 with Sunday first. When shorten is set, the names are cut to
        /// two letters, such as "Tu".
        /// </summary>
        private void _DoHeaders(bool shorten) {
            for (int i = 0; i < _headers.Count; i++) {
                _headers[i].Content = GetDayName(i + 1, shorten);
                _headers[i].Focusable = false;
            }
        }

        /// <summary>
        /// Does not marshal to the UI thread and does not raise MonthChanged. Callers on other
        /// threads should use SetDisplayedDate.
        /// </summary>
        public void DisplayDate(DateTime date) {
            _displayed_date = date;

            _DisplayMonth(date);
        }

        public void SelectDate(DateTime date) {
            _SelectDate(date, true);
        }

        public void SelectDateWithoutEventTrigger(DateTime date) {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action<DateTime>(SelectDateWithoutEventTrigger), new object[] { date });
            } else {
                _SelectDateWithoutEventTrigger(date);
            }
        }

        private void _SelectDateWithoutEventTrigger(DateTime date) {
            // The flag is set back to true afterwards whatever its value was before this call.
            TriggerDateSelectedEvent = false;
            _SelectDate(date, true);
            TriggerDateSelectedEvent = true;
        }

        /// <summary>
        /// For a date in the displayed month, every cell's selection styling is removed first, and
        /// then the target cell is styled. With select false, the stored selection is reset to the
        /// year-1900 value even when the date is not displayed.
        /// </summary>
        private void _SelectDate(DateTime date, bool select) {
            if (IsDisplayed(date)) {

                for (int i = 0; i < _days.Count; i++) {
                    _ApplySelectionDecoration(_days[i], false);
                }
                ContentControl element = _GetDayElement(date);
                _ApplySelectionDecoration(element, select);

                if (select) {
                    // Compares date parts, so selecting the current day again raises nothing. This
                    // also keeps _DisplayMonth's reselect of the stored date silent.
                    if (_selected_date.Date != date.Date) {
                        _selected_date = date;

                        DateSelectionChangedEventArgs args = new DateSelectionChangedEventArgs();
                        args.Date = date;
                        if (TriggerDateSelectedEvent) {

                            // The data flag picks the event. For example, if day 12 is flagged,
                            // clicking it raises DateSelected, and clicking unflagged day 13
                            // raises DateWithNoDataSelected.
                            if (IsHighLighted(date)) {
                                if (DateSelected != null) {
                                    DateSelected(this, args);
                                }
                            } else {
                                if (DateWithNoDataSelected != null) {
                                    DateWithNoDataSelected(this, args);
                                }
                            }
                        }
                    }
                }
            }

            if (!select) {
                _selected_date = new DateTime(1900, 1, 1);
            }
        }

        private void _EnableInterface(bool enable) {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action<bool>(this._EnableInterface), new object[] { enable });
            } else {
                System.Diagnostics.Debug.WriteLine("Set interace : " + enable.ToString());
                _interface_active = enable;
                // Disabling MainGrid blocks input to the cells, and the overlay shows a wait
                // message over them.
                MainGrid.IsEnabled = enable;
                OverlayPleaseWait.Visibility = (enable ? Visibility.Collapsed : Visibility.Visible);
                // Pumps the dispatcher so the overlay change is drawn now rather than after the
                // current work item ends.
                AllowUIToUpdate();
            }
        }

        public void EnableInterface(bool enable) {
            _EnableInterface(enable);
        }

        private void AllowUIToUpdate() {
            // http://stackoverflow.com/questions/4502037/where-is-the-application-doevents-in-wpf
            DispatcherFrame frame = new DispatcherFrame();
            // Pushes a nested dispatcher frame that ends when this Render-priority callback runs.
            // Queued work at that priority or higher, such as layout and rendering, runs first.
            // Other queued handlers may also run re-entrantly while the frame is pushed.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate (object parameter) {
                frame.Continue = false;
                return null;
            }), null);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// When selecting, a flagged day or any day with ShowAnySelect gets the selected style, and
        /// the cell takes keyboard focus. When unselecting, the cell returns to its highlighted or
        /// normal style, depending on whether its Tag day is flagged.
        /// </summary>
        private void _ApplySelectionDecoration(ContentControl element, bool select) {
            bool is_highlighted = _IsHighLighted(element);
            if (select) {
                if (is_highlighted || ShowAnySelect) {
                    element.Background = SelectedDayAttributes.Background;
                    element.Foreground = SelectedDayAttributes.Foreground;
                    element.BorderThickness = SelectedDayAttributes.BorderThickness;
                } else {
                    _ApplyNormalDecoration(element);
                }
                if (!element.IsFocused) {
                    element.Focus();
                }
            } else {
                if (!is_highlighted) {
                    _ApplyNormalDecoration(element);
                } else {
                    _ApplyHighightDecoration(element, true);
                }
            }
        }

        private void _ApplyNormalDecoration(ContentControl element) {
            element.Background = NormalDayAttributes.Background;
            element.Foreground = NormalDayAttributes.Foreground;
            element.BorderThickness = NormalDayAttributes.BorderThickness;
        }

        private void _ApplyHighightDecoration(ContentControl element, bool highlight) {
            if (highlight) {
                element.Background = HighlightedDayAttributes.Background;
                element.Foreground = HighlightedDayAttributes.Foreground;
                element.BorderThickness = HighlightedDayAttributes.BorderThickness;
            } else {
                _ApplyNormalDecoration(element);
            }
        }

        /// <summary>
        /// Compares only year and month. The day and the time of day do not matter.
        /// </summary>
        private bool IsDisplayed(DateTime date) {
            bool ret = false;
            ret = ((_displayed_date.Date.Year == date.Date.Year) && (_displayed_date.Date.Month == date.Date.Month));
            return ret;
        }

        private void _ClearSelectedDay() {
            _SelectDate(_selected_date, false);
        }

        /// <summary>
        /// Example: a 30-day month starting on Wednesday gives start_index 3. Cells 0 to 2 are
        /// hidden, cell 3 shows 1, cell 32 shows 30, and the cells from 33 on are hidden.
        /// </summary>
        private void _DisplayMonth(DateTime date) {
            _DoHeaders(true);
            _SetTitleDate(date);

            int days_in_month = DateTime.DaysInMonth(date.Year, date.Month);
            DateTime first_day_of_month = new DateTime(date.Year, date.Month, 1);
            DayOfWeek day_of_week = first_day_of_month.DayOfWeek;
            int start_index = GetStartIndex(day_of_week);

            for (int i = 0; i < _days.Count; i++) {
                // At this point the Tag still holds the previous month's day, so this call may
                // paint a stale highlight. The next call resets the cell to the normal style.
                _ApplySelectionDecoration(_days[i], false);
                _ApplyHighightDecoration(_days[i], false);

                if ((i < start_index) || (i >= (days_in_month + start_index))) {
                    _days[i].Visibility = Visibility.Hidden;
                    // A null Tag makes clicks, highlight lookups and _GetDayElement skip this
                    // cell.
                    _days[i].Tag = null;
                } else {
                    int daycount = (i - start_index) + 1;
                    _days[i].Visibility = Visibility.Visible;
                    _days[i].Content = daycount.ToString();

                    DayContents dc = new DayContents();
                    dc.Day = daycount;
                    _days[i].Tag = dc;
                }
            }

            // Repaints the stored highlights, then restores the selection styling if the selected
            // date falls in this month. No event fires because the selected date is unchanged.
            _HighLightUIDays();
            _SelectDate(_selected_date, true);
        }

        /// <summary>
        /// Counts 1 to 7 map to Sunday through Saturday. Any other count yields count minus 7 as
        /// text, so 8 gives "1". Only three-character results are shortened.
        /// </summary>
        private string GetDayName(int count, bool shorten) {
            string ret = (count - 7).ToString();
            if (count == 1) {
                ret = "Sun";
            }
            if (count == 2) {
                ret = "Mon";
            }
            if (count == 3) {
                ret = "Tue";
            }
            if (count == 4) {
                ret = "Wed";
            }
            if (count == 5) {
                ret = "Thu";
            }
            if (count == 6) {
                ret = "Fri";
            }
            if (count == 7) {
                ret = "Sat";
            }
            if (shorten) {
                if (ret.Length == 3) {
                    ret = ret.Substring(0, 2);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the Sunday-first column of the month's first day. The values equal the numeric
        /// DayOfWeek values, from 0 for Sunday to 6 for Saturday.
        /// </summary>
        private int GetStartIndex(DayOfWeek day_of_week) {
            int ret = 0;
            switch (day_of_week) {
                case DayOfWeek.Sunday:
                    ret = 0;
                    break;
                case DayOfWeek.Monday:
                    ret = 1;
                    break;
                case DayOfWeek.Tuesday:
                    ret = 2;
                    break;
                case DayOfWeek.Wednesday:
                    ret = 3;
                    break;
                case DayOfWeek.Thursday:
                    ret = 4;
                    break;
                case DayOfWeek.Friday:
                    ret = 5;
                    break;
                case DayOfWeek.Saturday:
                    ret = 6;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Ignored while the interface is disabled or when the cell is hidden. The displayed date's
        /// day becomes the clicked day, with the same month, before selecting. Selection events
        /// fire if the day differs from the current selection.
        /// </summary>
        private void Day_Clicked(Object sender, RoutedEventArgs e) {
            if (_interface_active) {
                System.Diagnostics.Debug.WriteLine("DAY : mouse click handeled : " + e.Handled.ToString());
                if (((ContentControl)sender as ContentControl).Tag != null) {
                    int day = ((((ContentControl)sender as ContentControl).Tag) as DayContents).Day;
                    _displayed_date = new DateTime(_displayed_date.Year, _displayed_date.Month, day);
                    _SelectDate(new DateTime(_displayed_date.Year, _displayed_date.Month, day), true);
                    System.Diagnostics.Debug.WriteLine("Highlighted : " + IsHighLighted(_displayed_date).ToString());
                }
            }
        }

        /// <summary>
        /// The sender's Name picks the direction. AddMonths clamps the day to the target month's
        /// end, so day 31 moved forward into a 30-day month becomes day 30.
        /// </summary>
        private void Month_Clicked(Object sender, RoutedEventArgs e) {
            if (((ContentControl)sender as ContentControl).Name == "ButtonIncrease") {
                DisplayDate(_displayed_date.AddMonths(1));
            }
            if (((ContentControl)sender as ContentControl).Name == "ButtonDecrease") {
                DisplayDate(_displayed_date.AddMonths(-1));
            }

            // MonthChanged is raised even if the sender matched neither name and nothing moved.
            _DoMonthChangedEvent();
        }

        private void _DoMonthChangedEvent() {
            if (MonthChanged != null) {
                DateSelectionChangedEventArgs args = new DateSelectionChangedEventArgs();
                args.Date = _displayed_date;
                MonthChanged(this, args);
            }
        }

        /// <summary>
        /// Marks double-clicks as handled so they stop bubbling past the day cell.
        /// </summary>
        private void Day_DoubleCLicked(Object sender, RoutedEventArgs e) {
            e.Handled = true;
        }

        /// <summary>
        /// Opens the month-picker context menu just below the title text, so clicking the title
        /// lets the user jump to a month.
        /// </summary>
        private void TextBlockMonthYear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            (sender as TextBlock).ContextMenu.IsEnabled = true;
            (sender as TextBlock).ContextMenu.PlacementTarget = (sender as TextBlock);
            (sender as TextBlock).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            (sender as TextBlock).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Returns the year-1900 value when nothing is selected.
        /// </summary>
        public DateTime GetSelectedDate() {
            return _selected_date;
        }

        /// <summary>
        /// The day part may be the clicked day, not the first of the month.
        /// </summary>
        public DateTime GetDisplayedDate() {
            return _displayed_date;
        }

        /// <summary>
        /// A tunnelling preview handler. Marking the press handled while the interface is disabled
        /// stops it from reaching the day cells or the buttons.
        /// </summary>
        private void Overlay_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            System.Diagnostics.Debug.WriteLine("interface active : " + _interface_active.ToString());
            if (!_interface_active) {
                e.Handled = true;
                System.Diagnostics.Debug.WriteLine("OVERLAY : mouse click handeled : " + e.Handled.ToString());
            }
        }
    }
}
