/*
 * Shows parsed log activities in a data grid, picked from a folder tree, and lets the user narrow
 * them with stacked text filters. Selecting a tree node reads and parses the chosen files through
 * LogFolderStructureReaderUIHelper, keeps an unfiltered copy in _activity_original, and binds a
 * filtered working copy, _activity, to the grid. Each filter, from the context menu, combo box or
 * search box, is stored in _filters and narrows the current working copy further. Clearing
 * rebuilds the working copy from the unfiltered one. LogFolderStructureReaderUIHelper and the
 * public settings must be set before the window loads.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic;
using ValriRen.Utilities;


namespace ValriRen.NVR
{
	
	public partial class WindowLogViewer : Window
	{
		/// <summary>
		/// Carries the files picked in the tree and receives the activities parsed from them; both
		/// lists are created empty and owned by the instance.
		/// </summary>
		public class LogFileContentsActivityRequestedArgs : EventArgs
		{
			/// <summary>
			/// To set the file contents
			/// </summary>
			/// <param name="file_item">A single file info object</param>
			public LogFileContentsActivityRequestedArgs( LogReader.FileItem file_item)
			{
				FileItems = new List<LogReader.FileItem>();
				this.FileItems.Add( file_item);
				this.Activities = new List<LoggingBase.LogActivity>();
			}
			/// <summary>
			/// To set the file contents
			/// </summary>
			/// <param name="file_item">file info containing only the files</param>
			public LogFileContentsActivityRequestedArgs( List<LogReader.FileItem> file_item)
			{
				// The given list's items are copied into a new list, so later changes to the
				// caller's list do not affect FileItems.
				FileItems = new List<LogReader.FileItem>();
				this.FileItems.AddRange( file_item);
				this.Activities = new List<LoggingBase.LogActivity>();
			}

			public List<LogReader.FileItem> FileItems { get; set; }
			public List<LoggingBase.LogActivity> Activities { get; set; }
		}


		/// <summary>
		/// Root folders shown in the tree; the Loaded handler appends to whatever the caller
		/// already put here.
		/// </summary>
		public List<LogReader.FolderInfo> LogFolders { get; set; }
		/// <summary>
		/// Maps a grid column index to header text; indexes at or beyond the column count are
		/// skipped on load.
		/// </summary>
		public Dictionary<int ,string> ColumnHeaders { get; set; }
		public List<int> HiddenColumns { get; set; }
		public bool GetDebugLogFolders { get; set; }
		public bool GetApplicationLogFolders { get; set; }
		public bool AllowSubFolderQuery { get; set; }
		public LogReader.ILogFolderStructureReader LogFolderStructureReaderUIHelper { get; set; }
		/// <summary>
		/// Working copy bound to the grid; filtering replaces it with a new narrowed collection
		/// rather than editing it.
		/// </summary>
		private ObservableCollection<LoggingBase.LogActivity> _activity { get; set; }
		/// <summary>
		/// Unfiltered rows of the current selection; clearing filters rebuilds the working copy
		/// from this.
		/// </summary>
		private ObservableCollection<LoggingBase.LogActivity> _activity_original { get; set; }
		/// <summary>
		/// Filters in the order applied; they are reapplied in the same order whenever a new tree
		/// node is loaded, so they persist across selections.
		/// </summary>
		List<FilterItem> _filters { get; set; }



		public WindowLogViewer()
		{
			_activity = new ObservableCollection<LoggingBase.LogActivity>();
			_activity_original = new ObservableCollection<LoggingBase.LogActivity>();
			_filters = new List<FilterItem>();

			InitializeComponent();
			
			this.ColumnHeaders = new Dictionary<int, string>();
			this.HiddenColumns = new List<int>(0);
			this.LogFolders = new List<LogReader.FolderInfo>();
			this.AllowSubFolderQuery = false;
			this.GetDebugLogFolders = false;
			this.GetApplicationLogFolders = true;
			this.Loaded += MainWindow_Loaded;
		}

		/// <summary>
		/// Runs once the window loads, so the public properties set after construction are already
		/// in place; the reader helper is dereferenced when either folder flag is true.
		/// </summary>
		void MainWindow_Loaded( object sender, RoutedEventArgs e)
		{
			if (this.GetDebugLogFolders) {
				this.LogFolders.AddRange(LogFolderStructureReaderUIHelper.GetDebugLogFolderInfo());
			}
			if (this.GetApplicationLogFolders) {
				this.LogFolders.AddRange( LogFolderStructureReaderUIHelper.GetApplicationLogFolderInfo());
			}
			foreach( int key in ColumnHeaders.Keys) {
				if( key < DataGridLogTable.Columns.Count) {
					DataGridLogTable.Columns[key].Header = ColumnHeaders[key];
				}
			}
			foreach( int col in HiddenColumns) {
				if( col < DataGridLogTable.Columns.Count) {
					DataGridLogTable.Columns[col].Visibility = Visibility.Hidden;
				}
			}

			// Binds the still-empty working copy so the grid has a source before any node is
			// selected.
			DataGridLogTable.DataContext = _activity;

			treeView1.Items.Clear();
			_BuildFolderTree( treeView1, this.LogFolders);

			treeView1.SelectedItemChanged += treeView1_SelectedItemChanged;

			//events for context menu
			DataGridLogTable.SelectedCellsChanged += DataGridLogTable_SelectedCellsChanged;

			LabelTotalFiltersApplied.Text = "Filters Applied : " + _filters.Count.ToString();
		}
		/// <summary>
		/// Rebuilds the combo box and context menu for the current cell each time the selection
		/// changes, offering hide and show filters on that cell's value.
		/// </summary>
		void DataGridLogTable_SelectedCellsChanged( object sender, SelectedCellsChangedEventArgs e)
		{
			LoggingBase.LogActivity selected_single_activity = null;
			int current_cell_column_number = -1;
			string current_cell_column_name = string.Empty;

			if (DataGridLogTable.SelectedCells.Count > 0) {
				// The current cell supplies the row item, its column's display index and its
				// header, which is cast to string and used in the menu text.
				selected_single_activity = (LoggingBase.LogActivity)DataGridLogTable.CurrentCell.Item;
				current_cell_column_number = DataGridLogTable.CurrentCell.Column.DisplayIndex;
				current_cell_column_name = (string)DataGridLogTable.CurrentCell.Column.Header;
			}

			if (selected_single_activity != null) {
				//set context menu item

				string selected_property_as_string = _GetSelectedProperty( current_cell_column_number, selected_single_activity);
				//construct context menu
				ComboFilterOptions.Items.Clear();
				DataGridContextMenu.Items.Clear();

				// Each option gets its own probe activity from _SetSelectedProperty, because
				// _ContainsInAny rewrites its probe in place and must not change the others.
				ComboFilterOptions.Items.Add( new FilterItem(
					"Hide all rows with " + selected_property_as_string + " in the " + current_cell_column_name + " column"
					, FilterType.ExcludeAllInSpecific
					, _SetSelectedProperty( current_cell_column_number, selected_property_as_string)));
				ComboFilterOptions.Items.Add( new FilterItem(
					"Hide all rows with " + selected_property_as_string + " in any column"
					, FilterType.ExcludeAllInAny 
					, _SetSelectedProperty( current_cell_column_number, selected_property_as_string)));
				ComboFilterOptions.Items.Add( new FilterItem(
					"Show only rows with " + selected_property_as_string + " in the " + current_cell_column_name + " column"
					, FilterType.IncludeAllInSpecific 
					, _SetSelectedProperty( current_cell_column_number, selected_property_as_string)));
				ComboFilterOptions.Items.Add( new FilterItem(
					"Show only rows with " + selected_property_as_string + " in any column"
					, FilterType.IncludeAllInAny
					, _SetSelectedProperty( current_cell_column_number, selected_property_as_string)));

				//create the menu options
				foreach (FilterItem item in ComboFilterOptions.Items) {
					MenuItem menu_item = new MenuItem();
					menu_item.Header = item;
					DataGridContextMenu.Items.Add( menu_item);
					menu_item.Click += menu_item_Click;
				}

				MenuItem menu_item_clear = new MenuItem();
				menu_item_clear.Header = "Show All";
				DataGridContextMenu.Items.Add( menu_item_clear);
				menu_item_clear.Click += clear_menu_item_Click;

				MenuItem menu_item_copy = new MenuItem();
				menu_item_copy.Header = "Copy Selection";
				DataGridContextMenu.Items.Add( menu_item_copy);
				menu_item_copy.Click += copy_menu_item_Click;


			}
		}

		/// <summary>
		/// Copies selected cells as text: one line per row holding selected cells, cells joined by
		/// "|". For example, cells at (row 0, column 1) "A", (0, 3) "B" and (2, 1) "C" give "A|B",
		/// newline, "C", newline.
		/// </summary>
		void copy_menu_item_Click( object sender, RoutedEventArgs e)
		{
			if (DataGridLogTable.SelectedCells.Count > 0) {
				Dictionary<KeyValuePair<int, int>, string> table_elements = new Dictionary<KeyValuePair<int, int>, string>();
				for (int i = 0 ; i < DataGridLogTable.SelectedCells.Count ; i++) {
					FrameworkElement fe = DataGridLogTable.SelectedCells[i].Column.GetCellContent( DataGridLogTable.SelectedCells[i].Item);
					// Cells whose content element is null cannot give a row index and are left out
					// of the copy.
					if (fe != null) {
						int row_index = GetRowIndex(( DataGridCell)fe.Parent);
						KeyValuePair<int, int> element_address = new KeyValuePair<int, int>(
							row_index
							, DataGridLogTable.SelectedCells[i].Column.DisplayIndex);
						table_elements[element_address] = _GetSelectedProperty( DataGridLogTable.SelectedCells[i].Column.DisplayIndex,
							( LoggingBase.LogActivity)DataGridLogTable.SelectedCells[i].Item);
					}
				}
				if (table_elements.Count > 0) {
					//create string and copy
					string data_text = String.Empty;
					// Walks every row and column in grid order, so output follows the grid layout,
					// not the order in which cells were selected.
					for( int row_number = 0 ; row_number < DataGridLogTable.Items.Count; row_number++) {
                        bool is_row_text_added = false;
                        for ( int column_number = 0 ; column_number < DataGridLogTable.Columns.Count ; column_number++) {
							KeyValuePair<int, int> key = new KeyValuePair<int, int>( row_number, column_number);
							if( table_elements.ContainsKey( key)) {
                                if( is_row_text_added) { data_text += "|";}
								data_text += table_elements[key];
                                is_row_text_added = true;
							}
						}
                        if( is_row_text_added) { data_text += Environment.NewLine; }
					}
					if ( !string.IsNullOrWhiteSpace( data_text)) {
						Clipboard.SetDataObject( data_text);
                    }
				}
			}
		}

		/// <summary>
		/// Reads the cell's non-public RowDataItem by reflection and looks it up in the grid items;
		/// IndexOf gives -1 when the item is not found.
		/// </summary>
		private int GetRowIndex( DataGridCell dataGridCell)
		{
			//http://stackoverflow.com/questions/3380095/wpf-get-row-number-by-cell-in-datagrid
			System.Reflection.PropertyInfo propertyInfo = dataGridCell.GetType().GetProperty( "RowDataItem", 
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			int row_number = DataGridLogTable.Items.IndexOf( propertyInfo.GetValue( dataGridCell, null));
			return row_number;
		}
		/// <summary>
		/// Climbs the visual tree recursively until a parent is a DataGrid, throwing once a node
		/// with no parent is reached first.
		/// </summary>
		public static DataGrid GetDataGridFromChild( DependencyObject dataGridPart)
		{
			if (VisualTreeHelper.GetParent(dataGridPart) == null) {
				throw new NullReferenceException("Control is null.");
			}
			DataGrid datagrid;
			if (VisualTreeHelper.GetParent( dataGridPart) is DataGrid) {
				datagrid = (DataGrid)VisualTreeHelper.GetParent(dataGridPart);
			}
			else {
				datagrid = GetDataGridFromChild(VisualTreeHelper.GetParent(dataGridPart));
			}
			return datagrid;
		}

		void clear_menu_item_Click( object sender, RoutedEventArgs e)
		{
			_DoClearFilters();
		}
		void menu_item_Click( object sender, RoutedEventArgs e)
		{
			FilterItem selected_filter = (FilterItem)((MenuItem)sender).Header;
			_DoFiltering( selected_filter);
		}



		/// <summary>
		/// Maps a display index to a field as text: 0 type, 1 time, 2 class name, 3 key, 4 message;
		/// any other index gives an empty string.
		/// </summary>
		private string _GetSelectedProperty( int column_index, LoggingBase.LogActivity activity)
		{
			string return_type = string.Empty;
			if (column_index == 0)
				return_type = activity.ActivityType;
			if (column_index == 1)
				return_type = activity.ActivityTime.ToString();
			if (column_index == 2)
				return_type = activity.ClassName;
			if (column_index == 3)
				return_type = activity.ActivityKey;
			if (column_index == 4)
				return_type = activity.ActivityMessage;

			return return_type;
		}
		/// <summary>
		/// Builds a probe activity with only the given column's field set. Unset strings stay empty
		/// and an unparsable time stays at the default DateTime, which the matching methods treat
		/// as not set.
		/// </summary>
		private LoggingBase.LogActivity _SetSelectedProperty( int column_index, string data)
		{
			LoggingBase.LogActivity activity = new LoggingBase.LogActivity(string.Empty, new DateTime(), string.Empty, string.Empty, string.Empty);
			if (column_index == 0)
				activity.ActivityType = data;
			if( column_index == 1) {
				DateTime time;
				if( DateTime.TryParse( data, out time)) {
					activity.ActivityTime = time;
				}
			}
			if (column_index == 2)
				activity.ClassName = data;
			if (column_index == 3)
				activity.ActivityKey = data;
			if (column_index == 4)
				activity.ActivityMessage = data;

			return activity;
		}

		/// <summary>
		/// Returns a new collection and leaves the input untouched; each case keeps rows where the
		/// match test is true for include or false for exclude.
		/// </summary>
		private ObservableCollection<LoggingBase.LogActivity> _ApplyFilter( ObservableCollection<LoggingBase.LogActivity> activity, LoggingBase.LogActivity filter, FilterType filtertype)
		{
			ObservableCollection<LoggingBase.LogActivity> filtered_activity = new ObservableCollection<LoggingBase.LogActivity>();

			switch (filtertype)
			{
			case FilterType.ExcludeAllInSpecific:
				foreach (LoggingBase.LogActivity act in activity) {
					if (!_ContainsInSpecific( act, filter)) {
						filtered_activity.Add( act);
					}
				}
				break;
			case FilterType.IncludeAllInSpecific:
				foreach (LoggingBase.LogActivity act in activity) {
					if (_ContainsInSpecific( act, filter)) {
						filtered_activity.Add( act);
					}
				}
				break;
			case FilterType.ExcludeAllInAny:
				foreach (LoggingBase.LogActivity act in activity)
				{
					if (!_ContainsInAny( act, filter)) {
						filtered_activity.Add( act);
					}
				}
				break;
			case FilterType.IncludeAllInAny:
				foreach (LoggingBase.LogActivity act in activity)
				{
					if (_ContainsInAny( act, filter)) {
						filtered_activity.Add( act);
					}
				}
				break;
			}
			return filtered_activity;
		}
		/// <summary>
		/// True when any set field of the probe is found, case-insensitively, inside the same field
		/// of the row; fields are checked key, message, type, class name, then time, stopping at
		/// the first match.
		/// </summary>
		private bool _ContainsInSpecific( LoggingBase.LogActivity activity, LoggingBase.LogActivity filter)
		{
			bool is_filter_found = false;

			if (!string.IsNullOrWhiteSpace(filter.ActivityKey)) {
				is_filter_found = activity.ActivityKey.ToLower().Contains(filter.ActivityKey.ToLower());
			}
			if (!is_filter_found) {
				if (!string.IsNullOrWhiteSpace(filter.ActivityMessage)) {
					is_filter_found = activity.ActivityMessage.ToLower().Contains(filter.ActivityMessage.ToLower());
				}
			}
			if (!is_filter_found) {
				if (!string.IsNullOrWhiteSpace(filter.ActivityType)) {
					is_filter_found = activity.ActivityType.ToLower().Contains(filter.ActivityType.ToLower());
				}
			}
			if (!is_filter_found) {
				if (!string.IsNullOrWhiteSpace(filter.ClassName)) {
					is_filter_found = activity.ClassName.ToLower().Contains(filter.ClassName.ToLower());
				}
			}
			// Time is compared as the substring of its string form and skipped when the probe
			// holds the default DateTime.
			if (!is_filter_found) {
				//dateandtime
				if (filter.ActivityTime.ToString() != new DateTime().ToString())
				{
					is_filter_found = activity.ActivityTime.ToString().Contains(filter.ActivityTime.ToString());
				}
			}

			return is_filter_found;
		}
		/// <summary>
		/// Picks the first non-blank probe field in the order key, message, type, class name, time,
		/// and spreads it over all fields so _ContainsInSpecific matches it in any column. A search
		/// for "error" becomes "error" in all four text fields, so a row matches if any of them
		/// contains it in any case.
		/// </summary>
		private bool _ContainsInAny( LoggingBase.LogActivity activity, LoggingBase.LogActivity filter)
		{
			bool is_filter_found = false;
			string filter_to_use = string.Empty;
			if (!string.IsNullOrWhiteSpace(filter.ActivityKey)) {
				filter_to_use = filter.ActivityKey;
			}
			if (string.IsNullOrEmpty(filter_to_use)) {
				if (!string.IsNullOrWhiteSpace(filter.ActivityMessage))
					filter_to_use = filter.ActivityMessage;
			}
			if (string.IsNullOrEmpty(filter_to_use)) {
				if (!string.IsNullOrWhiteSpace(filter.ActivityType)) {
					filter_to_use = filter.ActivityType;
				}
			}
			if (string.IsNullOrEmpty(filter_to_use)) {
				if (!string.IsNullOrWhiteSpace(filter.ClassName)) {
					filter_to_use = filter.ClassName;
				}
			}
			if (string.IsNullOrEmpty(filter_to_use)) {
				//dateandtime
				if (filter.ActivityTime.ToString() != new DateTime().ToString())
				{
					filter_to_use = filter.ActivityTime.ToString();
				}
			}
			if (!string.IsNullOrEmpty(filter_to_use)) {
				//all must be same type of value
				//applicable to filter ONLY in specific any filters
				filter.ActivityKey = filter_to_use;
				filter.ActivityMessage = filter_to_use;
				filter.ActivityType = filter_to_use;
				filter.ClassName = filter_to_use;
				DateTime time;
				if( DateTime.TryParse( filter_to_use, out time)) {
					filter.ActivityTime = time;
				}
				is_filter_found = _ContainsInSpecific( activity, filter);
			}

			return is_filter_found;
		}

		/// <summary>
		/// A file node loads that file; a folder node loads every file below it only when
		/// AllowSubFolderQuery is true; otherwise the file list is empty.
		/// </summary>
		void treeView1_SelectedItemChanged( object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			//if single file, show that file
			//else show all file for sub-folder
			LogFileContentsActivityRequestedArgs activity =
				new LogFileContentsActivityRequestedArgs(new List<LogReader.FileItem>());

			if (treeView1.SelectedItem is LogReader.FileItem) {
				// The bound collection is emptied here, so the grid is blank even when the chosen
				// file yields no activities.
				this._activity.Clear();
				activity = new LogFileContentsActivityRequestedArgs(
					(LogReader.FileItem)treeView1.SelectedItem);
			}
			else if (treeView1.SelectedItem is TreeViewItem && this.AllowSubFolderQuery) {
				LogReader.FolderInfo folder = ((TreeViewItem)treeView1.SelectedItem).Tag as LogReader.FolderInfo;
				List<LogReader.FileItem> all_files = GetAll(folder);
				activity = new LogFileContentsActivityRequestedArgs(all_files);
			}

			// Reads even when no files were chosen; the grid is rebuilt only when some activities
			// come back.
			activity.Activities.AddRange(LogFolderStructureReaderUIHelper.ReadParseLogFile(
				activity.FileItems));

			if (activity.Activities.Count > 0) {
				// Unbinds before swapping in new collections so the grid is rebound once the rows
				// and filters are in place.
				DataGridLogTable.DataContext = null;
				_activity = new ObservableCollection<LoggingBase.LogActivity>();
				_activity_original = new ObservableCollection<LoggingBase.LogActivity>();

				LoggingBase.LogActivity first_activity = null;
				for (int i = 0 ; i < activity.Activities.Count ; i++) {
					if (first_activity == null) {
						first_activity = activity.Activities[i];
					}
					lock (_activity) {
						this._activity.Add(activity.Activities[i]);
						this._activity_original.Add(activity.Activities[i]);
					}
				}

				// Reapplies every stored filter in order, each narrowing the result of the
				// previous one.
				foreach (FilterItem selected_filter in _filters) {
					_activity = _ApplyFilter( _activity, selected_filter.Activity, selected_filter.TypeOfFiltering);
				}

				if (first_activity != null) {
					if (treeView1.SelectedItem is LogReader.FileItem) {
						//get date from filename since its only a single file selected
						int time_hour = ((LogReader.FileItem)treeView1.SelectedItem).DateTimeNumber;
						// A file number of -1 is replaced by 0 before it is passed on.
						if( time_hour == -1) { time_hour = 0; }
						TextBlockSelectedTime.Text = "Selected Time : " + (
							ValriRen.Utilities.DateAndTime.DateTimeTime( first_activity.ActivityTime, first_activity.ActivityTime.Hour, time_hour)
						).ToString();
					}
					if (treeView1.SelectedItem is TreeViewItem) {
						//get date as branch
						DateTime selected_time = _GenerateDateFromBranch((TreeViewItem)(treeView1.SelectedItem));
						// A branch that yields the default DateTime has no date parts, so the
						// label shows "All".
						if (selected_time.ToString() != new DateTime().ToString()) {
							TextBlockSelectedTime.Text = "Selected Time : " + selected_time.ToString();
						}
						else {
							TextBlockSelectedTime.Text = "Selected Time : All";
						}
					}
					// Counts rows after filtering, so the figure matches what the grid shows.
					TextBlockSelectedTime.Text += ", Activity Count : " + _activity.Count.ToString(); //for user
				} else {
					TextBlockSelectedTime.Text = "Selected Time : All";
				}
				//must set after so can set column header 'Header' on auto generated one
				DataGridLogTable.DataContext = _activity;
				this._SortDataGrid(this.DataGridLogTable, "ActivityTime", ListSortDirection.Descending);
			}
		}
		
		/// <summary>
		/// Recurses to the parent first, so the date is built from the root down and each folder
		/// replaces one part. Starting from DateTime.MinValue, a Month folder numbered 3 under a
		/// Year folder sets the year, then month 3, with every other part still at its minimum.
		/// </summary>
		private DateTime _GenerateDateFromBranch( TreeViewItem treeviewitem)
		{
			DateTime date = new DateTime();

			if (treeviewitem.Tag is LogReader.FolderInfo) {
				ItemsControl parentItem = ItemsControl.ItemsControlFromItemContainer( treeviewitem);
				if (null != parentItem && (parentItem is TreeViewItem)) {
					date = _GenerateDateFromBranch( (TreeViewItem)parentItem);
				}
				LogReader.DatePart date_part = ((LogReader.FolderInfo)treeviewitem.Tag).DateTimePart;
				int date_number = ((LogReader.FolderInfo)treeviewitem.Tag).DateTimeNumber;
				date = _BuildDate( date, date_part, date_number);
			}
			return date;
		}

		/// <summary>
		/// Replaces one part and keeps the rest; the DateTime constructor throws
		/// ArgumentOutOfRangeException for a number out of range for that part, such as a day past
		/// the end of the month. Millisecond and unknown parts leave the date unchanged.
		/// </summary>
		private DateTime _BuildDate( DateTime date, LogReader.DatePart date_part, int date_number)
		{
			switch (date_part)
			{
			case LogReader.DatePart.Year:
				date = new DateTime(date_number, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
				break;
			case LogReader.DatePart.Month:
				date = new DateTime(date.Year, date_number, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);
				break;
			case LogReader.DatePart.Day:
				date = new DateTime(date.Year, date.Month, date_number, date.Hour, date.Minute, date.Second, date.Millisecond);
				break;
			case LogReader.DatePart.Hour:
				date = new DateTime(date.Year, date.Month, date.Day, date_number, date.Minute, date.Second, date.Millisecond);
				break;
			case LogReader.DatePart.Minute:
				date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date_number, date.Second, date.Millisecond);
				break;
			case LogReader.DatePart.Seconds:
				date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date_number, date.Millisecond);
				break;
			case LogReader.DatePart.Milliseconds:
				break;
			case LogReader.DatePart.Unknown:
				break;
			default:
				break;
			}
			return date;

		}
		
		/// <summary>
		/// Depth first: a folder's own files come before those of its subfolders.
		/// </summary>
		private List<LogReader.FileItem> GetAll( LogReader.FolderInfo folder_info)
		{
			List<LogReader.FileItem> all_files = new List<LogReader.FileItem>();

			all_files.AddRange(folder_info.GetFiles());
			List<LogReader.FolderInfo> sub_folders = folder_info.GetFolders();
			foreach (LogReader.FolderInfo item in sub_folders) {
				all_files.AddRange(GetAll(item));
			}

			return all_files;
		}

		private void _BuildFolderTree( TreeView treeView, List<LogReader.FolderInfo> folder_nodes)
		{
			foreach (LogReader.FolderInfo node in folder_nodes)
			{
				TreeViewItem tree_node = CreateTreeViewFromFolderInfo(node);
				treeView.Items.Add( tree_node);
			}
			// Sorting by Header orders only the top-level nodes, alphabetically by the folder
			// text.
			treeView.Items.SortDescriptions.Clear();
			treeView.Items.SortDescriptions.Add( new SortDescription( "Header", ListSortDirection.Ascending));
		}

		/// <summary>
		/// Folders become TreeViewItems tagged with their FolderInfo, while files are added as raw
		/// FileItem objects; the selection handler tells the two apart by type.
		/// </summary>
		private static TreeViewItem CreateTreeViewFromFolderInfo( LogReader.FolderInfo directoryInfo)
		{
			TreeViewItem item = new TreeViewItem { Header = directoryInfo.ToString() };
			item.Tag = directoryInfo;

			foreach (LogReader.FolderInfo subDirectory in directoryInfo.GetFolders())
				item.Items.Add( CreateTreeViewFromFolderInfo(subDirectory));

			foreach (LogReader.FileItem fileInfo in directoryInfo.GetFiles())
				item.Items.Add( fileInfo);
			return item;
		}

		private void ButtonApplyFilter_Click( object sender, RoutedEventArgs e)
		{
			if (ComboFilterOptions.SelectedItem != null) {
				FilterItem selected_filter = (FilterItem)ComboFilterOptions.SelectedItem;
				_DoFiltering(selected_filter);
			}

		}

		/// <summary>
		/// Narrows the current working copy rather than the original, so successive filters
		/// combine: a row must pass all of them.
		/// </summary>
		private void _DoFiltering( FilterItem filter)
		{
			_filters.Add( filter);
			DataGridLogTable.DataContext = null;

			_activity = _ApplyFilter( _activity, filter.Activity, filter.TypeOfFiltering);

			DataGridLogTable.DataContext = _activity;

			LabelTotalFiltersApplied.Text = "Filters Applied : " + _filters.Count.ToString();
		}

		private void ButtonClearFilter_Click( object sender, RoutedEventArgs e)
		{
			_DoClearFilters();
		}
		/// <summary>
		/// Copies the original into an array and builds a new working copy from it, so later
		/// filtering never changes _activity_original.
		/// </summary>
		private void _DoClearFilters()
		{
			_filters.Clear();

			LoggingBase.LogActivity[] copied_activity_original = new LoggingBase.LogActivity[_activity_original.Count];
			_activity_original.CopyTo( copied_activity_original, 0);

			this._activity = new ObservableCollection<LoggingBase.LogActivity>(copied_activity_original);
			this.DataGridLogTable.DataContext = null;
			this.DataGridLogTable.DataContext = _activity;
			
			LabelTotalFiltersApplied.Text = "Filters Applied : " + _filters.Count.ToString();
		}

		private enum FilterType
		{
			ExcludeAllInSpecific,
			ExcludeAllInAny,
			IncludeAllInSpecific,
			IncludeAllInAny
		}

		/// <summary>
		/// One filter choice: the text shown, the match mode and the probe activity whose set
		/// fields hold the value to match.
		/// </summary>
		private class FilterItem
		{
			public string DisplayText { get; set; }
			public FilterType TypeOfFiltering { get; set; }
			public LoggingBase.LogActivity Activity { get; set; }

			public FilterItem() { }
			public FilterItem( string display_text, FilterType typeof_filtering, LoggingBase.LogActivity activity)
			{
				DisplayText = display_text;
				TypeOfFiltering = typeof_filtering;
				Activity = activity;
			}

			public override string ToString()
			{
				return this.DisplayText;
			}
		}

		/// <summary>
		/// OverrideCursor applies to the whole application, so the arrow is restored on leave
		/// unless the window shows the wait cursor.
		/// </summary>
		private void GridSplitter_MouseLeave( object sender, MouseEventArgs e)
		{
			if (this.Cursor != Cursors.Wait) {
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		private void GridSplitter_MouseEnter( object sender, MouseEventArgs e)
		{
			// The splitters are told apart by their XAML names; any other name leaves the cursor
			// unchanged.
			if (((FrameworkElement)sender).Name == "HorizontalSplitter") {
				if (this.Cursor != Cursors.Wait) {
					Mouse.OverrideCursor = Cursors.SizeNS;
				}
			}
			if (((FrameworkElement)sender).Name == "VerticalSplitter") {
				if (this.Cursor != Cursors.Wait) {
					Mouse.OverrideCursor = Cursors.SizeWE;
				}
			}
		}

		/// <summary>
		/// The text goes into the column 0 probe, but the any-column mode spreads it over all
		/// fields, so the column chosen makes no difference.
		/// </summary>
		private void ButtonSearch_Click(object sender, RoutedEventArgs e) 
		{
			if (!string.IsNullOrWhiteSpace(TextBoxSearch.Text)) {
				FilterItem selected_filter = new FilterItem("Show only rows with " + TextBoxSearch.Text + " in any column"
					, FilterType.IncludeAllInAny
					, _SetSelectedProperty(0, TextBoxSearch.Text));
				_DoFiltering(selected_filter);
			}
		}

		private void ButtonSearchExclude_Click(object sender, RoutedEventArgs e) 
		{
			if (!string.IsNullOrWhiteSpace(TextBoxSearch.Text)) {
				FilterItem selected_filter = new FilterItem("Hide only rows with " + TextBoxSearch.Text + " in any column"
					, FilterType.ExcludeAllInAny
					, _SetSelectedProperty(0, TextBoxSearch.Text));
				_DoFiltering(selected_filter);
			}
		}

		private void ButtonExit_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}

		/// <summary>
		/// Sorts the datagrid against the specified property
		/// </summary>
		/// <param name="datagrid">the datagrid object</param>
		/// <param name="bound_property_name">Specify the bound property name (name specified in Binding="____" in DataGridTextColumn)</param>
		/// <param name="sort_direction">descending or ascending</param>
		private void _SortDataGrid( DataGrid datagrid, string bound_property_name, ListSortDirection sort_direction)
		{
			datagrid.Items.SortDescriptions.Clear();
			datagrid.Items.SortDescriptions.Add(new SortDescription( bound_property_name, sort_direction));

			//set the arrow too
			int column_number = -1;
			if (bound_property_name == "ActivityType") { column_number = 0; }
			if (bound_property_name == "ActivityTime") { column_number = 1; }
			if (bound_property_name == "ClassName") { column_number = 2; }
			if (bound_property_name == "ActivityKey") { column_number = 3; }
			if (bound_property_name == "ActivityMessage") { column_number = 4; }

			if (column_number > -1) {
				_ApplySortDirection( datagrid, datagrid.Columns[column_number], sort_direction);
				datagrid.Items.Refresh();
			}
		}

		/// <summary>
		/// Clears the arrow on every column before marking one; this only changes the display,
		/// since the sort itself is set through SortDescriptions.
		/// </summary>
		private void _ApplySortDirection( DataGrid datagrid, DataGridColumn column, ListSortDirection sort_direction)
		{
			foreach (var col in datagrid.Columns) {
				col.SortDirection = null;
			}
			column.SortDirection = sort_direction;
		}
		
	}
}
