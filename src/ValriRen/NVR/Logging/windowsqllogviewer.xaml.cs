namespace ValriRen.NVR.Logging
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Reflection;
	using System.Text.RegularExpressions;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media;
	using System.Windows.Input;
	using static ValriRen.NVR.LoggingBase;

	/// <summary>Window sql log viewer.</summary>
	public partial class WindowSQLLogViewer : Window
	{
		/// <summary>The log rows shown in the data grid.</summary>
		private ObservableCollection<LogDataModel> _activity;

		/// <summary>The current search criteria.</summary>
		private SearchCriteria _search;

		/// <summary>Gets or sets the log SQL reader.</summary>
		///
		/// <value>The log SQL reader.</value>
		public ILogSQLReader LogSqlReader { get; set; }

		/// <summary>Gets or sets a string of SQL filter expressions to always be included in the Where clause.</summary>
		///
		/// <value>The sql filter.</value>
		public string AlwaysAppendSQLQuery { get; set; }

		/// <summary>Gets or sets a value indicating whether the initial sort order ascending.</summary>
		///
		/// <value>true if initial sort order ascending, false if not.</value>
		public bool InitialSortOrderAscending { get; set; }

		/// <summary>Gets or sets the size of the initial page.</summary>
		///
		/// <value>The size of the initial page.</value>
		public int InitialPageSize { get; set; }

		/// <summary>Gets or sets the zero-based index of the hide field to hide from view</summary>
		///
		/// <value>The hide columns.</value>
		public List<int> HideColumns { get; set; }

		/// <summary>search criteria for the interactive search</summary>
		private class SearchCriteria
		{
			/// <summary>Gets or sets the start date.</summary>
			///
			/// <value>The start date.</value>
			public DateTime StartDate { get; set; }

			/// <summary>Gets or sets the end date.</summary>
			///
			/// <value>The end date.</value>
			public DateTime EndDate { get; set; }

			/// <summary>Gets or sets the selected column.</summary>
			///
			/// <value>The selected column.</value>
			public string SelectedColumn { get; set; }

			/// <summary>
			/// Gets or sets the filter.  Key is the filter option (ie. ALL, or detail) and value is a
			/// list of exclusions or inclusions, depending on boolean enum
			/// </summary>
			///
			/// <value>The filter.</value>
			public Dictionary<bool, List<string>> Filter { get; set; }

			/// <summary>Gets or sets the page offset.</summary>
			///
			/// <value>The page offset.</value>
			public int Page { get; set; }

			/// <summary>Gets or sets the size of the page.</summary>
			///
			/// <value>The size of the page.</value>
			public int PageSize { get; set; }

			/// <summary>Gets or sets the order direction.</summary>
			///
			/// <value>The order direction.</value>
			public string OrderDirection { get; set; }

			/// <summary>Gets or sets the custom sql query to execute</summary>
			///		
			/// <value>The custom query.</value>
			public string CustomQuery { get; set; }

			/// <summary>Default constructor.</summary>
			public SearchCriteria()
			{
				Page = 0;
				PageSize = 10;
				SelectedColumn = "All";
				// The default range is today from 00:00:00 to 23:59:59.
				StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				EndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
				Filter = new Dictionary<bool, List<string>>();
				OrderDirection = "ASC";
				CustomQuery = String.Empty;
			}
		}

		/// <summary>Default constructor.</summary>
		public WindowSQLLogViewer()
		{
			_activity = new ObservableCollection<LogDataModel>();
			_search = new SearchCriteria();

			InitializeComponent();
			// These defaults are set here so a caller can replace them after construction. They
			// are read only in the Loaded handler.
			AlwaysAppendSQLQuery = String.Empty;
			HideColumns = new List<int>();

			// The setup waits for Loaded because callers set the public properties after
			// construction, and template parts such as the date picker watermark exist only after
			// rendering.
			Loaded += new RoutedEventHandler(MainWindow_Loaded);
		}

		/// <summary>
		/// Event triggered upon loading the UI.  Sets the gui values for the search
		/// </summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Event information.</param>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// start and end date pickers
			StartDatePicker.DisplayDate = _search.StartDate;
			StartDatePicker.SelectedDate = _search.StartDate;
			SetdatePickerCaption(StartDatePicker, StartDatePicker.DisplayDate.ToShortDateString());
			EndDatePicker.DisplayDate = _search.StartDate;
			EndDatePicker.SelectedDate = _search.StartDate;
			SetdatePickerCaption(EndDatePicker, EndDatePicker.DisplayDate.ToShortDateString());

			// populate ComboFilterOptions from other columns selection
			var properties = new LogDataModel().GetNonDateTimeFieldNames();

			ComboFilterOptions.Items.Add("All");
			foreach (var column in properties)
			{
				ComboFilterOptions.Items.Add(column);
			}
			ComboFilterOptions.SelectedIndex = 0;

			// The time pickers carry only the time of day. The year 19 date part is never read
			// back, since _GetStartDate and _GetEndDate use only Hour, Minute and Second.
			StartTimePicker.Value = new DateTime(19, 1, 1, _search.StartDate.Hour, _search.StartDate.Minute, _search.StartDate.Second);
			EndTimePicker.Value = new DateTime(19, 1, 1, _search.EndDate.Hour, _search.EndDate.Minute, _search.EndDate.Second);

			// data context
			DataGridLogTable.DataContext = _activity;

			// respond when user selects a cell in the data grid, so that right click menu has the
			// correct column selected
			DataGridLogTable.SelectedCellsChanged += new SelectedCellsChangedEventHandler(DataGridLogTable_SelectedCellsChanged);

			// initial enables
			_EnablePrevNextButtons(true);

			// set the selected indexes according to the input parameters
			comboSort.SelectedIndex = this.InitialSortOrderAscending ? 0 : 1;

			if (this.InitialPageSize > 0)
			{
				if (comboPage.Items.Contains(this.InitialPageSize))
				{
					comboPage.SelectedItem = this.InitialPageSize;
				}
				else
				{
					// An integer is never one of the ComboBoxItem entries, so a size not already
					// present is added as an item with string content, matching what
					// ButtonFind_Click parses.
					ComboBoxItem customPageSize = new ComboBoxItem();
					customPageSize.Content = this.InitialPageSize.ToString();
					comboPage.Items.Add(customPageSize);
					comboPage.SelectedItem = customPageSize;
				}
			}

			foreach (int columnToHide in this.HideColumns)
			{
				// Indexes refer to the Columns order (Type, Time, Class, Key, Message). Indexes
				// past the last column are ignored.
				if (columnToHide < this.DataGridLogTable.Columns.Count)
				{
					this.DataGridLogTable.Columns[columnToHide].Visibility = Visibility.Hidden;
				}
			}

			// call find to populate the grid with the correct items
			ButtonFind_Click(null, null);
		}

		/// <summary>
		/// Sets a datepicker caption.  Since the datepickers need to have their captions set when
		/// the gui is loaded, but this must happen after it is completely rendered.  Hence, this method
		/// is called from several event handlers to ensure the render has occurred.
		/// </summary>
		///
		/// <param name="dp">  The dp.</param>
		/// <param name="text">The text.</param>
		private void SetdatePickerCaption(DatePicker dp, string text)
		{
			if (dp == null)
			{
				return;
			}

			// DatePicker has no caption property, so the watermark content of the inner
			// DatePickerTextBox is replaced. If any part is not found yet, because the template
			// has not been applied, nothing happens.
			DatePickerTextBox dptbox = GetChildOfType<DatePickerTextBox>(dp);
			if (dptbox == null)
			{
				return;
			}

			ContentControl cc = dptbox.Template.FindName("PART_Watermark", dptbox) as ContentControl;
			if (cc == null)
			{
				return;
			}

			cc.Content = text;
		}

		/// <summary>Event handler. Called by DatePicker for loaded events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Routed event information.</param>
		private void DatePicker_Loaded(object sender, RoutedEventArgs e)
		{
			DatePicker dp = sender as DatePicker;
			if (dp.Name == "StartDatePicker")
			{
				SetdatePickerCaption((DatePicker)sender, "Select Start Date");
			}

			if (dp.Name == "EndDatePicker")
			{
				SetdatePickerCaption((DatePicker)sender, "Select End Date");
			}
		}

		/// <summary>Gets a child of type.  Used to gain access to datepicker objects that do not have a caption property so that I can set a custom caption for them</summary>
		///
		/// <typeparam name="T">Generic type parameter.</typeparam>
		/// <param name="depObj">The dep object.</param>
		///
		/// <returns>The child of type.</returns>
		public static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
		{
			if (depObj == null) return null;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
			{
				var child = VisualTreeHelper.GetChild(depObj, i);

				// Depth-first search. A child and its whole subtree are searched before the next
				// sibling, and the first match wins.
				var result = (child as T) ?? GetChildOfType<T>(child);
				if (result != null) return result;
			}
			return null;
		}

		/// <summary>Event handler. Called by ButtonPrevious for click events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Routed event information.</param>
		private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
		{
			// The offset is clamped at 0, so Previous on the first page reloads it.
			_search.Page = _search.Page - _search.PageSize;
			if (_search.Page < 0)
			{
				_search.Page = 0;
			}
			_GetData();
		}

		/// <summary>Event handler. Called by ButtonNext for click events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Routed event information.</param>
		private void ButtonNext_Click(object sender, RoutedEventArgs e)
		{
			// Moves by whole pages of rows: with PageSize 25 the offset goes 0, 25, 50.
			_search.Page = _search.Page + _search.PageSize;
			_GetData();
		}

		/// <summary>
		/// Returns a combination of the start datepicker selected date, and the start time picker values, to
		/// return a single date that can be used for the search query.
		/// </summary>
		///
		/// <returns>The start date.</returns>
		private DateTime _GetStartDate()
		{
			// Takes the date from the date picker and the time of day from the time picker. An
			// empty picker falls back to the start date of the last search.
			var startDate = new DateTime(
									(StartDatePicker.SelectedDate ?? _search.StartDate).Year,
									(StartDatePicker.SelectedDate ?? _search.StartDate).Month,
									(StartDatePicker.SelectedDate ?? _search.StartDate).Day,
									(StartTimePicker.Value ?? _search.StartDate).Hour,
									(StartTimePicker.Value ?? _search.StartDate).Minute,
									(StartTimePicker.Value ?? _search.StartDate).Second);
			return startDate;
		}

		/// <summary>
		/// Returns a combination of the end datepicker selected date, and the end time picker values, to
		/// return a single date that can be used for the search query.
		/// </summary>
		///
		/// <returns>The end date.</returns>
		private DateTime _GetEndDate()
		{
			// An empty picker falls back to the end date of the last search.
			var endDate = new DateTime(
									(EndDatePicker.SelectedDate ?? _search.EndDate).Year,
									(EndDatePicker.SelectedDate ?? _search.EndDate).Month,
									(EndDatePicker.SelectedDate ?? _search.EndDate).Day,
									(EndTimePicker.Value ?? _search.EndDate).Hour,
									(EndTimePicker.Value ?? _search.EndDate).Minute,
									(EndTimePicker.Value ?? _search.EndDate).Second);
			return endDate;
		}

		/// <summary>Executes SQL query and populates the DataGrid with the results.</summary>
		///
		/// <returns>The number of rows found.</returns>
		private int _GetData()
		{
			int nRows = 0;
			// A negative offset is reset to 0 without querying.
			if (_search.Page >= 0)
			{
				var activity = LogSqlReader.Find(_search.StartDate, _search.EndDate, _search.OrderDirection, _search.SelectedColumn, _search.Filter, _search.CustomQuery, _search.Page, _search.PageSize);
				if (activity.Count == 0)
				{
					// An empty page past the start steps the offset back, so the next Previous or
					// Next is measured from the last page that had rows. The grid keeps showing
					// those rows.
					if (_search.Page > 0)
					{
						_search.Page = _search.Page - _search.PageSize;
					}
					else
					{
						// An empty first page means nothing matched, so the grid is emptied.
						_activity.Clear();
					}
				}
				else
				{
					_activity.Clear();
					nRows = activity.Count;
					foreach (var item in activity)
					{
						_activity.Add(item);
					}
				}
			}
			else
			{
				_search.Page = 0;
			}

			// A zero offset with no rows means no match at all. A non-zero offset means paging ran
			// past the end.
			textBlockStatus.Text = nRows > 0 ? "Records Found" : _search.Page == 0 ? "No Records Found" : "No More Records Found";

			return nRows;
		}

		/// <summary>Finds asynchronous.</summary>
		private void FindAsync()
		{
		}

		/// <summary>Event handler. Called by DataGridLogTable for selected cells changed events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Selected cells changed event information.</param>
		private void DataGridLogTable_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			// get the current log activity (row), and set the column selection
			LogActivity activity = null;
			if (this.DataGridLogTable.SelectedCells.Count > 0)
			{
				activity = (LogActivity)this.DataGridLogTable.CurrentCell.Item;
			}

			if (activity != null)
			{
				// you get what you see behavior -- even though in the db the column names are different, cater to the user, so that
				// we pretend the column is with type we clicked on
				DataGridContextMenu.Items.Clear();
				// The menu is rebuilt on every selection change. Copy is always offered, while
				// include and exclude appear only when exactly one cell is selected.
				var copy_menu_item = new MenuItem();
				copy_menu_item.Header = "Copy Selection";
				DataGridContextMenu.Items.Add(copy_menu_item);

				copy_menu_item.Click += copy_menu_item_Click;

				if (DataGridLogTable.SelectedCells.Count == 1)
				{
					// The clicked value is chosen by display position: 0 Type, 1 Time, 2 Class, 3
					// Key, 4 Message. Any other index yields an empty string.
					int column_index = DataGridLogTable.CurrentCell.Column.DisplayIndex;
					var ss = _GetSelectedProperty(column_index, activity);

					var include_menu_item = new MenuItem();
					include_menu_item.Header = "Include All Occurances of " + ss + " in any column";
					include_menu_item.Tag = ss;
					// Both items share one handler, which reads Name to add "+" for include or "-"
					// for exclude, and Tag to get the value.
					include_menu_item.Name = "menuInclude";

					var exclude_menu_item = new MenuItem();
					exclude_menu_item.Header = "Exclude All Occurances " + ss + " in any column";
					exclude_menu_item.Tag = ss;
					exclude_menu_item.Name = "menuExclude";

					DataGridContextMenu.Items.Add(include_menu_item);
					DataGridContextMenu.Items.Add(exclude_menu_item);

					exclude_menu_item.Click += exclude_menu_item_Click;
					include_menu_item.Click += exclude_menu_item_Click;
				}
			}
		}

		/// <summary>Event handler. Called by exclude_menu_item for click events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Routed event information.</param>
		void exclude_menu_item_Click(object sender, RoutedEventArgs e)
		{
			// just append the query into the filter text box
			TextBoxFilter.Text += (string.IsNullOrEmpty(TextBoxFilter.Text) ? string.Empty : " ") + (((MenuItem)sender).Name == "menuInclude" ? "+" : "-") + "\"" + (string)((MenuItem)sender).Tag + "\"";
		}

		/// <summary>
		/// Returns the property from the log activity, corresponding to the column index.  Can be used to
		/// examine which data is in the column clicked on by the user
		/// </summary>
		///
		/// <param name="column_index">Zero-based index of the column.</param>
		/// <param name="activity">    The activity.</param>
		///
		/// <returns>The selected property.</returns>
		private string _GetSelectedProperty(int column_index, LogActivity activity)
		{
			string dataClicked = String.Empty;
			// you get what you see behavior -- even though in the db the column names are different, cater to the user, so that
			// we pretend the column is with type we clicked on
			if (column_index == 0)
			{
				dataClicked = activity.ActivityType;
			}
			if (column_index == 1)
			{
				// Formatted with the current culture, which is the same culture DateTime.TryParse
				// uses in _SetSelectedProperty.
				dataClicked = activity.ActivityTime.ToString();
			}
			if (column_index == 2)
			{
				dataClicked = activity.ClassName;
			}
			if (column_index == 3)
			{
				dataClicked = activity.ActivityKey;
			}
			if (column_index == 4)
			{
				dataClicked = activity.ActivityMessage;
			}

			return dataClicked;
		}

		/// <summary>Sets the selected property, only works for a data grid view with 5 columns</summary>
		///
		/// <param name="column_index">Zero-based index of the column.</param>
		/// <param name="data">	       The data.</param>
		///
		/// <returns>A LogActivity object representing the log activity with the correct column field set from the data</returns>
		private LogActivity _SetSelectedProperty(int column_index, string data)
		{
			DateTime dt;
			// Every field except the one for column_index stays empty or default. An index outside
			// 0 to 4 returns an all-empty object.
			LogActivity prop = new LogActivity(String.Empty, new DateTime(), String.Empty, String.Empty, String.Empty);
			if (column_index == 0)
			{
				prop.ActivityType = data;
			}
			if (column_index == 1)
			{
				// Text that does not parse leaves ActivityTime at its default value.
				if (DateTime.TryParse(data, out dt))
				{
					prop.ActivityTime = dt;
				}
			}
			if (column_index == 2)
			{
				prop.ClassName = data;
			}
			if (column_index == 3)
			{
				prop.ActivityKey = data;
			}
			if (column_index == 4)
			{
				prop.ActivityMessage = data;
			}

			return prop;
		}

		/// <summary>Clears the filters</summary>
		private void _DoClearFilters()
		{
		}

		/// <summary>Event handler. Called by clear_menu_item for click events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Routed event information.</param>
		private void clear_menu_item_Click(object sender, RoutedEventArgs e)
		{
			// reset the filters 
			_DoClearFilters();
		}

		/// <summary>Event handler. Called by copy_menu_item for click events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Routed event information.</param>
		private void copy_menu_item_Click(object sender, RoutedEventArgs e)
		{
			if (DataGridLogTable.SelectedCells.Count > 0)
			{
				// we store the selection as a dictionary, which can be easily sorted into a format that includes new lines, etc
				Dictionary<KeyValuePair<int, int>, string> selection_map = new Dictionary<KeyValuePair<int, int>, string>();
				for (int i = 0; i < DataGridLogTable.SelectedCells.Count; i++)
				{
					var contentControl = DataGridLogTable.SelectedCells[i].Column.GetCellContent(DataGridLogTable.SelectedCells[i].Item);
					// GetCellContent returns null for cells that have not been generated, such as
					// rows scrolled out of view, so those cells are not copied.
					if (contentControl != null)
					{
						int row = GetRowIndex((DataGridCell)contentControl.Parent);
						var key = new KeyValuePair<int, int>(row, DataGridLogTable.SelectedCells[i].Column.DisplayIndex);
						selection_map[key] = _GetSelectedProperty(DataGridLogTable.SelectedCells[i].Column.DisplayIndex, (LogActivity)DataGridLogTable.SelectedCells[i].Item);
					}
				}

				if (selection_map.Count > 0)
				{
					// now form the data we will copy to the clipboard
					string cbData = String.Empty;

					// Each row with at least one selected cell becomes one line, with cells joined
					// by "|". For example, selecting Type and Key in rows 0 and 2 gives two lines:
					// "typeA|keyA" and "typeC|keyC".
					for (int row = 0; row < DataGridLogTable.Items.Count; row++)
					{
						bool any_include = false;
						for (int column = 0; column < DataGridLogTable.Columns.Count; column++)
						{
							var key = new KeyValuePair<int, int>(row, column);
							if (selection_map.ContainsKey(key))
							{
								// separate by pipes
								if (any_include)
								{
									cbData += "|";
								}

								cbData += selection_map[key];
								any_include = true;
							}
						}

						if (any_include)
						{
							// new line if we found at least one column to print on this line
							cbData += System.Environment.NewLine;
						}
					}

					// copy data to the clipboard
					if (!String.IsNullOrWhiteSpace(cbData))
					{
						System.Windows.Clipboard.SetDataObject(cbData);
					}
				}
			}
		}

		/// <summary>Gets the row index.</summary>
		///
		/// <param name="dataGridCell">Data grid cell.</param>
		///
		/// <returns>The row index.</returns>
		private int GetRowIndex(DataGridCell dataGridCell)
		{
			// DataGridCell does not expose its row item publicly, so the non-public RowDataItem is
			// read by reflection. Its position in Items is the row index, or -1 if it is not
			// found.
			PropertyInfo propertyInfo = dataGridCell.GetType().GetProperty("RowDataItem", BindingFlags.NonPublic | BindingFlags.Instance);

			int _rowIndex = DataGridLogTable.Items.IndexOf(propertyInfo.GetValue(dataGridCell, null));
			return _rowIndex;
		}

		/// <summary>Event handler. Called by ButtonFind for click events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Routed event information.</param>
		private void ButtonFind_Click(object sender, RoutedEventArgs e)
		{
			// find between quotes in the filter text, quoted strings will be returned as a separate filter
			string filterText = TextBoxFilter.Text;
			// Matches a double-quoted phrase. m.Value keeps the quotes, which is what Replace must
			// find in the text.
			Regex regEx = new Regex("\"([^\"]*)\"");
			var mc = regEx.Matches(filterText);
			List<string> quoted_tokens = new List<string>();

			foreach (Match m in mc)
			{
				quoted_tokens.Add(m.Value);
			}

			// replace double quotes with 0-based index value
			string changedText = filterText;
			Dictionary<string, string> replacements_map = new Dictionary<string, string>();
			for (int i = 0; i < quoted_tokens.Count; i++)
			{
				// Each quoted phrase becomes a placeholder such as "[0]" so the space split below
				// keeps it whole. For example, -"disk full" error becomes "-[0] error", then the
				// terms "-[0]" and "error", giving exclude "disk full" and include "error".
				var replaced_text = "[" + i.ToString() + "]";
				changedText = changedText.Replace(quoted_tokens[i], replaced_text);
				replacements_map[replaced_text] = quoted_tokens[i];
			}

			// split by spaces, if we have doublequotes, splits won't occur here
			string[] terms = changedText.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
			// The filter is rebuilt on every Find. A key exists only when at least one term of
			// that kind was typed, so empty text leaves the dictionary empty.
			_search.Filter = new Dictionary<bool, List<string>>();

			// build the search criteria
			for (int i = 0; i < terms.Length; i++)
			{
				// do not include
				if (terms[i].StartsWith("-"))
				{
					if (!_search.Filter.ContainsKey(false))
					{
						_search.Filter[false] = new List<string>();
					}
					_search.Filter[false].Add(terms[i].Substring(1));
				}
				else
				{
					// include group
					if (!_search.Filter.ContainsKey(true))
					{
						_search.Filter[true] = new List<string>();
					}

					// explicit inclusion with +
					if (terms[i].StartsWith("+"))
					{
						_search.Filter[true].Add(terms[i].Substring(1));
					}
					else
					{
						// implied inclusion
						_search.Filter[true].Add(terms[i]);
					}

				}
			}

			// update search strings with their substituted values (if applicable)
			for (int i = 0; i < 2; i++)
			{
				bool key = (i == 0) ? false : true;
				if (_search.Filter.Keys.Contains(key))
				{
					for (int j = 0; j < _search.Filter[key].Count; j++)
					{
						foreach (string search in replacements_map.Keys)
						{
							if (_search.Filter[key][j].Contains(search))
							{
								_search.Filter[key][j] = _search.Filter[key][j].Replace(search, replacements_map[search]);
								// Quotes are dropped only after the phrase is restored, so the
								// stored term holds the bare phrase.
								_search.Filter[key][j] = _search.Filter[key][j].Replace("\"", String.Empty);
							}
						}
					}
				}
			}

			_search.SelectedColumn = (string)ComboFilterOptions.SelectedItem;
			_search.StartDate = _GetStartDate();
			_search.EndDate = _GetEndDate();
			// Page is a row offset, not a page number, and it restarts at the first row because
			// the criteria have changed.
			_search.Page = 0;

			// The "ASC" or "DESC" text of the selected item is passed to the reader as is.
			_search.OrderDirection = (string)((ComboBoxItem)comboSort.SelectedItem).Content;
			// Every comboPage entry holds its size as string content, including the custom entry
			// added on load. A non-numeric entry would make Convert throw.
			_search.PageSize = Convert.ToInt32((string)((ComboBoxItem)comboPage.SelectedItem).Content);
			_search.CustomQuery = this.AlwaysAppendSQLQuery;

			// populate the grid
			int nRows = _GetData();

			// Paging is allowed again now that _search matches what the grid shows.
			_EnablePrevNextButtons(true);
		}

		/// <summary>
		/// Enables the previous/next buttons.  Used to set this on until the search criteria has been updated
		/// </summary>
		///
		/// <param name="enable">true to enable, false to disable.</param>
		private void _EnablePrevNextButtons(bool enable)
		{
			ButtonNext.IsEnabled = enable;
			ButtonPrevious.IsEnabled = enable;
		}

		/// <summary>
		/// Event handler. Called by start datepicker for selected date changed events
		/// </summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Routed event information.</param>
		private void StartDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			// Previous and Next page with the criteria stored by the last Find. They are disabled
			// as soon as any search control changes, so paging never mixes old criteria with new
			// input.
			_EnablePrevNextButtons(false);
		}

		/// <summary>Event handler. Called by StartTimePicker for mouse down events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Mouse button event information.</param>
		private void StartTimePicker_MouseDown(object sender, MouseButtonEventArgs e)
		{
			_EnablePrevNextButtons(false);
		}

		/// <summary>Event handler. Called by TextBoxFilter for text changed events.</summary>
		///
		/// <param name="sender">Source of the event.</param>
		/// <param name="e">Text changed event information.</param>
		private void TextBoxFilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			_EnablePrevNextButtons(false);
		}
	}
}
