/*
 * Shows a modal list of choices and hands back the one the user picks through Selection and
 * SelectecItem, with DialogResult true on a pick and false on Close. Items come either from a
 * caller's list or from plain strings. Only those whose MenuItemVisible is Visible are copied into
 * the observable collection bound to the list box. Ctrl+A flips every item's hidden-item override
 * and rebuilds that collection, so items marked Hidden appear or vanish together. An item whose
 * selection is the string or enum value menutitle, in any case, is drawn bold as a heading, gets
 * no button and cannot be chosen. Header text, close text, font size and title bar are read from
 * properties when the window loads, so they can be set after construction.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ValriRen.NVR.UI
{
    public partial class SelectionMenu : Window
    {
        /// <summary>
        /// The subset of _items currently shown; it is only ever cleared and refilled from _items.
        /// </summary>
        ObservableCollection<ConfigurationMenuiItem> _odata = new ObservableCollection<ConfigurationMenuiItem>();
        /// <summary>
        /// Every item passed in, hidden or not; Ctrl+A rebuilds the shown list from this.
        /// </summary>
        private List<ConfigurationMenuiItem> _items = new List<ConfigurationMenuiItem>();

        public object Selection { get; set; }
        public bool ShowWindowTitle { get; set; }
        public string MenuHeader { get; set; }
        public string CloseButtonText { get; set; }
        /// <summary>
        /// -1, the default, copies the close button's font size to the header; a positive value is
        /// used as is; zero or any other negative value leaves the XAML size.
        /// </summary>
        public int MenuHeaderFontSize { get; set; }
        public ConfigurationMenuiItem SelectecItem { get; set; }

        public SelectionMenu(List<ConfigurationMenuiItem> items, bool size_height_tocontents = false, string header = "Menu")
        {
            InitializeComponent();
            _SelectionMenu(items, size_height_tocontents, header);
        }
        /// <summary>
        /// Each string's index becomes its Selection, so choosing the third string returns the
        /// boxed int 2.
        /// </summary>
        public SelectionMenu(string header, params string[] menu_items)
        {
            InitializeComponent();

            var items = new List<ConfigurationMenuiItem>();
            for (int i = 0; i < menu_items.Length; i++)
            {
                items.Add(new ConfigurationMenuiItem(i, menu_items[i]));
            }

            _SelectionMenu(items, true, header);
        }

        private void _SelectionMenu(List<ConfigurationMenuiItem> items, bool size_height_tocontents, string menu_header)
        {
            CloseButtonText = "Close";
            MenuHeader = menu_header;
            ShowWindowTitle = true;
            MenuHeaderFontSize = -1;

            if (size_height_tocontents)
            {
                // Grows with the item count, hidden items included: four items give 150 + 4 × 50 =
                // 350.
                Height = 150 + (items.Count * 50);
            }
            _items = items;
            for (int i = 0; i < items.Count; i++)
            {
                if (_items[i].MenuItemVisible == Visibility.Visible)
                    _odata.Add(items[i]);
            }
            listBoxMenuItems.DataContext = _odata;
            // PreviewKeyDown on the window sees Ctrl+A before child controls handle the key.
            PreviewKeyDown += new System.Windows.Input.KeyEventHandler(WindowConfiguration_PreviewKeyDown);
            Loaded += SelectionMenu_Loaded;
        }
        /// <summary>
        /// Reads MenuItems.xml through the XML serializer helper and turns a null result into an
        /// empty list, so a returned list is never null.
        /// </summary>
        public static List<ExternalExeMenuItem> GetExternalExeMenuItems()
        {
            var os = new ValriRen.Utilities.XML.Serialize();
            var fn = "MenuItems.xml";
            var items = os.FromDisk<List<ExternalExeMenuItem>>(fn);
            if (items == null)
            {
                items = new List<ExternalExeMenuItem>();
            }
            return items;
        }
        private void SelectionMenu_Loaded(object sender, RoutedEventArgs e)
        {
            if (ShowWindowTitle == false)
            {
                // Removes the title bar; this happens only when ShowWindowTitle is false at load
                // time.
                WindowStyle = System.Windows.WindowStyle.None;
            }

            txtBlockMenuHeader.Text = MenuHeader;
            btnClose.Content = CloseButtonText;

            if (MenuHeaderFontSize > 0)
            {
                txtBlockMenuHeader.FontSize = MenuHeaderFontSize;
            }
            if (MenuHeaderFontSize == -1)
            {
                // same as button close
                txtBlockMenuHeader.FontSize = btnClose.FontSize;
            }


        }


        /// <summary>
        /// Each ToggleHidden flips one item's override; clearing and refilling _odata is what adds
        /// or removes rows from the bound collection.
        /// </summary>
        private void WindowConfiguration_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // unhide / hide options
            if (ValriRen.NVR.Utilities.General.IsCtrlAPressed())
            {
                foreach (var item in _items)
                {
                    item.ToggleHidden();
                }
                _odata.Clear();
                for (int i = 0; i < _items.Count; i++)
                {
                    if (_items[i].MenuItemVisible == Visibility.Visible)
                        _odata.Add(_items[i]);
                }
            }
        }
        /// <summary>
        /// Ignores an empty selection and heading rows; otherwise stores the item's Selection and
        /// the item itself, and setting DialogResult closes the dialog.
        /// </summary>
        private void MenuButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            if (listBoxMenuItems.SelectedItem != null)
            {
                var item = (ConfigurationMenuiItem)listBoxMenuItems.SelectedItem;
                if (item.IsMenuTitle() == false)
                {
                    Selection = item.Selection;
                    SelectecItem = item;
                    DialogResult = true;
                }
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #region ConfigurationMenuiItem class
        /// <summary>
        /// One menu entry: Selection is what the caller gets back and SelectionDescription is the
        /// text shown, while the other properties are computed from these for binding.
        /// </summary>
        public class ConfigurationMenuiItem : INotifyPropertyChanged
        {
            #region Properties

            public string SelectionDescription { get; set; }
            public object Selection { get; set; }
            public System.Windows.FontWeight SelectionFontWeight
            {
                get
                {
                    System.Windows.FontWeight ret = System.Windows.FontWeights.Normal;
                    if (_IsMenuTitle(Selection))
                    {
                        ret = System.Windows.FontWeights.Bold;
                    }
                    return ret;
                }
                // The setter discards any value; the weight always follows Selection.
                set { }
            }

            #region hidden items
            public bool Hidden { get; set; }
            /// <summary>
            /// Per-item override flipped by Ctrl+A; while true, Hidden items collapse, and while
            /// false they show.
            /// </summary>
            bool _allow_hidden = true;
            /// <summary>
            /// Hidden false gives Visible; Hidden true gives Collapsed until the first toggle, then
            /// Visible, then Collapsed again on the next toggle, and so on.
            /// </summary>
            public System.Windows.Visibility MenuItemVisible
            {
                get
                {
                    System.Windows.Visibility ret = System.Windows.Visibility.Collapsed;
                    if (!Hidden)
                    {
                        ret = System.Windows.Visibility.Visible;
                    }
                    else // hidden item
                    {
                        if (_allow_hidden)
                        {
                            ret = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            ret = System.Windows.Visibility.Visible;
                        }
                    }
                    return ret;
                }
                set { }
            }
            #endregion


            /// <summary>
            /// Collapsed for heading rows, so they offer no button to choose them.
            /// </summary>
            public System.Windows.Visibility ButtonVisible
            {
                get
                {
                    System.Windows.Visibility ret = System.Windows.Visibility.Collapsed;
                    if (!_IsMenuTitle(Selection))
                    {
                        ret = System.Windows.Visibility.Visible;
                    }
                    return ret;
                }
                set { }
            }
            #endregion

            #region constructors
            public ConfigurationMenuiItem()
            {
                Hidden = false;
            }
            public ConfigurationMenuiItem(object selection, string description)
            {
                Selection = selection;
                SelectionDescription = description;
                Hidden = false;
            }
            public ConfigurationMenuiItem(object selection, string description, bool hidden)
            {
                Selection = selection;
                SelectionDescription = description;
                Hidden = hidden;
            }
            #endregion

            #region IsMenuTitle - used to just display title of the menu
            private bool _IsMenuTitle(object selection)
            {
                bool ret = false;
                // Only a value of type string or an enum is checked; MenuTitle or MENUTITLE match
                // after lower-casing, while an int never does.
                if (selection.GetType() == typeof(string))
                {
                    ret = ((string)selection).ToLower() == "menutitle";
                }
                else if (selection.GetType().IsEnum)
                {
                    ret = selection.ToString().ToLower() == "menutitle";
                }
                return ret;
            }
            public bool IsMenuTitle()
            {
                var ret = _IsMenuTitle(Selection);
                return ret;
            }
            #endregion

            public void ToggleHidden()
            {
                _allow_hidden = !_allow_hidden;
                // Tells bound views that MenuItemVisible changed; the owning window also rebuilds
                // its collection.
                OnPropertyChanged("MenuItemVisible");
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string name)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
        }
        #endregion

        #region ExternalExeMenuItem class
        /// <summary>
        /// Shape of each entry that GetExternalExeMenuItems reads from MenuItems.xml.
        /// </summary>
        [Serializable]
        public class ExternalExeMenuItem
        {
            public string MenuTitle { get; set; }
            public string Filename { get; set; }
            public bool AllowTopMost { get; set; }
            public bool Enabled { get; set; }
            public int Section { get; set; }
        }
        #endregion

        /// <summary>
        /// Moves the list box selection onto the clicked row, so the select handler acts on the row
        /// whose button was pressed.
        /// </summary>
        private void btnItem_MouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Select the clicked item in the listbox.
            var dc = ((System.Windows.FrameworkElement)sender).DataContext as ConfigurationMenuiItem;
            if (dc != null)
            {
                listBoxMenuItems.SelectedItem = dc;
            }
        }

        private void listBoxMenuItems_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // The select handler never reads its arguments, so null event data is enough, and
                // Enter and double-click act like the row button.
                MenuButtonSelect_Click(sender, null);
            }
        }

        private void listBoxMenuItems_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MenuButtonSelect_Click(sender, null);
        }


    }
}
