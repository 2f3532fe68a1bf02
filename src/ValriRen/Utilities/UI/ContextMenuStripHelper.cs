/*
 * Builds a context menu for a given control whose entries are rebuilt from a list of strings every
 * time it opens. The constructor attaches one shared ContextMenuStrip to the control and also sets
 * it as the drop-down of two off-screen strips. On opening, the menu is cleared, BeforeShown
 * subscribers may replace the list by reference, and each string becomes a text item. A click
 * hides the menu and raises ItemClicked with the control and the item's text.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace ValriRen.Utilities.UI
{
    public class ContextMenuStripHelper
    {

        /// <summary>
        /// Each entry must be a string: the opening handler casts every entry with (string), so any
        /// other type throws InvalidCastException.
        /// </summary>
        private ArrayList _Items;
        public ArrayList Items
        {
            get
            {
                return _Items;
            }
            set
            {
                _Items = value;
            }
        }

        public event BeforeShownDelegate BeforeShown;
        public event ItemClickedDelegate ItemClicked;

        public ContextMenuStripHelper(Control control)
        {
            _Items = new ArrayList();
            _rightclick_contextmenustrip = new ContextMenuStrip();
            _rightclick_contextmenustrip.Opening += new CancelEventHandler(_rightclick_contextmenustrip_Opening);

            //hack to get context menu to work with text buttons
            ToolStrip toolstrip = new ToolStrip();
            ToolStripDropDownButton toolstripdropdownbutton = new ToolStripDropDownButton("Context", null, null, "Context");
            toolstrip.Items.Add(toolstripdropdownbutton);
            toolstrip.Dock = DockStyle.None;
            // A top of -1000 puts the strip outside the control's visible area while it stays
            // among the control's children.
            toolstrip.Top = -1000;
            toolstrip.Left = 0;
            toolstripdropdownbutton.DropDown = _rightclick_contextmenustrip;

            MenuStrip menustrip = new MenuStrip();
            ToolStripMenuItem toolstripmenuitem = new ToolStripMenuItem("Context", null, null, "Context");
            menustrip.Items.Add(toolstripmenuitem);
            menustrip.Dock = DockStyle.None;
            menustrip.Top = -1000;
            menustrip.Left = 0;
            // Both drop-down items point at the same strip as the control, so all three open
            // identical items.
            toolstripmenuitem.DropDown = _rightclick_contextmenustrip;

            //add contextmenu to control
            control.ContextMenuStrip = _rightclick_contextmenustrip;

            //add toolstrip
            control.Controls.Add(toolstrip);
            control.Controls.Add(menustrip);

            //let us know when something gets clicked in the context menu
            _rightclick_contextmenustrip.ItemClicked += new ToolStripItemClickedEventHandler(_rightclick_contextmenustrip_ItemClicked);

            _sender = control;

        }

        private void _rightclick_contextmenustrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            _rightclick_contextmenustrip.Visible = false;

            //now tell listeners
            if (ItemClicked != null)
            {
                // Only the text is reported, so two items with equal text cannot be told apart by
                // listeners.
                ItemClicked(_sender, e.ClickedItem.Text);
            }
        }
        

        private ContextMenuStrip _rightclick_contextmenustrip;
        private object _sender;
        private void _rightclick_contextmenustrip_Opening(object sender, CancelEventArgs e)
        {


            // Clearing first keeps items from accumulating across openings.
            _rightclick_contextmenustrip.Items.Clear();

            if (BeforeShown != null)
            {
                // Because _Items is passed by ref, a replacement list persists for later openings;
                // setting it to null leaves the menu empty.
                BeforeShown(_sender, ref _Items);
            }


            //now go through and add them as text items in the list


            if (_Items != null)
            {
                if (_Items.Count > 0)
                {
                    for (int i = 0; i < _Items.Count; i++)
                    {
                        _rightclick_contextmenustrip.Items.Add((string)_Items[i]);

                    }
                }
            }

            // The menu opens even when no items were added.
            e.Cancel = false;

        } 
    }

}
