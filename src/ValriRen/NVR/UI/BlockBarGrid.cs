using System;
using System.Linq;
using System.Windows.Controls;

namespace ValriRen.NVR.UI
{
    /** BlockBarGrid
     * .Draw(columns, rows)
     * 
     * Use with Windows Forms or WPF
    */
    public class BlockBarGrid
    {

        #region Event Args
        /// <summary>
        /// Delegate for when a grid element is clicked
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        public delegate void TimeGridClickedDelegate(object sender, TimeGridEventArgs e);

        /// <summary>
        /// The event args for a grid element click
        /// </summary>
        public class TimeGridEventArgs : EventArgs
        {
            /// <summary>
            /// The information about the grid element that was clicked
            /// </summary>
            public BarContentProperties BarContent { get; set; }

            /// <summary>
            /// The constructor for the event args
            /// </summary>
            public TimeGridEventArgs()
            {

            }
        }
        #endregion

        #region Class Parameters
        /// <summary>
        /// Defines the data associated with an element
        /// </summary>
        public class BarContentProperties
        {
            /// <summary>
            /// Gets or sets the row.
            /// </summary>
            /// <value>
            /// The row of the item
            /// </value>
            public int Row { get; set; }

            /// <summary>
            /// Gets or sets the column.
            /// </summary>
            /// <value>
            /// The column of the item
            /// </value>
            public int Column { get; set; }

            /// <summary>
            /// Gets or sets the content of the row label.
            /// </summary>
            /// <value>
            /// The content of the row label.
            /// </value>
            public string RowLabelContent { get; set; }

            /// <summary>
            /// Gets or sets the name of the element.
            /// </summary>
            /// <value>
            /// The name of the element.
            /// </value>
            public string ElementName { get; set; }


            /// <summary>
            /// Initializes a new instance of the <see cref="BarContentProperties" /> class.
            /// </summary>
            public BarContentProperties()
            {
                Row = 0;
                Column = 0;
                RowLabelContent = string.Empty;
                ElementName = string.Empty;

            }
        }

        /// <summary>
        /// Defines the parameters that will be used to draw the row labels
        /// </summary>
        public class RowLabelStyleParameters
        {
            /// <summary>
            /// Gets or sets the number of columns that the row label spans
            /// </summary>
            /// <value>
            /// The column span.
            /// </value>
            public int ColumnSpan { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="RowLabelStyleParameters"/> is visible.
            /// </summary>
            /// <value>
            ///   <c>true</c> if visible; otherwise, <c>false</c>.
            /// </value>
            public bool Visible { get; set; }

            /// <summary>
            /// Gets or sets the content.
            /// </summary>
            /// <value>
            /// The content.
            /// </value>
            public string[] Content { get; set; }

            /// <summary>
            /// Gets or sets the color of the backgrouns.
            /// </summary>
            /// <value>
            /// The color of the backgrouns.
            /// </value>
            public System.Windows.Media.SolidColorBrush BackColour { get; set; }

            /// <summary>
            /// Gets or sets the color of the forground.
            /// </summary>
            /// <value>
            /// The color of the forground.
            /// </value>
            public System.Windows.Media.SolidColorBrush ForeColour { get; set; }

            /// <summary>
            /// Gets or sets the margin.
            /// </summary>
            /// <value>
            /// The margin.
            /// </value>
            public System.Windows.Thickness Margin { get; set; }

            /// <summary>
            /// Initialises a new instance of the <see cref="RowLabelStyleParameters" /> class.
            /// </summary>
            public RowLabelStyleParameters()
            {
                // Labels take three columns unless changed. When visible, these columns are added
                // after the bar columns.
                this.ColumnSpan = 3;
                this.Visible = true;
                Content = new string[] { };
                BackColour = System.Windows.Media.Brushes.Transparent;
                Margin = new System.Windows.Thickness(1);
                ForeColour = System.Windows.Media.Brushes.Black;
            }
        }

        /// <summary>
        /// Defines the base class for styling a grid element
        /// </summary>
        public class BarStyleParamaters
        {
            /// <summary>
            /// Used on text bar
            /// </summary>
            /// <value>
            /// The color of the background.
            /// </value>
            public System.Windows.Media.SolidColorBrush BackColour { get; set; }

            /// <summary>
            /// Defines the gaps between grid elements
            /// </summary>
            /// <value>
            /// The margin.
            /// </value>
            public System.Windows.Thickness Margin { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="BarStyleParamaters" /> class.
            /// </summary>
            public BarStyleParamaters()
            {
                BackColour = System.Windows.Media.Brushes.Gray;
                Margin = new System.Windows.Thickness(1);
            }
        }

        /// <summary>
        /// Defines the parameters for the text bar content
        /// </summary>
        /// <seealso cref="BarStyleParamaters" />
        public class TextBarStyleParamaters : BarStyleParamaters
        {
            /// <summary>
            /// Gets or sets the contents.
            /// </summary>
            /// <value>
            /// The contents.
            /// </value>
            public string[] Content { get; set; }

            /// <summary>
            /// Gets or sets the content column span.
            /// </summary>
            /// <value>
            /// The content column span.
            /// </value>
            public int ContentColumnSpan { get; set; }

            /// <summary>
            /// Used on text bar content
            /// </summary>
            /// <value>
            /// The color of the background.
            /// </value>
            public System.Windows.Media.SolidColorBrush ContentBackColour { get; set; }

            /// <summary>
            /// Gets or sets the color of the fore.
            /// </summary>
            /// <value>
            /// The color of the fore.
            /// </value>
            public System.Windows.Media.SolidColorBrush ContentForeColour { get; set; }

            /// <summary>
            /// Gets or sets the content interval.
            /// </summary>
            /// <value>
            /// The content interval.
            /// </value>
            public int ContentInterval { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="TextBarStyleParamaters" /> class.
            /// </summary>
            public TextBarStyleParamaters()
                : base()
            {
                this.Content = new string[] { };
                // Each text label spans this many columns from its own column, so a label at
                // column 4 covers columns 4 and 5.
                this.ContentColumnSpan = 2;
                this.ContentBackColour = System.Windows.Media.Brushes.White;
                this.ContentForeColour = System.Windows.Media.Brushes.Black;
                this.ContentInterval = 1;
            }
        }

        /// <summary>
        /// Defines the parameters for the block bar
        /// </summary>
        /// <seealso cref="BarStyleParamaters" />
        public class BlockBarStyleParameters : BarStyleParamaters
        {
            /// <summary>
            /// Used on block bars
            /// </summary>
            /// <value>
            /// The color of the block back.
            /// </value>
            public System.Windows.Media.SolidColorBrush BlockBackColour { get; set; }

            /// <summary>
            /// Used on block bars
            /// </summary>
            /// <value>
            /// The color of the block outline.
            /// </value>
            public System.Windows.Media.SolidColorBrush BlockOutline { get; set; }

            /// <summary>
            /// Used on block bars
            /// </summary>
            /// <value>
            /// The color of the block selected.
            /// </value>
            public System.Windows.Media.SolidColorBrush BlockSelectedColour { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="BlockBarStyleParameters" /> class.
            /// </summary>
            public BlockBarStyleParameters() : base()
            {
                this.BlockBackColour = System.Windows.Media.Brushes.Green;
                this.BlockOutline = System.Windows.Media.Brushes.White;
                // Selected blocks are filled with this colour and return to BlockBackColour when
                // deselected.
                this.BlockSelectedColour = System.Windows.Media.Brushes.Red;
            }
        }


        /// <summary>
        /// Defines the grid lines style parameters.
        /// </summary>
        /// <seealso cref="BlockBarGrid.BarStyleParamaters" />
        public class GridLinesStyleParameters : BarStyleParamaters
        {
            /// <summary>
            /// Gets or sets a value indicating whether the grid lines are visible
            /// </summary>
            /// <value>
            /// <c>true</c> if visible; otherwise, <c>false</c>.
            /// </value>
            public bool Visible { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [include row labels].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [include row labels]; otherwise, <c>false</c>.
            /// </value>
            public bool IncludeRowLabels { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [high light selected row].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [high light selected row]; otherwise, <c>false</c>.
            /// </value>
            public bool HighLightSelectedRow { get; set; }

            /// <summary>
            /// Gets or sets the color of the high light selected row.
            /// </summary>
            /// <value>
            /// The color of the high light selected row colour.
            /// </value>
            public System.Windows.Media.SolidColorBrush HighLightSelectedRowColour { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="GridLinesStyleParameters" /> class.
            /// </summary>
            public GridLinesStyleParameters() : base()
            {
                // Grid lines are off by default, so no row background rectangles are created
                // unless Visible is set before Draw.
                Visible = false;
                IncludeRowLabels = true;
                HighLightSelectedRow = false;
                HighLightSelectedRowColour = System.Windows.Media.Brushes.DarkGray;
            }
        }

        /// <summary>
        /// Defines the two different element type for a grid
        /// </summary>
        public enum ElementType
        {
            /// <summary>
            /// Defines a block in a time grid
            /// </summary>
            BlockBar = 0,

            /// <summary>
            /// Defines a text in a time grid
            /// </summary>
            TextBar = 1
        }
        #endregion

        #region Members

        /// <summary>
        /// Event handler for when a grid element is clicked
        /// </summary>
        public event TimeGridClickedDelegate TimeGridClicked;

        /// <summary>
        /// The grid that the elements are drawn within
        /// </summary>
        System.Windows.Controls.Grid _grid;

        /// <summary>
        /// The last selected block
        /// </summary>
        System.Windows.Shapes.Rectangle _last_selected_r = null;

        /// <summary>
        /// The last selected row label
        /// </summary>
        System.Windows.Controls.Label _last_selected_row_label = null;

        /// <summary>
        /// The last selected row background
        /// </summary>
        System.Windows.Shapes.Rectangle _last_selected_row_r = null;
        #endregion

        #region Class Properties

        /// <summary>
        /// Gets or sets the height of the grid.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the width of the grid
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the block bar style parameters.
        /// </summary>
        /// <value>
        /// The block bar style.
        /// </value>
        public BlockBarStyleParameters BlockBarStyle { get; set; }

        /// <summary>
        /// Gets or sets the text bar style parameters.
        /// </summary>
        /// <value>
        /// The textbar style.
        /// </value>
        public TextBarStyleParamaters TextbarStyle { get; set; }

        /// <summary>
        /// Gets or sets the row label style parameters.
        /// </summary>
        /// <value>
        /// The row label style.
        /// </value>
        public RowLabelStyleParameters RowLabelStyle { get; set; }

        /// <summary>
        /// Gets or sets the grid lines style parameters.
        /// </summary>
        /// <value>
        /// The grid lines style.
        /// </value>
        public GridLinesStyleParameters GridLinesStyle { get; set; }

        /// <summary>
        /// Gets or sets the type of the element.
        /// </summary>
        /// <value>
        /// The type of the bar.
        /// </value>
        public ElementType BarType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the click event is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [trigger click event]; otherwise, <c>false</c>.
        /// </value>
        public bool TriggerClickEvent { get; set; }

        /// <summary>
        /// Gets or sets the name of the grid.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BlockBarGrid"/> class.
        /// </summary>
        /// <param name="grid">The grid that the element will be draw within.</param>
        /// <remarks>Remember to set the width and height afterwards or at least width.</remarks>
        public BlockBarGrid(System.Windows.Controls.Grid grid)
        {
            _grid = grid;
            this.Height = 0;
            this.Width = 0;

            // The defaults are block bars with no click event. Name prefixes every element name,
            // so two grids in the same name scope need different Names.
            this.BarType = ElementType.BlockBar;
            this.TriggerClickEvent = false;
            this.Name = "BlockBar";

            this.BlockBarStyle = new BlockBarStyleParameters();
            this.TextbarStyle = new TextBarStyleParamaters();
            this.RowLabelStyle = new RowLabelStyleParameters();
            this.GridLinesStyle = new GridLinesStyleParameters();
        }
        #endregion

        #region Class Functions

        /// <summary>
        /// Draws the elements on the grid with the specified number of colums and rows.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="rows">The rows.</param>
        public void Draw( int columns, int rows)
        {
            this._AddColumnsRows(columns, rows);
            // Row labels are added last so they render above the background rectangle that spans
            // their columns. They also need the extra column definitions created by
            // _AddColumnsRows.
            this._AddRowNames(columns, rows);
        }

        /// <summary>
        /// Initialises the grid with the specific height and width
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="rows">The rows.</param>
        private void _InitGrid( int columns, int rows)
        {
            if (this.Height < 1)
            {
                _grid.Height = rows * 25; ;
            }
            else
            {
                _grid.Height = this.Height;
            }

            // Width is applied only when positive; otherwise the grid keeps the width it already
            // had.
            if (this.Width > 0)
            {
                _grid.Width = this.Width;
            }

            _grid.Background = System.Windows.Media.Brushes.White;
            _grid.Height = double.NaN;        
        }


        /// <summary>
        /// Adds the columns and rows to the time grid
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="rows">The rows.</param>
        private void _AddColumnsRows(int columns, int rows)
        {
            this._InitGrid(columns, rows);

            if (this.RowLabelStyle.Visible)
            {
                _DrawColumns(columns + this.RowLabelStyle.ColumnSpan);
            }
            else
            {
                _DrawColumns(columns);
            }

            // Rows and their background rectangles are added before the bars. Later children of a
            // Grid render on top, so the bars sit over the row background and receive the clicks.
            _DrawRows(columns, rows);

            int num_elements = 0;
            for (int j = 0; j < rows; j++)
            {
                // The counter starts equal to ContentInterval on every row, so column 0 always
                // gets a text label. After each drawn label it restarts at 1 and climbs by one per
                // skipped column. With ContentInterval 3, labels land in columns 0, 3, 6 and so
                // on. With 0 or a negative value only column 0 is drawn, since the counter never
                // comes back down to it.
                int interval = this.TextbarStyle.ContentInterval;

                for (int i = 0; i < columns; i++)
                {
                    bool is_draw_bar = false;

                    if (this.BarType == ElementType.TextBar)
                    {
                        if (interval == this.TextbarStyle.ContentInterval)
                        {
                            is_draw_bar = true;
                        }
                        else
                        {
                            interval++;
                        }
                    }
                    else
                    {
                        is_draw_bar = true;
                    }

                    if (is_draw_bar)
                    {
                        interval = 1;

                        System.Windows.UIElement rdv = _GetNewElement(this.BarType, i);

                        // Moved to use Tag field to store column
                        BarContentProperties content = new BarContentProperties();
                        content.Column = i;
                        content.Row = j;
                        // Names follow prefix + "a" + column + "a" + row. For a block bar grid
                        // named "Hours", column 5 row 2 gives "HoursRa5a2". EnableBlock,
                        // SelectBlock, IsAnyBlockVisible and SetBlockToolTip rebuild this exact
                        // string for FindName, so the format must stay the same in all of them.
                        string name = _GetNamePrefix() + "a" + i.ToString() + "a" + j.ToString();
                        content.ElementName = name;

                        rdv.SetValue(System.Windows.FrameworkElement.NameProperty, name);
                        // The Tag carries row and column, so click handlers and GetSelectedBlock
                        // can report them without parsing the name.
                        rdv.SetValue(System.Windows.FrameworkElement.TagProperty, content);

                        // RegisterName throws when the name is already registered in the scope.
                        // Draw can therefore run only once per grid and Name; a second call with
                        // the same settings fails here.
                        _grid.RegisterName(name, rdv);
                        _grid.Children.Add(rdv);

                        System.Windows.Controls.Grid.SetColumn(rdv, i);
                        System.Windows.Controls.Grid.SetRow(rdv, j);

                        // Check if the type is blockbar
                        // if true then span columns =1
                        // if false then span columns=this.TextbarStyle.ContentColumnSpan

                        if (this.BarType == ElementType.BlockBar)
                        {
                            System.Windows.Controls.Grid.SetColumnSpan(rdv, 1);
                        }
                        else
                        {
                            System.Windows.Controls.Grid.SetColumnSpan(rdv, this.TextbarStyle.ContentColumnSpan);
                        }

                        System.Windows.Controls.Grid.SetRowSpan(rdv, 1);

                        num_elements++;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the name prefix for the element, if elements have different names they can be distinguished.
        /// </summary>
        /// <returns></returns>
        private string _GetNamePrefix()
        {
            // The prefix depends on the current BarType, so BarType must not change after Draw. If
            // it did, lookups would build names that were never registered and FindName would
            // return null.
            string name_prefix = this.Name;
            switch (BarType)
            {
                case BlockBarGrid.ElementType.BlockBar:
                    name_prefix += "R";
                    break;
                case BlockBarGrid.ElementType.TextBar:
                    name_prefix += "L";
                    break;
            }

            return name_prefix;
        }

        /// <summary>
        /// Gets the new element to be drawn
        /// </summary>
        /// <param name="etype">The type.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        private System.Windows.UIElement _GetNewElement(ElementType etype, int count)
        {
            System.Windows.UIElement item = new System.Windows.UIElement();

            switch (etype)
            {
                case ElementType.BlockBar:
                    System.Windows.Shapes.Rectangle r = new System.Windows.Shapes.Rectangle();
                    r.Stroke = this.BlockBarStyle.BlockOutline;
                    r.Fill = this.BlockBarStyle.BlockBackColour;
                    r.Margin = this.BlockBarStyle.Margin;
                    item = r;

                    break;
                case ElementType.TextBar:
                    System.Windows.Controls.Label l = new System.Windows.Controls.Label();
                    l.Margin = this.TextbarStyle.Margin;
                    l.Background = this.TextbarStyle.ContentBackColour;
                    // Content is indexed by column. Columns beyond the array, and null or empty
                    // entries, leave the label blank.
                    if (count < this.TextbarStyle.Content.Length)
                    {
                        if (!string.IsNullOrEmpty(this.TextbarStyle.Content[count]))
                        {
                            l.Content = this.TextbarStyle.Content[count];
                        }
                    }
                    item = l;
                    break;
            }

            // Handlers are attached only when the element is created, so TriggerClickEvent must be
            // set before Draw for clicks to be handled at all.
            if (this.TriggerClickEvent)
            {
                item.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(element_MouseLeftButtonDown);
            }

            return item;
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the element control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void element_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // should be as lightweight as possible

            TimeGridEventArgs arg = new TimeGridEventArgs();

            // The casts assume the sender was created under the same BarType, which holds as long
            // as BarType is unchanged since Draw.
            switch (BarType)
            {
                case ElementType.BlockBar:

                    System.Windows.Shapes.Rectangle r = (System.Windows.Shapes.Rectangle)sender;

                    // highlight the element
                    r.Fill = this.BlockBarStyle.BlockSelectedColour;

                    // de-selects whats currently selected
                    if (_last_selected_r != r)
                    {
                        // The clicked block is already filled with the selected colour above, so a
                        // second click on the same block leaves it selected. Otherwise the old
                        // block returns to BlockBackColour. Only one block per grid is selected at
                        // a time, across all rows.
                        if (_last_selected_r != null)
                        {
                            _last_selected_r.Fill = this.BlockBarStyle.BlockBackColour;
                        }

                        this._last_selected_r = r;
                    }

                    // The event argument is the Tag instance itself, so subscribers receive the
                    // same object that GetSelectedBlock returns.
                    arg.BarContent = (BarContentProperties)r.Tag;
                    // Clicking a block also moves the row highlight to that block's row, when
                    // HighLightSelectedRow is set.
                    ShowRowSelected(arg.BarContent.Row);

                    break;
                case ElementType.TextBar:

                    System.Windows.Controls.Label l = (System.Windows.Controls.Label)sender;

                    arg.BarContent = (BarContentProperties)l.Tag;

                    // no need to do anything else really - this is passive

                    break;
            }

            // This is checked again at fire time, so clearing TriggerClickEvent after Draw
            // silences the event while block selection still changes.
            if (this.TriggerClickEvent)
            {
                if (this.TimeGridClicked != null)
                {
                    this.TimeGridClicked(this, arg);
                }
            }
        }

        /// <summary>
        /// Clears the selected block.
        /// </summary>
        public void ClearSelectedBlock()
        {
            // Only the block fill is reset. The row label and row background keep their highlight
            // until another row is selected.
            if (_last_selected_r != null)
            {
                _last_selected_r.Fill = this.BlockBarStyle.BlockBackColour;
            }

            _last_selected_r = null;
        }

        /// <summary>
        /// Gets the selected block content.
        /// </summary>
        /// <returns></returns>
        public BlockBarGrid.BarContentProperties GetSelectedBlock()
        {
            BarContentProperties c = null;

            // This returns the Tag of the selected block, or null when nothing is selected. A
            // block hidden after it was selected is still reported.
            if (_last_selected_r != null)
            {
                c = (BarContentProperties)_last_selected_r.Tag;
            }

            return c;
        }

        /// <summary>
        /// Enables the block to be visible or hidden.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="row">The row.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        public void EnableBlock(int column, int row, bool enable)
        {
            if (this.BarType == ElementType.BlockBar)
            {
                System.Windows.Shapes.Rectangle r = (System.Windows.Shapes.Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());
                if (r != null)
                {
                    // Hidden keeps the block's layout slot, so other blocks do not shift, and a
                    // hidden block takes no mouse clicks. Indices with no block are ignored.
                    r.Visibility = enable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Selects the visible block.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="row">The row.</param>
        /// <param name="select_nearest_visible">if set to <c>true</c> [select nearest visible].</param>
        public void SelectBlock(int column, int row, bool select_nearest_visible)
        {
            // traverse to the right until we get the next visible value
            if (this.BarType == ElementType.BlockBar)
            {
                System.Windows.Shapes.Rectangle r = (System.Windows.Shapes.Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());
                if (r != null)
                {
                    // A hidden start block with select_nearest_visible walks right one column at a
                    // time. It stops at the first visible block or when the name lookup fails past
                    // the last column. It never wraps or walks left.
                    if (r.Visibility != System.Windows.Visibility.Visible && select_nearest_visible)
                    {
                        do
                        {
                            column++;
                            r = (System.Windows.Shapes.Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());

                            if (r != null)
                            {
                                if (r.Visibility == System.Windows.Visibility.Visible)
                                {
                                    break;
                                }
                            }
                        } while(r!=null);
                    }

                    // This is reached with null when the start column did not exist or the walk
                    // ran off the row. It is reached with a hidden block when
                    // select_nearest_visible is false. In both cases the previous block stays
                    // selected.
                    if (r != null)
                    {
                        if (r.Visibility == System.Windows.Visibility.Visible)
                        {
                            r.Fill = this.BlockBarStyle.BlockSelectedColour;

                            // BringIntoView asks an enclosing ScrollViewer, if there is one, to
                            // scroll the block into view.
                            r.BringIntoView();

                            if (this._last_selected_r != r)
                            {
                                if (this._last_selected_r != null)
                                {
                                    this._last_selected_r.Fill = this.BlockBarStyle.BlockBackColour;
                                }

                                this._last_selected_r = r;
                            }
                        }
                    }
                }

                // The row highlight moves to the requested row even when no block was selected.
                ShowRowSelected(row);
            }
        }


        /// <summary>
        /// Determine if any block in the row is visible
        /// </summary>
        /// <returns>Null if no blocks are visible otherwise the first visible block column</returns>
        public Nullable<int> IsAnyBlockVisible(int row)
        {
            Nullable<int> column  = null;

            bool is_visible = false;

            if (this.BarType == ElementType.BlockBar)
            {
                // Scanning starts at column 0 and stops at the first visible block or the first
                // column whose name is not registered. Hidden blocks are still registered, so runs
                // of hidden blocks are stepped over. TextBar grids always return null.
                column = 0;
                System.Windows.Shapes.Rectangle r = null;
                do
                {
                    r = (System.Windows.Shapes.Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());

                    if(r != null)
                    {
                        if (r.Visibility == System.Windows.Visibility.Visible)
                        {
                            is_visible = true;
                            break;
                        }
                    }

                    column++;

                } while (r!=null);
                
            }

            column = is_visible ? column : null;

            return column;
        }


        /// <summary>
        /// Gets the row title.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns></returns>
        public string GetRowTitle(int row)
        {
            string title = string.Empty;

            Label l;
            if (_GetRowLabel(row, out l))
            {
                // This class always gives row labels string or null content, so the cast holds. A
                // row without a label yields an empty string.
                title = (string)l.Content;
            }

            return title;
        }

        /// <summary>
        /// Sets the row title.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="title">The title.</param>
        public void SetRowTitle(int row, string title)
        {
            Label l;
            if (_GetRowLabel(row, out l))
            {
                // Only the shown text and the tooltip change; the label's Tag keeps its draw-time
                // content.
                l.Content = title;

                ToolTip t = (ToolTip)l.ToolTip;
                // Labels drawn with an empty name have no tooltip, and none is added back here.
                if (t != null)
                {
                    t.Content = title;
                }
            }
        }

        /// <summary>
        /// Sets the row title tool tip.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="wpf_content">Content of the WPF.</param>
        public void SetRowTitleToolTip(int row, object wpf_content)
        {
            Label l;
            if (_GetRowLabel(row, out l))
            {
                ToolTip t = (ToolTip)l.ToolTip ;
                // Content goes into the label's existing ToolTip, so a label drawn without one
                // shows nothing.
                if (t != null)
                {
                    t.Content = wpf_content;
                }

                // The 10 ms initial delay is applied only for non-null content, and it stays once
                // set.
                if (wpf_content != null)
                {
                    System.Windows.Controls.ToolTipService.SetInitialShowDelay(l, 10);
                }
            }
        }

        /// <summary>
        /// Sets the block tool tip.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="row">The row.</param>
        /// <param name="wpf_content">Content of the WPF.</param>
        public void SetBlockToolTip(int column, int row, object wpf_content)
        {
            if (this.BarType == ElementType.BlockBar)
            {
                System.Windows.Shapes.Rectangle r = (System.Windows.Shapes.Rectangle)_grid.FindName(_GetNamePrefix() + "a" + column.ToString() + "a" + row.ToString());

                if (r != null)
                {
                    // The content becomes the block's tooltip directly, and null removes it.
                    r.ToolTip = wpf_content;

                    if (wpf_content != null)
                    {
                        System.Windows.Controls.ToolTipService.SetInitialShowDelay(r, 10);
                    }
                }
        
            }
        }

        /// <summary>
        /// Gets the row label.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="label">The label.</param>
        /// <returns></returns>
        private bool _GetRowLabel(int row, out Label label)
        {
            bool is_found = false;
            label = null;

            // Row labels are looked up only for BlockBar grids, so every row-title and
            // row-highlight call does nothing on a TextBar grid.
            if (this.BarType == ElementType.BlockBar)
            {
                // For a block bar grid named "Hours", row 3 is "HoursRLBL3".
                label = (System.Windows.Controls.Label)_grid.FindName(_GetNamePrefix() + "LBL" + row.ToString());
                if (label != null)
                {
                    is_found = true;
                }
            }

            return is_found;
        }

        /// <summary>
        /// Adds the row names to the grid.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="rows">The rows.</param>
        private void _AddRowNames(int columns, int rows)
        {
            if (RowLabelStyle.Visible)
            {
                string[] names = RowLabelStyle.Content;

                for (int j = 0; j < rows; j++)
                {
                    System.Windows.Controls.ToolTip tip = new System.Windows.Controls.ToolTip();
                    System.Windows.Controls.Label li = new System.Windows.Controls.Label();
                    li.ToolTip = tip;
                    li.Background = this.RowLabelStyle.BackColour;
                    li.Margin = this.RowLabelStyle.Margin;
                    li.Foreground = this.RowLabelStyle.ForeColour;
                    li.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

                    // generate a default name
                    if (j < names.Length)
                    {
                        li.Content = names[j];
                        if (string.IsNullOrEmpty(names[j]))
                        {
                            // A null or empty name shows no tooltip. The tip object below still
                            // gets the content but is no longer attached.
                            li.ToolTip = null;
                        }
                    }
                    else
                    {
                        // Rows beyond the supplied names get a 1-based default, so row 0 becomes
                        // "Camera 1".
                        li.Content = "Camera " + (j + 1).ToString();
                    }

                    tip.Content = li.Content;

                    _grid.Children.Add(li);
                    // The label starts in the first column after the bars, for example column 24
                    // of a 24-column chart. It spans RowLabelStyle.ColumnSpan columns, which
                    // _AddColumnsRows added when labels are visible.
                    System.Windows.Controls.Grid.SetColumn(li, columns);
                    System.Windows.Controls.Grid.SetRow(li, j);
                    System.Windows.Controls.Grid.SetColumnSpan(li, this.RowLabelStyle.ColumnSpan);
                    System.Windows.Controls.Grid.SetRowSpan(li, 1);

                    String name_row = _GetNamePrefix() + "LBL" + j.ToString();

                    li.SetValue(System.Windows.FrameworkElement.NameProperty, name_row);

                    _grid.RegisterName(name_row, li);

                    li.Padding = new System.Windows.Thickness(0,0,0,0);

                    // Label clicks only move the row highlight. They never raise TimeGridClicked,
                    // whatever TriggerClickEvent is set to.
                    li.MouseDown += label_MouseDown;

                    BarContentProperties c = new BarContentProperties();
                    c.Column = columns;
                    c.Row = j;
                    // This is a snapshot of the text at draw time; SetRowTitle does not update it.
                    c.RowLabelContent =(string) li.Content;
                    li.Tag = c;
                }
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the label control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void label_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.Label l = (System.Windows.Controls.Label)sender;

            if (l.Tag != null)
            {
                ShowRowSelected(((BarContentProperties)l.Tag).Row);
            }
        }

        /// <summary>
        /// Shows the row selected.
        /// </summary>
        /// <param name="row">The row.</param>
        public void ShowRowSelected(int row)
        {
            // Show the background row as slected if options are set
            if (GridLinesStyle.HighLightSelectedRow)
            {
                Label l;
                if (_GetRowLabel(row, out l))
                {
                    BarContentProperties c = (BarContentProperties)l.Tag;

                    if (_last_selected_row_label != null)
                    {
                        // The previous label and background get their style colours back before
                        // the new row is coloured, so at most one row per grid is highlighted.
                        _last_selected_row_label.Background = this.RowLabelStyle.BackColour;
                    }

                    if (_last_selected_row_r != null)
                    {
                        _last_selected_row_r.Fill = this.GridLinesStyle.BackColour;
                    }

                    l.Background = this.GridLinesStyle.HighLightSelectedRowColour;
                    l.BringIntoView();

                    // The background rectangle with this name is created by _DrawRows only when
                    // GridLinesStyle.Visible was set at Draw; otherwise this lookup returns null.
                    string g = _GetNamePrefix() + "BKR" + c.Row.ToString();

                    System.Windows.Shapes.Rectangle r = (System.Windows.Shapes.Rectangle)_grid.FindName(g);

                    if (r != null)
                    {
                        r.Fill = this.GridLinesStyle.HighLightSelectedRowColour;
                    }

                    _last_selected_row_label = l;
                    _last_selected_row_r = r;
                }
            }
        }

        private T FindParent<T>(System.Windows.FrameworkElement child) where T : System.Windows.DependencyObject
        {
            System.Windows.FrameworkElement parentObject = (System.Windows.FrameworkElement)child.Parent;

            if (parentObject == null) return null;

            T parent = parentObject as T;

            if (parent != null)
            {
                return parent;
            }
            else
            {
                return FindParent<T>(parentObject);
            }
        }

        /// <summary>
        /// Draws the columns.
        /// </summary>
        /// <param name="columns">The columns.</param>
        private void _DrawColumns(int columns)
        {
            // New column definitions default to one star width, so bar and label columns share the
            // width equally. With 24 bars and a label span of 4, each column gets 1/28 of it.
            for (int i = 0; i < columns; i++)
            {
                System.Windows.Controls.ColumnDefinition c = new System.Windows.Controls.ColumnDefinition();

                _grid.ColumnDefinitions.Add(c);
            }
        }

        public void HideRow(int row)
        {
            if (row >= 0 && row < _grid.RowDefinitions.Count)
            {
                // The row definition is shrunk to one unit rather than removed, so row indices,
                // element names and the Grid.Row values of other rows stay valid. Out-of-range
                // rows are ignored.
                _grid.RowDefinitions[row].Height = new System.Windows.GridLength(1);
                _grid.RowDefinitions[row].MaxHeight = 1;
            }
        }

        public void ShowRow(int row)
        {
            if (row >= 0 && row < _grid.RowDefinitions.Count)
            {
                // This restores the Auto height used at Draw. MaxHeight 1000 replaces the cap of 1
                // set by HideRow, so a shown row is limited to 1000 units.
                _grid.RowDefinitions[row].Height = new System.Windows.GridLength(1,System.Windows.GridUnitType.Auto);
                _grid.RowDefinitions[row].MaxHeight = 1000;
            }
        }


        /// <summary>
        /// Draws the rows.
        /// </summary>
        /// <param name="columns">The columns.</param>
        /// <param name="rows">The rows.</param>
        private void _DrawRows(int columns, int rows)
        {
            for (int j = 0; j < rows; j++)
            {
                System.Windows.Controls.RowDefinition r = new System.Windows.Controls.RowDefinition();

                _grid.RowDefinitions.Add(r);

                // Auto height lets each row take the height of its tallest element.
                _grid.RowDefinitions[j].Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
            }

            if (GridLinesStyle.Visible)
            {

                for (int j = 0; j < rows; j++)
                {
                    System.Windows.Shapes.Rectangle r = new System.Windows.Shapes.Rectangle();
                    r.Fill = this.GridLinesStyle.BackColour;
                    r.Margin = this.GridLinesStyle.Margin;

                    _grid.Children.Add(r);

                    System.Windows.Controls.Grid.SetRow(r, j);
            
                    System.Windows.Controls.Grid.SetColumn(r, 0);

                    if (this.GridLinesStyle.IncludeRowLabels)
                    {
                        // The background starts at column 0 and, with IncludeRowLabels, also
                        // covers the label columns: 24 bars plus a span of 4 covers 28 columns.
                        System.Windows.Controls.Grid.SetColumnSpan(r, columns + this.RowLabelStyle.ColumnSpan);
                    }
                    else
                    {
                        System.Windows.Controls.Grid.SetColumnSpan(r, columns);
                    }

                    System.Windows.Controls.Grid.SetRowSpan(r, 1);

                    String name_bground = _GetNamePrefix() + "BKR" + j.ToString();
                    r.SetValue(System.Windows.FrameworkElement.NameProperty, name_bground);
                    _grid.RegisterName(name_bground, r);
                    // The Tag holds the plain row index here, unlike bars and labels, whose Tag is
                    // a BarContentProperties. r_MouseDown casts it accordingly.
                    r.Tag = j;
                    r.MouseDown += this.r_MouseDown;
                }
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the r control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void r_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Shapes.Rectangle r = (System.Windows.Shapes.Rectangle)sender;

            if (r.Tag != null)
            {
                ShowRowSelected((int)r.Tag);
            }
        }

        /// <summary>
        /// Clears the grid.
        /// </summary>
        private void _ClearGrid()
        {
            _grid.ColumnDefinitions.Clear();
            _grid.RowDefinitions.Clear();
        }

        #endregion

    }
}
