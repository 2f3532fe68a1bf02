/*
 * Builds and shows modal selection menus. SelectMenuHelper<T> collects menu item objects in a
 * list, and callers fetch that list whole. The static SelectionMenuHelper opens a SelectionMenu
 * centred on an owner window and turns its outcome into an index. ShowDialogA does the work, and
 * the other three methods are thin wrappers over it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI
{
    public class SelectMenuHelper<T>
    {
        /// <summary>
        /// Created in the constructor and returned by reference from GetMenuItems, so a list a
        /// caller already holds also shows items added later by AddMenuItem.
        /// </summary>
        System.Collections.Generic.List<SelectionMenu.ConfigurationMenuiItem> _menuitems;
        public void AddMenuItem( T selection, string description )
        {
            _menuitems.Add(new SelectionMenu.ConfigurationMenuiItem(selection, description));
        }
        public void AddMenuItem( T selection, string description, bool hidden )
        {
            _menuitems.Add(new SelectionMenu.ConfigurationMenuiItem(selection, description, hidden));
        }
        public System.Collections.Generic.List<SelectionMenu.ConfigurationMenuiItem> GetMenuItems()
        {
            return _menuitems;
        }
        public SelectMenuHelper()
        {
            _menuitems = new System.Collections.Generic.List<SelectionMenu.ConfigurationMenuiItem>();
        }
    }
    public static class SelectionMenuHelper
    {
        public static int ShowDialogA( Window owner, string header, int header_font_size, string close_button_text, params string[] menu_items )
        {
            // Stays -1 unless the dialog reports a true result, so -1 means the menu closed
            // without a selection.
            int selection = -1;
            SelectionMenu menu = new SelectionMenu(header, menu_items) { ShowWindowTitle = false, Owner = owner, MenuHeaderFontSize = header_font_size };
            if ( !string.IsNullOrEmpty(close_button_text) )
            {
                menu.CloseButtonText = close_button_text;
            }
            menu.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            menu.SizeToContent = SizeToContent.Height;
            // An empty item list gets a fixed height of 250 after height sizing is set;
            // ShowDialogOk always takes this path.
            if ( menu_items.Length == 0 )
            {
                menu.Height = 250;
            }
            
            if ( menu.ShowDialog().Value )
            {
                selection = (int)menu.Selection;
            }
            return selection;
        }
        public static int? ShowDialogB( Window owner, string header, int header_font_size, string close_button_text, params string[] menu_items )
        {
            // Maps ShowDialogA's -1 sentinel to null; any other index, including 0, passes through
            // unchanged.
            int? selection = null;
            int result = ShowDialogA(owner, header, header_font_size, close_button_text, menu_items);
            if ( result != -1 )
            {
                selection = result;
            }
            return selection;
        }
        public static int ShowDialogYesNo( Window owner, string message )
        {
            // Offers two items, Yes and No, with Cancel as the close button text; the result is
            // ShowDialogA's index or -1.
            int result = ShowDialogA(owner, message, -1, "Cancel", "Yes", "No");
            return result;
        }
        public static void ShowDialogOk( Window owner, string message )
        {
            ShowDialogA(owner, message, -1, "Ok", new string[0]);
        }
    }
}
