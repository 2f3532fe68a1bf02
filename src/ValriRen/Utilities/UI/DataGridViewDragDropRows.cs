/*
 * Lets the user reorder the rows of a given DataGridView by dragging them with the left mouse
 * button. The constructor hooks four grid events. MouseDown records the pressed row and a small
 * box around the cursor, and MouseMove starts a drag carrying that row once the cursor leaves the
 * box. DragOver accepts any drag as a move, and DragDrop removes the row from its recorded index
 * and inserts it at the row under the cursor. The pressed-row index is state shared between
 * MouseDown and DragDrop.
 */
using System;
using ValriRen.Utilities.UI;
using System.Windows.Forms;
using System.Drawing;

namespace ValriRen.Utilities.UI
{
    public class DataGridViewDragDropRows
    {
        /// <summary>
        /// Area around the press point that the cursor must leave before a drag starts;
        /// Rectangle.Empty means the press was not on a row.
        /// </summary>
        private Rectangle dragBoxFromMouseDown;
        private int rowIndexFromMouseDown;
        private int rowIndexOfItemUnderMouseToDrop;
        private DataGridView _data_grid_view;

        public DataGridViewDragDropRows(DataGridView data_grid_view)
        {
            _data_grid_view = data_grid_view;
            // Without AllowDrop the grid raises no DragOver or DragDrop events, so the handlers
            // below would never run.
            _data_grid_view.AllowDrop = true;
            _data_grid_view.MouseMove += new System.Windows.Forms.MouseEventHandler(_data_grid_view_MouseMove);
            _data_grid_view.MouseDown += new System.Windows.Forms.MouseEventHandler(_data_grid_view_MouseDown);

            _data_grid_view.DragOver += new DragEventHandler(_data_grid_view_DragOver);
            _data_grid_view.DragDrop += new DragEventHandler(_data_grid_view_DragDrop);
        }

        private void _data_grid_view_DragDrop(object sender, DragEventArgs e)
        {
            // DragEventArgs carries screen coordinates, so they are converted to grid client
            // coordinates before hit testing.
            System.Drawing.Point clientPoint = _data_grid_view.PointToClient(new System.Drawing.Point(e.X, e.Y));
            rowIndexOfItemUnderMouseToDrop = _data_grid_view.HitTest(clientPoint.X, clientPoint.Y).RowIndex;

            if (e.Effect == DragDropEffects.Move)
            {
                DataGridViewRow rowToMove = e.Data.GetData(typeof(System.Windows.Forms.DataGridViewRow)) as DataGridViewRow;

                // Counts only real rows. With AllowUserToAddRows the last row is the new-row
                // placeholder, so with 5 rows shown only indices 0 to 3 are accepted as source or
                // target.
                int tempcount = _data_grid_view.Rows.Count;
                if (_data_grid_view.AllowUserToAddRows == true)
                {
                    tempcount = _data_grid_view.Rows.Count - 1;
                }
                //If the drop location and the initial dragged row from location are valid...
                if (rowToMove != null && rowIndexFromMouseDown > -1 && rowIndexOfItemUnderMouseToDrop > -1 && rowIndexOfItemUnderMouseToDrop < tempcount && rowIndexFromMouseDown < tempcount)
                {
                    //remove the row from it's current location and insert it into the drop location instead.
                    _data_grid_view.Rows.RemoveAt(rowIndexFromMouseDown);
                    _data_grid_view.Rows.Insert(rowIndexOfItemUnderMouseToDrop, rowToMove);
                }
            }
        }

        private void _data_grid_view_DragOver(object sender, DragEventArgs e)
        {
            // Every drag over the grid is offered as a move; DragDrop then ignores data that is
            // not a DataGridViewRow.
            e.Effect = DragDropEffects.Move;
        }

        private void _data_grid_view_MouseDown(object sender, MouseEventArgs e)
        {
            rowIndexFromMouseDown = _data_grid_view.HitTest(e.X, e.Y).RowIndex;
            if(rowIndexFromMouseDown != -1)
            {
                // Get the size of a drag operation
                Size dragSize = SystemInformation.DragSize;

                // Create a rectangle using the DragSize, with the mouse position being at the center of the rectangle.                
                dragBoxFromMouseDown = new Rectangle(new System.Drawing.Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else dragBoxFromMouseDown = Rectangle.Empty;
        }

        private void _data_grid_view_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
                if(dragBoxFromMouseDown != Rectangle.Empty && !dragBoxFromMouseDown.Contains(e.X, e.Y)) 
                {
                    // The drag starts only after the cursor leaves the box, so small jitter during
                    // a click does not begin one; the pressed row is the drag data that DragDrop
                    // reads back.
                    DragDropEffects dropEffect = _data_grid_view.DoDragDrop(
                        _data_grid_view.Rows[rowIndexFromMouseDown],
                        DragDropEffects.Move);
                }
        }
    }
}
