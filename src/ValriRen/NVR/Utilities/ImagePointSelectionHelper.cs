/*
 * Overlays an Image with a grid of semi-transparent rectangles, rows by columns, which the user
 * paints with the mouse to mark cells as selected or not. A cell's state lives only in the brush
 * that fills it: a rectangle whose Fill is the selected brush counts as selected. So the colour
 * setters, the SetAll methods, GetSelection, SetSelection and Undo all work by comparing and
 * swapping brushes. Each mouse change pushes the cell's (row, column) point onto a stack, and Undo
 * pops that point and toggles the cell. An optional undo element repeats Undo on a timer from
 * mouse press until release or leave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;
namespace ValriRen.NVR.Utilities
{
    public partial class ImagePointSelectionHelper
    {
        /// <summary>
        /// When true, the left button paints cells not-selected and the right button returns them
        /// to selected; when false, the roles swap.
        /// </summary>
        public bool UserIndicatesPointsNotSelected { get; set; }
        public Brush PointColourNotSelected
        {
            get
            {
                Brush p = _PointColourNotSelected;
                return p;
            }
            set
            {
                // The recolour must run before the field changes, because _ChangeNotSelectedColour
                // finds cells by comparing them with the old brush.
                _ChangeNotSelectedColour(value);
                _PointColourNotSelected = value;
            }
        }
        public Brush PointColourSelected
        {
            get
            {
                Brush p = _PointColourSelected;
                return p;
            }
            set
            {
                // Same order as above: cells holding the old selected brush are repainted before
                // the field is replaced.
                _ChangeSelectedColour(value);
                _PointColourSelected = value;
            }
        }
        public double ColourOpacity
        {
            get
            {
                double p = _ColourOpacity;
                return p;
            }
            set
            {
                _ColourOpacity = value;
                // Applies the new opacity to every existing cell; _AddColumnsRows also reads
                // _ColourOpacity when it creates cells.
                for ( int x = 0; x < _block.Length; x++ )
                {
                    _block[x].Opacity = _ColourOpacity;
                }
            }
        }
        public System.Windows.Controls.Image ImageSurface { get; set; }
        Rectangle[] _block = new Rectangle[0];
        /// <summary>
        /// This default equals the cells' initial Transparent fill, so with default colours every
        /// cell starts out selected and GetSelection returns all rows × columns points.
        /// </summary>
        Brush _PointColourSelected = Brushes.Transparent;
        Brush _PointColourNotSelected = Brushes.Red;
        /// <summary>
        /// Holds the (row, column) Tag of each cell the mouse changed, most recent on top; the
        /// SetAll methods clear it, but SetSelection does not.
        /// </summary>
        Stack<Point> _undo = new Stack<Point>();
        /// <summary>
        /// A placeholder so that SetUndoElement can unhook handlers from the current element before
        /// it hooks up the new one.
        /// </summary>
        UIElement _undo_element = new UIElement();
        int _max_points = 0;
        System.Windows.Threading.DispatcherTimer _t_undo = new System.Windows.Threading.DispatcherTimer();
        double _ColourOpacity = 0.3d;
        public ImagePointSelectionHelper( System.Windows.Controls.Grid grid, int rows, int columns )
        {
            // Kept for IsAllSelected, which compares the selected count with this total.
            _max_points = rows * columns;
            UserIndicatesPointsNotSelected = true;
            // The image is added to the host grid first and the cell grid after it, so the cells
            // are drawn over the image and receive the mouse events.
            _CreateGrid(grid);
            Grid new_grid = new Grid();
            grid.Children.Add(new_grid);
            _AddColumnsRows(new_grid, columns, rows);
        }
        public void SetUndoElement( UIElement element )
        {
            _undo_element.PreviewMouseDown -= this._undo_element_PreviewMouseDown;
            _undo_element.PreviewMouseUp -= this._undo_element_PreviewMouseUp;
            this._undo_element.MouseLeave -= this._undo_element_MouseLeave;
            _undo_element = element;
            _undo_element.PreviewMouseDown += this._undo_element_PreviewMouseDown;
            _undo_element.PreviewMouseUp += this._undo_element_PreviewMouseUp;
            this._undo_element.MouseLeave += this._undo_element_MouseLeave;
        }
        private void _undo_element_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            StartUndo();
        }
        private void _undo_element_PreviewMouseUp( object sender, MouseButtonEventArgs e )
        {
            StopUndo();
        }
        private void _undo_element_MouseLeave( object sender, MouseEventArgs e )
        {
            StopUndo();
        }
        public void SetAllNotSelected()
        {
            // Repaints only cells that hold the selected brush; cells with any other fill keep it.
            _ChangeSelectedColour(_PointColourNotSelected);
            _undo.Clear();
        }
        public void SetAllSelected()
        {
            _ChangeNotSelectedColour(_PointColourSelected);
            _undo.Clear();
        }
        private void _CreateGrid( System.Windows.Controls.Grid grid )
        {
            ImageSurface = new System.Windows.Controls.Image();
            grid.Children.Add(ImageSurface);
            ImageSurface.Stretch = System.Windows.Media.Stretch.Fill;
        }
        private void _AddColumnsRows( System.Windows.Controls.Grid grid, int columns, int rows )
        {
            _DrawColumns(grid, columns);
            _DrawRows(grid, rows);
            _block = new Rectangle[rows * columns];
            int block_index = 0;
            for ( int y = 0; y < rows; y++ )
            {
                for ( int x = 0; x < columns; x++ )
                {
                    _block[block_index] = new Rectangle();
                    _block[block_index].Fill = Brushes.Transparent;
                    _block[block_index].Opacity = this._ColourOpacity;
                    // Handling MouseEnter as well as MouseDown lets the user paint across cells by
                    // dragging with a button held.
                    _block[block_index].MouseEnter += this.MainWindow_MouseEnter;
                    _block[block_index].MouseDown += this.ImageActionPoints_MouseDown;
                    grid.Children.Add(_block[block_index]);
                    Grid.SetColumn(_block[block_index], x);
                    Grid.SetRow(_block[block_index], y);
                    Grid.SetColumnSpan(_block[block_index], 1);
                    Grid.SetRowSpan(_block[block_index], 1);
                    _block[block_index].Visibility = System.Windows.Visibility.Visible;
                    // The Tag is Point(row, column): X holds the row and Y the column. Cells are
                    // created row by row, so with 3 columns the cell at row 1, column 2 is
                    // _block[5] with Tag (1, 2).
                    _block[block_index].Tag = new Point(y, x);
                    block_index++;
                }
            }
        }
        private void ImageActionPoints_MouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
        {
            _ProcessMouseSelection(sender, e);
        }
        /// <summary>
        /// The left button takes priority if both buttons are pressed. A cell is changed and pushed
        /// onto the undo stack only when its state actually flips, so dragging over the same cell
        /// again adds no extra undo steps.
        /// </summary>
        void _ProcessMouseSelection( object sender, MouseEventArgs e )
        {
            if ( e.LeftButton == System.Windows.Input.MouseButtonState.Pressed )
            {
                if ( this.UserIndicatesPointsNotSelected )
                {
                    if ( ((Rectangle)sender).Fill != this._PointColourNotSelected )
                    {
                        ((Rectangle)sender).Fill = _PointColourNotSelected;
                        _undo.Push((System.Windows.Point)((Rectangle)sender).Tag);
                    }
                }
                else
                {
                    if ( ((Rectangle)sender).Fill != _PointColourSelected )
                    {
                        ((Rectangle)sender).Fill = this._PointColourSelected;
                        _undo.Push((System.Windows.Point)((Rectangle)sender).Tag);
                    }
                }

            }
            else
            {
                if ( e.RightButton == System.Windows.Input.MouseButtonState.Pressed )
                {
                    if ( this.UserIndicatesPointsNotSelected )
                    {
                        // A right-drag only reverts cells that carry the not-selected brush; cells
                        // with any other fill are untouched.
                        if ( ((Rectangle)sender).Fill == this._PointColourNotSelected )
                        {
                            ((Rectangle)sender).Fill = _PointColourSelected;
                            _undo.Push((System.Windows.Point)((Rectangle)sender).Tag);
                        }
                    }
                    else
                    {
                        if ( ((Rectangle)sender).Fill == _PointColourSelected )
                        {
                            ((Rectangle)sender).Fill = _PointColourNotSelected;
                            _undo.Push((System.Windows.Point)((Rectangle)sender).Tag);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Also detaches the Tick handler, which StartUndo attaches on each call.
        /// </summary>
        public void StopUndo()
        {
            this._t_undo.Stop();
            this._t_undo.Tick -= this._t_undo_Tick;
        }
        private void _t_undo_Tick( object sender, EventArgs e )
        {
            Undo();
        }
        private void MainWindow_MouseEnter( object sender, MouseEventArgs e )
        {
            _ProcessMouseSelection(sender, e);
        }
        /// <summary>
        /// Undo toggles rather than restores: the popped cell gets the not-selected brush if it now
        /// holds the selected one, and the selected brush otherwise. This reverses a mouse change
        /// as long as the cell has only held the two configured brushes.
        /// </summary>
        public void Undo()
        {
            if ( _undo.Count > 0 )
            {
                Point p = _undo.Pop();
                for ( int x = 0; x < _block.Length; x++ )
                {
                    if ( (Point)_block[x].Tag == p )
                    {
                        if ( _block[x].Fill == _PointColourSelected )
                        {
                            _block[x].Fill = _PointColourNotSelected;
                        }
                        else
                        {
                            _block[x].Fill = this._PointColourSelected;
                        }
                    }
                }
            }
        }
        private void _DrawColumns( System.Windows.Controls.Grid grid, int columns )
        {
            for ( int x = 0; x < columns; x++ )
            {
                System.Windows.Controls.ColumnDefinition column = new ColumnDefinition();
                grid.ColumnDefinitions.Add(column);
            }
        }
        private void _DrawRows( System.Windows.Controls.Grid grid, int rows )
        {
            for ( int x = 0; x < rows; x++ )
            {
                System.Windows.Controls.RowDefinition row = new RowDefinition();
                grid.RowDefinitions.Add(row);
            }
        }
        /// <summary>
        /// Returns copies of the Tags of cells holding the selected brush, in creation order (row
        /// by row), as Point(row, column).
        /// </summary>
        public List<Point> GetSelection()
        {
            List<Point> lst = new List<Point>();
            for ( int x = 0; x < _block.Length; x++ )
            {
                if ( this._block[x].Fill == _PointColourSelected )
                {
                    lst.Add(new Point(((System.Windows.Point)_block[x].Tag).X, ((System.Windows.Point)_block[x].Tag).Y));
                }
            }
            return lst;
        }
        public bool IsAllSelected()
        {
            bool all = this.GetSelection().Count == _max_points;
            return all;
        }
        private void _ChangeSelectedColour( Brush new_colour )
        {
            for ( int x = 0; x < _block.Length; x++ )
            {
                if ( this._block[x].Fill == _PointColourSelected )
                {
                    this._block[x].Fill = new_colour;
                }
            }
        }
        private void _ChangeNotSelectedColour( Brush new_colour )
        {
            for ( int x = 0; x < _block.Length; x++ )
            {
                if ( _block[x].Fill == _PointColourNotSelected )
                {
                    _block[x].Fill = new_colour;
                }
            }
        }
        /// <summary>
        /// Points must use the Tag layout, with X as the row and Y as the column, and must match
        /// exactly; points that match no cell are ignored. With clear_existing false, current
        /// selections are kept and the listed cells are added to them. The undo stack is not
        /// touched.
        /// </summary>
        public void SetSelection( List<Point> points, bool clear_existing )
        {
            if ( clear_existing )
            {
                for ( int x = 0; x < _block.Length; x++ )
                {
                    _block[x].Fill = _PointColourNotSelected;
                }
            }
            for ( int x = 0; x < _block.Length; x++ )
            {
                foreach ( Point p in points )
                {
                    if ( ((Point)_block[x].Tag).X == p.X && ((Point)_block[x].Tag).Y == p.Y )
                    {
                        _block[x].Fill = _PointColourSelected;
                    }
                }
            }
        }
        /// <summary>
        /// Undoes one step at once, then one more per timer tick until StopUndo.
        /// </summary>
        public void StartUndo()
        {
            Undo();
            // After the immediate Undo, each 250 ms tick undoes one more step, so holding the undo
            // element for one second undoes about five steps.
            this._t_undo.Interval = TimeSpan.FromMilliseconds(250);
            this._t_undo.Tick += this._t_undo_Tick;
            this._t_undo.Start();
        }
    }
}
