/*
 * Month-view calendar control that lays out a 7-by-7 grid, with row 0 as weekday headers and rows
 * 1 to 6 as day cells, and paints each day in one of three looks: normal, highlighted or selected.
 * Callers mark days with UpdateDates and pick months with DisplayDate or SetDisplayedDate. Clicks
 * on cells, the arrow buttons and the month menu drive the same _DisplayMonth and _SelectDate
 * paths. _displayed_date, _selected_date and _highlighted_days are the shared state these paths
 * read, so a day only shows its look while its month is displayed. UpdateDates, SetDisplayedDate,
 * SelectDateWithoutEventTrigger and EnableInterface re-post themselves to the Dispatcher, while
 * DisplayDate and SelectDate must be called on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Documents;

namespace ValriRen.WPF.Utilities
{
    public partial class BasicCalendar : UserControl
    {

        /// <summary>
        /// Stored in the Tag of each visible day cell; hidden cells get a null Tag, which is how
        /// lookups skip them.
        /// </summary>
        public class DayContents
        {
            /// <summary>
            /// One-based day of the currently displayed month, matching the number shown in the
            /// cell.
            /// </summary>
            public int Day { get; set; }

            public object Data { get; set; }
        }

        /// <summary>
        /// Carries the selected date for DateSelected and DateWithNoDataSelected, and the displayed
        /// date for MonthChanged.
        /// </summary>
        public class DateSelectionChangedEventArgs : EventArgs
        {
            public DateTime Date { get; set; }
        }

        /// <summary>
        /// Brush and border set copied onto a cell when it is painted; changing an instance affects
        /// cells only at their next repaint.
        /// </summary>
        public class DayAppearanceAttributes
        {
            public DayAppearanceAttributes()
            {
                Background = Brushes.White;
                Foreground = Brushes.Black;
                Border = Brushes.Black;
                BorderThickness = new Thickness(1.0);
            }

            public Brush Background { get; set; }

            public Brush Foreground { get; set; }

            public Brush Border { get; set; }

            public Thickness BorderThickness { get; set; }
        }

        public bool TriggerDateSelectedEvent { get; set; }

        public bool TriggerDateSelectedEventOnMonthChange { get; set; }

        public bool DisableOnDateClicked { get; set; }

        /// <summary>
        /// When true, a selected day that is not highlighted still gets the selected look;
        /// otherwise it stays normal.
        /// </summary>
        public bool ShowAnySelect { get; set; }

        public DayAppearanceAttributes HighlightedDayAttributes { get; set; }

        public DayAppearanceAttributes NormalDayAttributes { get; set; }

        public DayAppearanceAttributes SelectedDayAttributes { get; set; }

        /// <summary>
        /// Event triggered when a date gets selected with highlited data for that date
        /// </summary>
        public event EventHandler<DateSelectionChangedEventArgs> DateSelected;

        /// <summary>
        /// Event triggered when a different month is selected
        /// </summary>
        public event EventHandler<DateSelectionChangedEventArgs> MonthChanged;
        /// <summary>
        /// Raised instead of DateSelected when the newly selected date is not in the highlighted
        /// list.
        /// </summary>
        public event EventHandler<DateSelectionChangedEventArgs> DateWithNoDataSelected;

        /// <summary>
        /// Day cells in row-major order, so the cell at grid row r and column c sits at index
        /// (r-1)*7+c.
        /// </summary>
        List<ContentControl> _days = new List<ContentControl>();
        List<ContentControl> _headers = new List<ContentControl>();
        /// <summary>
        /// Dates stored without time, so Contains matches any time on the same day.
        /// </summary>
        List<DateTime> _highlighted_days = new List<DateTime>();

        /// <summary>
        /// Month being shown; its day part also moves to the clicked day in Day_Clicked.
        /// </summary>
        DateTime _displayed_date = DateTime.Now;
        /// <summary>
        /// 1900-01-01 marks "nothing selected"; _SelectDate resets to it when deselecting.
        /// </summary>
        DateTime _selected_date = new DateTime(1900, 1, 1);
        /// <summary>
        /// False while the wait overlay is up; Day_Clicked and Overlay_PreviewMouseDown check it.
        /// </summary>
        bool _interface_active = true;


        public BasicCalendar()
		{
			this.InitializeComponent();

            NormalDayAttributes = new DayAppearanceAttributes();

            HighlightedDayAttributes = new DayAppearanceAttributes();
            HighlightedDayAttributes.Background = Brushes.Red;
            HighlightedDayAttributes.Foreground = Brushes.White;
            HighlightedDayAttributes.BorderThickness = new Thickness(2.0);

            SelectedDayAttributes = new DayAppearanceAttributes();
            SelectedDayAttributes.Background = Brushes.MediumVioletRed;
            SelectedDayAttributes.Foreground = Brushes.White;
            SelectedDayAttributes.BorderThickness = new Thickness(2.0);

            ShowAnySelect = false;
            TriggerDateSelectedEvent = true;
            TriggerDateSelectedEventOnMonthChange = false;
            DisableOnDateClicked = false;

            // Only collects cells and builds the month menu; no month is drawn until DisplayDate
            // or SetDisplayedDate runs.
            InitCalendar();
		}

        void _ClearHighlightedDays()
        {
            for ( int i=0; i<_highlighted_days.Count; i++ )
            {
                // Repaints only those dates inside the displayed month; the rest just leave the
                // list.
                _SetDayUIHighlight(_highlighted_days[i], false);
            }

            _highlighted_days.Clear();
        }

        void _HighlightDay(DateTime date)
        {
            // Duplicates are not added, so repeated highlighting of one day keeps the list small.
            if (!_highlighted_days.Contains(date.Date))
            {
                _highlighted_days.Add(date.Date);
            }

            _SetDayUIHighlight(date, true);

        }

        void _HighLightUIDays()
        {
            foreach ( var v in _highlighted_days )
            {
                _SetDayUIHighlight(v, true);
            }
        }

        /// <summary>
        /// Compares by date only, e.g. 5 March 14:30 matches a stored 5 March.
        /// </summary>
        public bool IsHighLighted(DateTime date)
        {
            return _highlighted_days.Contains(date.Date);
        }

        bool _IsHighLighted(ContentControl element)
        {
            bool is_high_lighted = false;
            if ( element.Tag != null )
            {
                DayContents content = element.Tag as DayContents;
                // Guards the DateTime constructor, which throws for a day beyond the month's
                // length.
                if ( content.Day <= DateTime.DaysInMonth(_displayed_date.Year, _displayed_date.Month) )
                {
                    is_high_lighted = IsHighLighted(new DateTime(_displayed_date.Year, _displayed_date.Month, content.Day));
                }
            }

            return is_high_lighted;
        }


        /// <summary>
        /// Paints the day highlighted or normal when it lies in the displayed month.
        /// </summary>
        void _SetDayUIHighlight(DateTime date, bool highlight)
        {
            // Outside the displayed month there is no cell to paint; the list entry still holds
            // the date for later.
            if (IsDisplayed(date))
            {
                ContentControl element =  _GetDayElement(date);

                if (element != null)
                {
                    _ApplyHighightDecoration(element, highlight);
                }
            }
        }

        /// <summary>
        /// Matches on day number alone, so callers must first confirm with IsDisplayed that the
        /// date is in the shown month; returns null if no visible cell has that day.
        /// </summary>
        ContentControl _GetDayElement(DateTime date)
        {
            ContentControl el = null;

            for (int i = 0; i < _days.Count; i++)
            {
	            if ( (_days[i].Tag as DayContents) != null )
                {
                    if ( (_days[i].Tag as DayContents).Day == date.Day )
                    {
                        el = _days[i];
                        break;
                    }
                }
            }

            return el;
        }

        public delegate void _UpdateDatesDelegate(DateTime date, bool[] days, bool trigger_selected_event);
        /// <summary>
        /// Each true entry at index i marks day i+1 of date's month, e.g. {true,false,true}
        /// highlights days 1 and 3; every true index must be a valid day of that month. Highlights
        /// from earlier calls, in any month, are cleared first.
        /// </summary>
        public void UpdateDates(DateTime date, bool[] days, bool trigger_selected_event)
        {
            if ( !this.Dispatcher.CheckAccess() )
            {
                // BeginInvoke queues the call and returns at once, so highlights are not yet
                // applied when the caller continues.
                this.Dispatcher.BeginInvoke(new _UpdateDatesDelegate(UpdateDates), new object[] { date, days, trigger_selected_event });
                return;
            }

            List<int> day_array = new List<int>();

            for ( int i=0; i<days.Length; i++ )
            {
                if ( days[i] )
                {
                    day_array.Add(i+1);
                }
            }

            int[] d = new int[day_array.Count];
            day_array.CopyTo(d);

            _ClearHighlightedDays();
            _AddHighlightedDates(date.Year, date.Month, d, trigger_selected_event);
        }

        void _AddHighlightedDates(int year, int month, int[] days, bool trigger_selected_event)
        {
            for (int i = 0; i < days.Length; i++)
            {
                _HighlightDay(new DateTime(year, month, days[i]));
            }
        }

        public delegate void _SetDisplayedDateDelegate(DateTime date);
        /// <summary>
        /// Shows date's month and then selects date, which can raise DateSelected or
        /// DateWithNoDataSelected.
        /// </summary>
        public void SetDisplayedDate(DateTime date)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new _SetDisplayedDateDelegate(SetDisplayedDate), new object[] { date });
                return;
            }

            _SetDisplayedDate(date);
        }

        void _SetDisplayedDate(DateTime date)
        {
            this.DisplayDate(date);
            this.SelectDate(date);
        }

        void _SetTitleDate(DateTime date)
        {
            // Month name follows the current culture, e.g. "March, 2024".
            this.TextBlockMonthYear.Text = date.ToString("MMMM, yyyy");
        }

        public void InitCalendar()
        {
            // Scanning rows then columns fixes the order of _days; _headers and _days are appended
            // to, so another call adds every cell again.
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 7; j++)
                {
                    foreach (ContentControl el in this.GridDays.Children)
                    {
                        if ( Grid.GetRow(el) == i && Grid.GetColumn(el) == j )
                        {
                            if (i == 0)
                            {
                                _headers.Add(el);
                            }
                            else
                            {
                                _days.Add(el);
                            }
                        }
                    }
                }
            }

            this.ContextMenuMonths.Items.Clear();
            for ( int i=0; i<12; i++ )
            {
                MenuItem mi = new MenuItem();
                // Any year serves here; only the month name is used for the menu text.
                mi.Header = new DateTime(1900, i+1, 1).ToString("MMMM");
                // Month number 1 to 12, read back by mi_Click.
                mi.Tag = i+1;
                mi.Click += new RoutedEventHandler(mi_Click);
                this.ContextMenuMonths.Items.Add(mi);
            }
                
        }



        void mi_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // Keeps the displayed year and jumps to day 1 of the chosen month.
            DisplayDate(new DateTime(_displayed_date.Year, (int)mi.Tag, 1));

            _DoMonthChangedEvent();
        }

        void _DoHeaders(bool shorten)
        {
            for (int i = 0; i < _headers.Count; i++)
            {
                // Header index 0 gets day 1, so columns run Sunday to Saturday, matching
                // GetStartIndex.
                _headers[i].Content = this.GetDayName(i+1, shorten);
                _headers[i].Focusable = false;
            }

        }

        /// <summary>
        /// Redraws the whole month; the current selection keeps its look only if it falls in the
        /// new month.
        /// </summary>
        public void DisplayDate(DateTime date)
        {
            _displayed_date = date;
            this._DisplayMonth(date);
        }

        public void SelectDate(DateTime date)
        {
            _SelectDate(date, true);
        }

        public void SelectDateWithoutEventTrigger(DateTime date)
        {
            if ( !this.Dispatcher.CheckAccess() )
            {
                this.Dispatcher.BeginInvoke(new Action<DateTime>(SelectDateWithoutEventTrigger), new object[] { date });
                return;
            }

            _SelectDateWithoutEventTrigger(date);
        }

        void _SelectDateWithoutEventTrigger(DateTime date)
        {
            // The flag is set back to true afterwards whatever it held before the call.
            TriggerDateSelectedEvent = false;
            _SelectDate(date, true);
            TriggerDateSelectedEvent = true;
        }

        /// <summary>
        /// With select true the date must be in the displayed month, otherwise nothing changes.
        /// Events fire only when the date differs from the stored selection, so reselecting the
        /// same day is silent.
        /// </summary>
        void _SelectDate(DateTime date, bool select)
        {
            if ( IsDisplayed(date) )
            {
                // Clearing all cells first leaves at most one cell in the selected look, each
                // other cell falling back to highlighted or normal.
                for (int i = 0; i < _days.Count; i++)
                {
                    _ApplySelectionDecoration(_days[i], false);
                }
            
                ContentControl el = _GetDayElement(date);

                _ApplySelectionDecoration(el, select);

                if ( select )
                {
                    if (_selected_date.Date != date.Date)
                    {
                        // Stored with any time part; comparisons use only the date.
                        _selected_date = date;

                        DateSelectionChangedEventArgs e = new DateSelectionChangedEventArgs();
                        e.Date = date;

                        if ( TriggerDateSelectedEvent )
                        {
                            // Highlighted days count as having data, which picks DateSelected over
                            // DateWithNoDataSelected.
                            if (IsHighLighted(date))
                            {
                                if (DateSelected != null)
                                {
                                    DateSelected(this, e);
                                }
                            }
                            else
                            {
                                if (DateWithNoDataSelected != null)
                                {
                                    DateWithNoDataSelected(this, e);
                                }
                            }
                        }
                    }
                }
            }

            // Runs even when the date is not displayed, so deselecting always clears the stored
            // selection.
            if ( !select )
            {
                _selected_date = new DateTime(1900, 1, 1);
            }
        }

        void _EnableInterface(bool enable)
        {
            if ( !this.Dispatcher.CheckAccess() )
            {
                this.Dispatcher.BeginInvoke(new Action<bool>(_EnableInterface), new object[] { enable });
                return;
            }

            System.Diagnostics.Debug.WriteLine("Set interace : " + enable);

            // Read by the click handlers, which ignore input while it is false.
            _interface_active = enable;

            this.MainGrid.IsEnabled = enable;

            // The overlay is shown exactly when the interface is disabled.
            OverlayPleaseWait.Visibility = enable ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

            // Pumps the dispatcher so the overlay change is drawn before this method returns.
            AllowUIToUpdate();
        }

        public void EnableInterface(bool enable)
        {
            _EnableInterface(enable);
        }


        private void AllowUIToUpdate()
        {
            // The nested frame runs the message loop until the queued Render-priority callback
            // sets Continue to false, so pending work at Render priority and above, including
            // layout and drawing, runs first.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate(object parameter)
            {
                frame.Continue = false;
                return null;
            }), null);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// For select, uses the selected look when the day is highlighted or ShowAnySelect is on,
        /// and moves keyboard focus to the cell. For deselect, restores highlighted or normal.
        /// </summary>
        void _ApplySelectionDecoration(ContentControl element, bool select)
        {
            bool is_highlited = _IsHighLighted(element);

            if ( select )
            {
                if (is_highlited || ShowAnySelect)
                {
                    element.Background = SelectedDayAttributes.Background;
                    element.Foreground = SelectedDayAttributes.Foreground;
                    element.BorderThickness = SelectedDayAttributes.BorderThickness;
                }
                else
                {
                    _ApplyNormalDecoration(element);
                }

                if ( !element.IsFocused )
                {
                    element.Focus();
                }
            }
            else
            {
                if ( !is_highlited )
                {
                    _ApplyNormalDecoration(element);
                }
                else
                {
                    _ApplyHighightDecoration(element, true);
                }
            }
                
        }

        void _ApplyNormalDecoration(ContentControl element)
        {
            element.Background = NormalDayAttributes.Background;
            element.Foreground = NormalDayAttributes.Foreground;
            element.BorderThickness = NormalDayAttributes.BorderThickness;
        }

        void _ApplyHighightDecoration(ContentControl element, bool highlight)
        {
            if (highlight)
            {
                element.Background = HighlightedDayAttributes.Background;
                element.Foreground = HighlightedDayAttributes.Foreground;
                element.BorderThickness = HighlightedDayAttributes.BorderThickness;
            }
            else
            {
                _ApplyNormalDecoration(element);
            }
        }

        /// <summary>
        /// Compares year and month only; the day is ignored.
        /// </summary>
        bool IsDisplayed(DateTime date)
        {
            return _displayed_date.Date.Year == date.Date.Year && _displayed_date.Date.Month == date.Date.Month;
        }

        

        /// <summary>
        /// Passes select false, which also resets _selected_date to the sentinel.
        /// </summary>
        void _ClearSelectedDay()
        {
            _SelectDate(_selected_date, false);
        }

        void _DisplayMonth(DateTime date)
        {
            this._DoHeaders(true);

            _SetTitleDate(date);

            int num_days = DateTime.DaysInMonth(date.Year, date.Month);
            DateTime d = new DateTime(date.Year, date.Month, 1);
            DayOfWeek day = d.DayOfWeek;

            // Number of empty cells before day 1, e.g. a month starting on Wednesday gives 3.
            int start_index = this.GetStartIndex(day);

            for (int i = 0; i < _days.Count; i++)
            {
                // Together these two calls leave every cell in the normal look before the new
                // month is laid out.
                _ApplySelectionDecoration(_days[i], false);
                _ApplyHighightDecoration(_days[i], false);

                // With start_index 3 and 30 days, cells 0 to 2 and 33 onward are hidden and cells
                // 3 to 32 show 1 to 30.
                if ( i < start_index || i >= num_days+start_index )
                {
                    _days[i].Visibility = System.Windows.Visibility.Hidden;
                    _days[i].Tag = null;
                }
                else
                {
                    int count = i-start_index+1;

                    _days[i].Visibility = System.Windows.Visibility.Visible;
                    _days[i].Content = count.ToString();

                    DayContents content = new DayContents();
                    content.Day = count;


                    _days[i].Tag = content;
                }
            }

            // Highlights are kept across months and repainted only for days in this month.
            _HighLightUIDays();

            // Reapplies the selected look if the stored selection is in this month; the date
            // equals the stored one, so no event fires.
            _SelectDate(_selected_date, true);
        }

        string GetDayName(int count, bool shorten)
        {
            // Counts outside 1 to 7 fall back to count minus 7 as text, e.g. 8 gives "1".
            string day_name = (count - 7).ToString();
            if ( count == 1 )
            {
                day_name = "Sun";
            }
            if ( count == 2 )
            {
                day_name = "Mon";
            }
            if ( count == 3 )
            {
                day_name = "Tue";
            }
            if ( count == 4 )
            {
                day_name = "Wed";
            }
            if ( count == 5 )
            {
                day_name = "Thu";
            }
            if ( count == 6 )
            {
                day_name = "Fri";
            }
            if ( count == 7 )
            {
                day_name = "Sat";
            }

            // Only the three-letter names are cut, e.g. "Wed" becomes "We".
            if ( shorten )
            {
                if ( day_name.Length == 3 )
                {
                    day_name = day_name.Substring(0, 2);
                }
            }

            return day_name;

        }

        /// <summary>
        /// Maps Sunday to 0 through Saturday to 6, the column of the first day of the month.
        /// </summary>
        int GetStartIndex(DayOfWeek day_of_week)
        {
            int start_index = 0;
            switch ( day_of_week)
            {
                case DayOfWeek.Sunday:
                    start_index = 0;
                    break;

                case DayOfWeek.Monday:
                    start_index = 1;
                    break;

                case DayOfWeek.Tuesday:
                    start_index = 2;
                    break;

                case DayOfWeek.Wednesday:
                    start_index = 3;
                    break;

                case DayOfWeek.Thursday:
                    start_index = 4;
                    break;

                case DayOfWeek.Friday:
                    start_index = 5;
                    break;

                case DayOfWeek.Saturday:
                    start_index = 6;
                    break;
            }

            return start_index;
        }

        void Day_Clicked(object sender, RoutedEventArgs e)
        {
            // While the interface is disabled, clicks on cells do nothing.
            if (_interface_active)
            {
                System.Diagnostics.Debug.WriteLine("DAY : mouse click handeled : " + e.Handled);

                // Hidden cells have a null Tag and are ignored.
                if ((sender as ContentControl).Tag != null)
                {
                    int day = ((sender as ContentControl).Tag as DayContents).Day;
                    // Moves the displayed date to the clicked day without changing month, so arrow
                    // navigation starts from this day.
                    _displayed_date = new DateTime(_displayed_date.Year, _displayed_date.Month, day);

                    _SelectDate(new DateTime(_displayed_date.Year, _displayed_date.Month, day), true);

                    System.Diagnostics.Debug.WriteLine("Highlighted : " + IsHighLighted(_displayed_date));
                }
            }

        }

        void Month_Clicked(object sender, RoutedEventArgs e)
        {
            if ((sender as ContentControl).Name == "ButtonIncrease")
            {
                // AddMonths clamps the day, e.g. 31 January plus one month gives the last day of
                // February.
                DisplayDate(_displayed_date.AddMonths(1));
            }

            if ((sender as ContentControl).Name == "ButtonDecrease")
            {
                DisplayDate(_displayed_date.AddMonths(-1));
            }

            // Raised after any click routed here, even if the sender's name matches neither
            // button.
            _DoMonthChangedEvent();
        }

        void _DoMonthChangedEvent()
        {
            if (MonthChanged != null)
            {
                DateSelectionChangedEventArgs e = new DateSelectionChangedEventArgs();
                e.Date = _displayed_date;

                this.MonthChanged(this, e);
            }
        }

        /// <summary>
        /// Marking the event handled keeps double clicks from reaching other handlers.
        /// </summary>
        void Day_DoubleCLicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;  // No double clicking
        }

        /// <summary>
        /// Opens the month menu built in InitCalendar just below the title text.
        /// </summary>
        private void TextBlockMonthYear_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (sender as TextBlock).ContextMenu.IsEnabled = true;
            (sender as TextBlock).ContextMenu.PlacementTarget = sender as TextBlock;
            (sender as TextBlock).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            (sender as TextBlock).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Returns 1900-01-01 when nothing is selected.
        /// </summary>
        public DateTime GetSelectedDate()
        {
            return _selected_date;
        }

        public DateTime GetDisplayedDate()
        {
            return _displayed_date;
        }

        /// <summary>
        /// A tunnelling preview event, so handling it here stops the mouse press before it reaches
        /// inner controls while the interface is disabled.
        /// </summary>
        private void Overlay_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("interface active : " + _interface_active);
            if (!_interface_active)
            {

                e.Handled = true;
                System.Diagnostics.Debug.WriteLine("OVERLAY : mouse click handeled : " + e.Handled);

            }
        }



    }
}
