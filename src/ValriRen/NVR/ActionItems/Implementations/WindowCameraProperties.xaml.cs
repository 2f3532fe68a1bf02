/*
 * Lets the user pick a camera, one of its device property names and a value for that property, and
 * returns the three choices through public properties when the dialog is accepted. The caller sets
 * CameraPropertyLookup, and can set the Selected properties as initial choices, before the window
 * loads. On Loaded the camera and property-name lists are filled from the lookup and the initial
 * choices are applied. Changing the property name refills the value list from the lookup. Save
 * copies the current selections back only when all three lists have a selection.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.ActionItems.Implementations
{
    /// <summary>
    /// Interaction logic for WindowCameraProperties.xaml
    /// </summary>
    public partial class WindowCameraProperties : Window
    {
        public int SelectedCameraID { get; set; }
        public string SelectedPropertyName { get; set; }
        public string SelectedPropertyValue { get; set; }
        /// <summary>
        /// Must be set before the window loads, because the Loaded handler and the property-name
        /// selection handler call it without checking for null.
        /// </summary>
        public IActionItemServerSettingsAccessor CameraPropertyLookup { get; set; }

        public WindowCameraProperties()
        {
            InitializeComponent();
            // -1 marks no preselected camera; any ID that matches no listed camera makes the first
            // camera the initial choice.
            SelectedCameraID = -1;

            Loaded += WindowCameraProperties_Loaded;
            ComboBoxPropertyName.SelectionChanged += ComboBoxPropertyName_SelectionChanged;
        }

        /// <summary>
        /// Each new property name replaces the value list with that property's values and selects
        /// the first one. A null selection, such as when the name list is cleared, leaves the
        /// values untouched.
        /// </summary>
        void ComboBoxPropertyName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboBoxPropertyName.SelectedItem != null)
            {
                _PopulatePropertyValues((string)ComboBoxPropertyName.SelectedItem);
                ComboBoxPropertyValues.SelectedIndex = 0;
            }
        }

        private void WindowCameraProperties_Loaded(object sender, RoutedEventArgs e)
        {
            _PopupateCameras();
            _PopulatePropertyNames();

            // Runs after both lists are filled so the initial choices can be matched against their
            // items.
            _SelectInitialValues();
        }

        private void _SelectInitialValues()
        {
            // ----> Camera

            if(ComboBoxCamera.Items.Count > 0)
            {
                foreach (CameraData cam_data in ComboBoxCamera.Items)
                {
                    // Camera IDs come from dictionary keys, so at most one item can match.
                    if (cam_data.ID == SelectedCameraID)
                    {
                        ComboBoxCamera.SelectedItem = cam_data;
                    }
                }

                if(ComboBoxCamera.SelectedItem == null)
                {
                    ComboBoxCamera.SelectedIndex = 0;
                }
            }

            // ----> Device Property Name

            if(ComboBoxPropertyName.Items.Count > 0)
            {
                // Setting the name fires SelectionChanged, which fills the value list, so the
                // values section below finds items. A name that is not in the list leaves
                // SelectedItem null, and the fallback to index 0 fires the same refill.
                ComboBoxPropertyName.SelectedItem = SelectedPropertyName;

                if(ComboBoxPropertyName.SelectedItem == null)
                {
                    ComboBoxPropertyName.SelectedIndex = 0;
                }
            }

            // ----> Device Property Values

            if(ComboBoxPropertyValues.Items.Count > 0)
            {
                ComboBoxPropertyValues.SelectedItem = SelectedPropertyValue;

                if(ComboBoxPropertyValues.SelectedItem == null)
                {
                    ComboBoxPropertyValues.SelectedIndex = 0;
                }
            }
        }

        private void _PopupateCameras()
        {
            Dictionary<int, string> cams = CameraPropertyLookup.GetDeviceInfo(true);

            ComboBoxCamera.Items.Clear();

            foreach (KeyValuePair<int, string> cam in cams)
            {
                CameraData cam_data = new CameraData(cam.Key, cam.Value);
                ComboBoxCamera.Items.Add(cam_data);
            }
        }

        private void _PopulatePropertyNames()
        {
            List<string> devProperties = CameraPropertyLookup.GetDeviceProperties();

            ComboBoxPropertyName.Items.Clear();

            foreach (string devProp in devProperties)
            {
                ComboBoxPropertyName.Items.Add(devProp);
            }
        }

        private void _PopulatePropertyValues(string property_name)
        {
            List<string> values = CameraPropertyLookup.GetDevicePropertyValues(property_name);

            ComboBoxPropertyValues.Items.Clear();

            foreach (string val in values)
            {
                ComboBoxPropertyValues.Items.Add(val);
            }
        }

        class CameraData
        {
            public int ID { get; set; }
            public string Name { get; set; }

            public CameraData(int id, string name)
            {
                this.ID = id;
                this.Name = name;
            }

            /// <summary>
            /// The camera combo box displays each item through ToString, so users see the name
            /// while the ID stays with the item.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the dialog open until every list has a selection; setting DialogResult closes
            // a window shown with ShowDialog.
            if (ComboBoxCamera.SelectedItem != null && ComboBoxPropertyName.SelectedItem != null && ComboBoxPropertyValues.SelectedItem != null)
            {
                SelectedCameraID = ((CameraData)ComboBoxCamera.SelectedItem).ID;
                SelectedPropertyName = (string)ComboBoxPropertyName.SelectedItem;
                SelectedPropertyValue = (string)ComboBoxPropertyValues.SelectedItem;
                DialogResult = true;
            }
            else
            {
                MessageBox.Show("Please Make A Selection", "Error", MessageBoxButton.OK);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
