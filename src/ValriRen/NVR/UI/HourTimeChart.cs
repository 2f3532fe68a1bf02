using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ValriRen.NVR.UI
{
    /// <summary>
    /// Displays an hourly time chart
    /// </summary>
    public class HourTimeChart
    {
        BlockBarGrid _tg = null;
        BlockBarGrid _tglabel = null;
        Grid _label_grid = null;
        Grid _hour_grid = null;
        ScrollViewer _scroll_viewer = null;
        Grid _main_grid = null;
        int _maximum_rows = 16;
        public int MaximumRows
        {
            get
            {
                return _maximum_rows;
            }
        }

        /// <summary>
        /// Event handler when the hour chart element is clicked
        /// </summary>
        public event BlockBarGrid.TimeGridClickedDelegate HourChartrClicked;

        /// <summary>
        /// Initializes a new instance of the <see cref="HourTimeChart"/> class.
        /// Assumes there are no online columns!
        /// </summary>
        /// <param name="grid">The grid to draw the hour time chart within.</param>
        public HourTimeChart(Grid grid, int maximum_rows)
        {
            // This is also the number of camera rows drawn. Rows at or beyond it have no blocks or
            // labels, so calls for them do nothing or return empty values.
            _maximum_rows = maximum_rows;
          
            // Define the Grids

            _main_grid = grid;
            _scroll_viewer = new ScrollViewer();
            _label_grid = new Grid();
            _hour_grid = new Grid();

            // Define the rows
            RowDefinition g_row_def_label = new RowDefinition();
            g_row_def_label.Height = GridLength.Auto;
            // Row 0 holds the hour header and row 1 the scrolling hour grid. The passed grid
            // should have no row definitions yet, since both are placed by index and
            // grid_SizeChanged resizes row 0.
            grid.RowDefinitions.Add(g_row_def_label);

            g_row_def_label = new RowDefinition();
            grid.RowDefinitions.Add(g_row_def_label);


            // Define the Graph

            grid.Children.Add(_label_grid);

            grid.Children.Add(_scroll_viewer);

            Grid.SetRow(_label_grid, 0);
            Grid.SetRow(_scroll_viewer, 1);

            // Only the hour grid scrolls; the header stays fixed above it.
            _scroll_viewer.Content = _hour_grid;

            _label_grid.HorizontalAlignment = HorizontalAlignment.Left;


            _tg = new BlockBarGrid(_hour_grid);
            _tglabel = new BlockBarGrid(_label_grid);

            // Define the style of the blocks
            _tg.Name = "Hours";
            _tglabel.Name = "HoursLabels";
            _tglabel.GridLinesStyle.Visible = false;
            _tg.GridLinesStyle.Visible = true;        
            _tg.GridLinesStyle.BackColour = Brushes.DarkGray;
            _tg.GridLinesStyle.Margin = new System.Windows.Thickness(1, 2, 1, 2);

            _tg.GridLinesStyle.HighLightSelectedRow = true;
            // Each block click moves this highlight to that camera row's label and background.
            _tg.GridLinesStyle.HighLightSelectedRowColour = System.Windows.SystemColors.HighlightBrush;


            // Define the Row Titles
            int rows = maximum_rows;

            string[] rtitles = new string[rows];

            for (int i = 0; i < rows; i++)
            {
                rtitles[i] = "Camera " + (i + 1).ToString();
            }

            _tg.RowLabelStyle.Content = rtitles;
            _tg.RowLabelStyle.ColumnSpan = 4;
            _tg.RowLabelStyle.BackColour = Brushes.DarkGray;
            _tg.RowLabelStyle.Margin = new System.Windows.Thickness(1,2,1,3);
            _tg.RowLabelStyle.ForeColour = Brushes.DarkBlue;
            
            
            // Enable the click event on the grid
            _tg.TriggerClickEvent = true;

            // Custom style
            _tg.GridLinesStyle.BackColour = Brushes.WhiteSmoke;
            // These replace the DarkGray set above. Draw applies the current styles to the
            // elements it creates, so styles must be set before it.
            _tg.RowLabelStyle.BackColour = Brushes.WhiteSmoke;

            _tg.BlockBarStyle.BackColour = Brushes.White;

            // Draw the Grid
            _tg.Draw( 24, rows);

            // Define the Hour Chart Columns
            rtitles = new string[1];
            rtitles[0]="Hour";

            _tglabel.TextbarStyle.ContentInterval = 1;
 
            // Define the Hour Chart Column Bar Content
            string[] col_content = new string[24];

            // With a step of 1 every hour gets its number. Unset entries stay null and draw as
            // blank labels.
            for (int j = 0; j < 24; j += _tglabel.TextbarStyle.ContentInterval )
            {
                col_content[j] = j.ToString();
            }

            // This is set regardless of the step above.
            col_content[23] = "23";

            _tglabel.TextbarStyle.Content = col_content;

            // Define the Grid
            _tglabel.BarType = BlockBarGrid.ElementType.TextBar;
            _tglabel.RowLabelStyle.Visible = true;
            _tglabel.RowLabelStyle.BackColour = Brushes.SlateGray;
            _tglabel.TextbarStyle.ContentBackColour = Brushes.SlateGray;

            // Define the Hour Label
            _tglabel.RowLabelStyle.Content = rtitles;
            // Both grids use a label span of 4, so each has 24 + 4 = 28 equal columns and the hour
            // numbers sit over their blocks.
            _tglabel.RowLabelStyle.ColumnSpan = 4;

            _tglabel.Draw( 24, 1);

            _label_grid.HorizontalAlignment = HorizontalAlignment.Left;

            grid.SizeChanged += new SizeChangedEventHandler(grid_SizeChanged);

            // Wire up the clicks from users
            _tg.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
            _tglabel.TimeGridClicked += new BlockBarGrid.TimeGridClickedDelegate(_tg_TimeGridClicked);
        }


        /// <summary>
        /// Hides the row.
        /// </summary>
        /// <param name="row">The row.</param>
        public void HideRow(int row)
        {
            // Only the hour grid row shrinks; the header grid is unaffected.
            _tg.HideRow(row);
        }

        /// <summary>
        /// Shows the row.
        /// </summary>
        /// <param name="row">The row.</param>
        public void ShowRow(int row)
        {
            _tg.ShowRow(row);
        }

        /// <summary>
        /// Handles the TimeGridClicked event of the _tg control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="BlockBarGrid.TimeGridEventArgs" /> instance containing the event data.</param>
        private void _tg_TimeGridClicked(object sender, BlockBarGrid.TimeGridEventArgs e)
        {
            if (this.HourChartrClicked != null)
            {
                this.HourChartrClicked(this, e);
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the grid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The header takes the hour grid's width, which is the ScrollViewer's viewport without
            // its vertical scrollbar. Both grids then split the same width into 28 columns, so the
            // hours line up. Row 0 is fixed to the header's measured height.
            _label_grid.Width = _hour_grid.ActualWidth;
            _main_grid.RowDefinitions[0].Height = new GridLength(_label_grid.ActualHeight);
        }

        /// <summary>
        /// Gets the row title.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns></returns>
        public string GetRowTitle(int row)
        {
            string title = _tg.GetRowTitle(row);
            return title;
        }

        /// <summary>
        /// Sets the row title.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="title">The title.</param>
        public void SetRowTitle(int row, string title)
        {
            _tg.SetRowTitle(row, title);
        }


        /// <summary>
        /// Sets the row title tool tip.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="wpf_content">Content of the WPF.</param>
        public void SetRowTitleToolTip(int row, object wpf_content)
        {
            _tg.SetRowTitleToolTip(row, wpf_content);
        }

        /// <summary>
        /// Sets the hour tool tip.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="hour">The hour.</param>
        /// <param name="wpf_content">Content of the WPF.</param>
        public void SetHourToolTip(int row, int hour, object wpf_content)
        {
            // BlockBarGrid takes the column first, so hour and row swap places here.
            _tg.SetBlockToolTip(hour, row, wpf_content);
        }

        /// <summary>
        /// Gets the size of the interal hour chart element
        /// </summary>
        /// <returns>
        /// The width of the hour chart control
        /// </returns>
        public double GetInteralGridWidth()
        {
            double w = _hour_grid.ActualWidth;
            return w;
        }

        /// <summary>
        /// Enables the hour.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="hour">The hour.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        public void EnableHour(int row, int hour, bool enable)
        {
            // The argument order swaps here too; hour is the column.
            _tg.EnableBlock(hour, row, enable);
        }

        /// <summary>
        /// Selects the hour.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="row">The row.</param>
        /// <param name="select_next_visible">if set to <c>true</c> [select next visible].</param>
        public void SelectHour(int column, int row, bool select_next_visible)
        {
            _tg.SelectBlock(column, row, select_next_visible);
        }

        /// <summary>
        /// Clears the selected block.
        /// </summary>
        public void ClearSelectedBlock()
        {
            _tg.ClearSelectedBlock();
        }

        /// <summary>
        /// Gets the selected block.
        /// </summary>
        /// <returns></returns>
        public BlockBarGrid.BarContentProperties GetSelectedBlock()
        {
            BlockBarGrid.BarContentProperties c =_tg.GetSelectedBlock();
            return c;
        }

        /// <summary>
        /// Determines whether any of the blocks are visible on the displayed hour chart
        /// </summary> 
        /// <param name="row">The row.</param>
        /// <returns>
        ///   The first visible hour column, or <c>null</c> if no hour is visible.
        /// </returns>
        public int? HasHourInformation(int row)
        {
            // This returns the first hour with a visible block in the row, or null when every hour
            // is hidden or the row does not exist.
            int? column = _tg.IsAnyBlockVisible(row);
            return column;
        }
    }
}
