/*
 * Supplies custom editors and choice lists for properties shown in the Xceed WPF PropertyGrid.
 * Each ITypeEditor builds a control for one PropertyItem and either binds it to the item's Value
 * or uses event handlers that write selections back. The IItemsSource classes return the values a
 * drop-down may offer. The two template editors receive delegates at construction and call them to
 * fetch camera names or device property names and values. The associated-combo editor keeps its
 * controls in instance fields and stores the selection in a two-entry string list held in the key
 * combo box's Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.Primitives;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using ValriRen.NVR.UI.FileFolderBrowser;
using ItemCollection = Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection;

namespace ValriRen.NVR
{
    /// <summary>
    /// Shows the value as text that cannot be edited; the OneWay binding means nothing typed or set
    /// on the control flows back to Value.
    /// </summary>
    public class ReadOnlyTextEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            var textBlock = new TextBox();
            textBlock.IsReadOnly = true;

            // The binding uses the PropertyItem itself as source with path "Value"; both
            // validation flags make binding exceptions and IDataErrorInfo errors appear on the
            // control.
            var binding = new Binding("Value");
            binding.Source = propertyItem;
            binding.ValidatesOnExceptions = true;
            binding.ValidatesOnDataErrors = true;
            binding.Mode = BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(textBlock, TextBox.TextProperty, binding);

            return textBlock;
        }
    }

    /// <summary>
    /// The same binding as the read-only editor, but TwoWay and targeting
    /// BindablePasswordBox.PasswordProperty, so text typed in the box is written back to Value.
    /// </summary>
    public class PasswordTextEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            var textBlock = new BindablePasswordBox();

            var binding = new Binding("Value");
            binding.Source = propertyItem;
            binding.ValidatesOnExceptions = true;
            binding.ValidatesOnDataErrors = true;
            binding.Mode = BindingMode.TwoWay;
            System.Windows.Data.BindingOperations.SetBinding(textBlock, BindablePasswordBox.PasswordProperty, binding);

            return textBlock;
        }
    }

    /// <summary>
    /// Treats Value as a collection and binds it as the items of a ComboBox; OneWay means the
    /// user's choice is never written back to the property.
    /// </summary>
    public class ReadOnlyListBoxEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            var comboBox = new ComboBox();

            var binding = new Binding("Value");
            binding.Source = propertyItem;
            binding.ValidatesOnExceptions = true;
            binding.ValidatesOnDataErrors = true;
            binding.Mode = BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(comboBox, ComboBox.ItemsSourceProperty, binding);

            // The first entry is selected only if the bound collection already yields items at
            // this point; a null or empty Value leaves nothing selected.
            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }

            return comboBox;
        }
    }

    /// <summary>
    /// Copies the strings from GetSupportedResolutions(false) into the grid's collection in the
    /// order they are returned.
    /// </summary>
    public class ResolutionItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            List<string> resolutions = ValriRen.NVR.Utilities.General.GetSupportedResolutions(false);
            var col = new ItemCollection();
            for (int i = 0; i < resolutions.Count; i++)
            {
                col.Add(resolutions[i]);
            }

            return col;
        }
    }

    /// <summary>
    /// Differs from ResolutionItemsSource only by passing true to GetSupportedResolutions.
    /// </summary>
    public class ResolutionItemsSourceEx : IItemsSource
    {
        public ItemCollection GetValues()
        {
            List<string> resolutions = ValriRen.NVR.Utilities.General.GetSupportedResolutions(true);
            var col = new ItemCollection();
            for (int i = 0; i < resolutions.Count; i++)
            {
                col.Add(resolutions[i]);
            }

            return col;
        }
    }

    /// <summary>
    /// Offers the integers 1 through 30 inclusive as int values, not strings.
    /// </summary>
    public class FrameRateItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            var col = new ItemCollection();
            for (int i = 1; i <= 30; i++)
            {
                col.Add(i);
            }

            return col;
        }
    }

    /// <summary>
    /// A fixed list of split counts, stored as strings in ascending order.
    /// </summary>
    public class ScreenSplitItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            var col = new ItemCollection();
            col.Add("1");
            col.Add("4");
            col.Add("6");
            col.Add("9");
            col.Add("10");
            col.Add("16");
            col.Add("36");

            return col;
        }
    }

    /// <summary>
    /// i &lt; 31 gives the same 1 to 30 int range as FrameRateItemsSource.
    /// </summary>
    public class VideoQualityItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            var col = new ItemCollection();
            for (int i = 1; i < 31; i++)
            {
                col.Add(i);
            }

            return col;
        }
    }

    /// <summary>
    /// Lays out a stretching TextBox, two-way bound to Value, in the first column and a 30-wide
    /// "..." button in an auto-sized second column. Both dialog paths in the click handler pick
    /// folders.
    /// </summary>
    public class FilePickerEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            var pickerGrid = new Grid();
            pickerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            pickerGrid.ColumnDefinitions.Add(new ColumnDefinition{ Width = GridLength.Auto });

            var editor = new TextBox();
            editor.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            var binding = new Binding("Value");
            binding.Source = propertyItem;
            binding.Mode = BindingMode.TwoWay;
            System.Windows.Data.BindingOperations.SetBinding(editor, TextBox.TextProperty, binding);

            var button = new Button();
            button.Width = 30;
            button.Content = "...";
            // The Tag carries the PropertyItem so the click handler knows which property to
            // update.
            button.Tag = propertyItem;
            button.Click += new RoutedEventHandler(button_Click);
            Grid.SetColumn(button, 1);

            pickerGrid.Children.Add(editor);
            pickerGrid.Children.Add(button);

            return pickerGrid;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Returns silently if the sender's Tag is not a PropertyItem.
            var pi = (sender as Button).Tag as PropertyItem;
            if (pi == null) return;

            bool isConfigurationOnRemoteClient = false;
            var aco = pi.Instance as ApplicationConfigurationObject;
            if (aco != null)
                isConfigurationOnRemoteClient = aco.IsConfigurationOnRemoteClient;

            // The custom browser is used only when the edited object is an
            // ApplicationConfigurationObject flagged as remote and it has a property bag; every
            // other case falls back to the WinForms folder dialog.
            if (isConfigurationOnRemoteClient && aco.TypeEditorPropertyBag != null)
            {
                var browser = new WindowFileBrowser();
                // The UI helper and, below, the owner window are read from the bag by key, with
                // null when absent.
                browser.FileBrowserUIHelper = aco.TypeEditorPropertyBag.Get<IFileBrowserUIHelper>("filefolderbrowseruihelper", null); 

                browser.ShowCreateFolderButton = true;
                browser.ShowDeleteButton = true;
                browser.ShowRenameButton = true;
                // Restricts the listing to folders and drives.
                browser.DisplayMode = FileBrowserDisplayItemType.Folders | FileBrowserDisplayItemType.Drives;
                browser.Owner = aco.TypeEditorPropertyBag.Get<Window>("owner", null); ;
                browser.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Only a true dialog result writes the chosen path into Value.
                if (browser.ShowDialog().Value)
                    pi.Value = browser.SelectedItem.Path;
            }
            else
            {
                var fb = new System.Windows.Forms.FolderBrowserDialog();
                fb.ShowNewFolderButton = true;
                // Any result other than Cancel writes SelectedPath into Value.
                if (fb.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
                    pi.Value = fb.SelectedPath;
            }
        }
    }

    /// <summary>
    /// Edits a List&lt;int&gt; of camera IDs through a checkable drop-down whose entries come from
    /// the ID-to-name dictionary returned by the delegate.
    /// </summary>
    public class CheckedComboBoxCameraListEditorTemplate : ITypeEditor
    {
        Func<bool, Dictionary<int, string>> _getcameradata = null;

        public CheckedComboBoxCameraListEditorTemplate(Func<bool, Dictionary<int, string>> getcameradata) 
        {
            _getcameradata = getcameradata;
        }

        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var combobox = new Xceed.Wpf.Toolkit.CheckComboBox();

            // For any other Value type the combo box stays empty and has no selection handler,
            // though the Select button is still added.
            if (propertyItem.Value is List<int>)
            {
                // The handler is attached before the initial checks are added, but Tag is set only
                // afterwards, so events raised while loading see a null Tag and leave the list
                // unchanged.
                combobox.ItemSelectionChanged += combobox_ItemSelectionChanged;

                var checked_cams = (List<int>)propertyItem.Value;
                // The delegate is called with false; it decides what that flag means.
                var d = _getcameradata.Invoke(false);
                foreach (var kvp in d)
                {
                    CameraDataItem new_data_item = new CameraDataItem(kvp.Key, kvp.Value);
                    combobox.Items.Add(new_data_item);
                    if (checked_cams.Contains(kvp.Key))
                    {
                        combobox.SelectedItems.Add(new_data_item);
                    }
                }

                // Tag holds the same list object as Value, so the selection handler changes the
                // property's list in place instead of assigning a new Value.
                combobox.Tag = checked_cams;
            }

            grid.Children.Add(combobox);

            var select_btn = new Button();
            select_btn.Width = 50;
            select_btn.Content = "Select";
            select_btn.Tag = combobox;
            // One button toggles between selecting all cameras and clearing them.
            select_btn.Click += new RoutedEventHandler(button_Click);

            grid.Children.Add(select_btn);
            Grid.SetColumn(select_btn, 1);

            return grid;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            var c = (Xceed.Wpf.Toolkit.CheckComboBox)btn.Tag;

            // The toggle state lives in the button's label: the first click checks every item and
            // relabels it "Clear", the next click unchecks all and restores "Select".
            if ((string)btn.Content == "Clear")
            {
                c.SelectedItems.Clear();
                btn.Content = "Select";
            }
            else
            {
                foreach (var item in c.Items)
                {
                    c.SelectedItems.Add(item);                    
                }
                btn.Content = "Clear";
            }
        }

        /// <summary>
        /// Rebuilds the whole ID list from the current selection on every change; checking cameras
        /// 2 and then 5 leaves the list as [2, 5], in SelectedItems order.
        /// </summary>
        void combobox_ItemSelectionChanged(object sender, Xceed.Wpf.Toolkit.Primitives.ItemSelectionChangedEventArgs e)
        {
            var cb = (Xceed.Wpf.Toolkit.CheckComboBox)sender;
            var checked_cams = (List<int>)cb.Tag;
            if (checked_cams != null)
            {
                checked_cams.Clear();
                foreach (CameraDataItem item in cb.SelectedItems)
                {
                    checked_cams.Add(item.ID);
                }
            }
        }

        /// <summary>
        /// Pairs an ID with its name; ToString returns Name so the drop-down shows names while the
        /// handler reads ID.
        /// </summary>
        class CameraDataItem
        {
            public int ID { get; set; }
            public string Name { get; set; }

            public CameraDataItem(int id, string name)
            {
                ID = id;
                Name = name;
            }

            public override string ToString()
            {
                return Name;
            }
        }
    }

    /// <summary>
    /// Edits a List&lt;string&gt; holding [property name, property value]; the key combo lists
    /// names from the first delegate and the value combo lists values for the chosen name from the
    /// second. Empty strings mean unset, and the check box turns the pair off.
    /// </summary>
    public class AssociatedComboBoxEditorTemplate : ITypeEditor
    {
        ComboBox _comboboxKey;
        ComboBox _comboboxValues;
        CheckBox _check_box;

        Func<List<string>> _getDeviceProperties = null;
        Func<string, List<string>> _getDevicePropertyValues = null;

        public AssociatedComboBoxEditorTemplate(Func<List<string>> getDeviceProperties, Func<string, List<string>> getDevicePropertyValues)
        {
            _getDeviceProperties = getDeviceProperties;
            _getDevicePropertyValues = getDevicePropertyValues;        
        }

        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            var grid = new Grid();

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var check_box = new CheckBox();
            check_box.VerticalAlignment = VerticalAlignment.Center;
            check_box.IsChecked = true;
            check_box.Click += check_box_Click;
            grid.Children.Add(check_box);

            var comboboxKey = new ComboBox();
            comboboxKey.HorizontalAlignment = HorizontalAlignment.Stretch;
            grid.Children.Add(comboboxKey);
            Grid.SetColumn(comboboxKey, 1);
            comboboxKey.SelectionChanged += comboboxKey_SelectionChanged;

            var comboboxValues = new ComboBox();
            comboboxValues.HorizontalAlignment = HorizontalAlignment.Stretch;
            grid.Children.Add(comboboxValues);
            Grid.SetColumn(comboboxValues, 2);
            comboboxValues.SelectionChanged += comboboxValues_SelectionChanged;

            // These fields are overwritten by every ResolveEditor call and the handlers use them,
            // so an instance works with the editor it built last.
            _comboboxKey = comboboxKey;
            _comboboxValues = comboboxValues;
            _check_box = check_box;

            // Tag keeps the same list object as Value, so writes to data[0] and data[1] change the
            // property's list in place.
            _comboboxKey.Tag = propertyItem.Value;

            _PopulatePropertyNames(comboboxKey);
            // Passing true lets the method uncheck the box when either stored entry is empty.
            _SelectInitialValues(true);

            return grid;
        }

        /// <summary>
        /// Checking re-enables both combos and restores a selection; unchecking disables them,
        /// clears both selections and blanks both list entries.
        /// </summary>
        private void check_box_Click(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            if (cb.IsChecked.Value)
            {
                _comboboxKey.IsEnabled = true;
                _comboboxValues.IsEnabled = true;
                _SelectInitialValues(false);
            }
            else
            {
                _comboboxKey.IsEnabled = false;
                _comboboxValues.IsEnabled = false;

                // Clearing the value combo fires its handler, which writes an empty string to
                // data[1]; the key handler ignores a null selection.
                _comboboxKey.SelectedItem = null;
                _comboboxValues.SelectedItem = null;

                // Indexes 0 and 1 are used without padding the list first; on the initial path
                // _SelectInitialValues has already padded it.
                var data = (List<string>)_comboboxKey.Tag;
                data[0] = string.Empty;
                data[1] = string.Empty;
            }
        }

        private void comboboxValues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = (List<string>)_comboboxKey.Tag;
            _CheckData(ref data);

            if (((ComboBox)sender).SelectedItem != null)
            {
                data[1] = (string)((ComboBox)sender).SelectedItem;
            }
            else
                data[1] = string.Empty;
        }

        /// <summary>
        /// Ensures the list has at least two entries, e.g. ["Zoom"] becomes ["Zoom", ""]. A null
        /// list is replaced by a new one stored only in Tag, not in the property's Value.
        /// </summary>
        private void _CheckData(ref List<string> data)
        {
            if (data == null)
            {
                data = new List<string>();
                _comboboxKey.Tag = data;
            }

            if (data.Count == 0)
            {
                data.Add(string.Empty);
                data.Add(string.Empty);
            }
            if (data.Count == 1)
            {
                data.Add(string.Empty);
            }
        }

        /// <summary>
        /// Choosing a name reloads the value list and selects its first entry, which fires the
        /// value handler and sets data[1]; then the name is stored in data[0].
        /// </summary>
        private void comboboxKey_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedItem != null)
            {
                _PopulatePropertyValues(_comboboxValues, (string)((ComboBox)sender).SelectedItem);
                _comboboxValues.SelectedIndex = 0;

                var data = (List<string>)_comboboxKey.Tag;
                _CheckData(ref data);

                data[0] = (string)((ComboBox)sender).SelectedItem;
            }
        }

        private void _PopulatePropertyNames(ComboBox comboboxKey)
        {
            List<string> dpnames = _getDeviceProperties.Invoke();

            comboboxKey.Items.Clear();

            foreach (var name in dpnames)
                comboboxKey.Items.Add(name);
        }

        private void _PopulatePropertyValues(ComboBox comboboxValues, string property_name)
        {
            List<string> dpvalues = _getDevicePropertyValues.Invoke(property_name);

            comboboxValues.Items.Clear();

            foreach (var name in dpvalues)
                comboboxValues.Items.Add(name);
        }

        /// <summary>
        /// Restores the stored name and value in the combos, falling back to the first entry when a
        /// stored string is not in a list.
        /// </summary>
        private void _SelectInitialValues(bool do_checkbox)
        {
            var data = (List<string>)_comboboxKey.Tag;
            _CheckData(ref data);

            if (do_checkbox)
            {
                // For example ["Zoom", ""] unchecks the box and runs the uncheck path, which
                // disables the combos and blanks both entries.
                if (data[0] == string.Empty || data[1] == string.Empty)
                {
                    _check_box.IsChecked = false;
                    check_box_Click(_check_box, null);
                }
            }

            // The value is captured first because selecting the name reloads the value list and
            // selects its first entry, which overwrites data[1].
            var selectedValue = data[1];
            // Skipped when the combos were just disabled, so an unchecked editor keeps no
            // selection.
            if (_comboboxKey.IsEnabled && _comboboxKey.Items.Count > 0)
            { 
                _comboboxKey.SelectedItem = data[0];
                if (_comboboxKey.SelectedItem == null)
                    _comboboxKey.SelectedIndex = 0;
            }

            if (_comboboxValues.IsEnabled && _comboboxValues.Items.Count > 0)
            {
                _comboboxValues.SelectedItem = selectedValue;
                if (_comboboxValues.SelectedItem == null)
                    _comboboxValues.SelectedIndex = 0;
            }
        }
    }
}
