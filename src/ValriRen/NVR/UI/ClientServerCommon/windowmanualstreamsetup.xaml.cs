/*
 * Lets the user pick a camera stream URL from a manufacturer and model database and turns the
 * choice into a CaptureDevice with one media stream. On load the database comes through
 * DeviceDiscoveryUIHelper, so that property has to be set before the window loads. Choosing a
 * manufacturer, typing a model or entering credentials re-runs one filter that refills the device
 * grid. Before filtering, the entered IP and credentials are pushed into the listed devices if
 * they differ from the values last applied. The Select button resolves width, height and channel
 * tags, checks the URL and closes with Device set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.UI.ClientServerCommon
{
	/// <summary>
	/// Interaction logic for WindowManualStreamSetup.xaml
	/// </summary>
	public partial class WindowManualStreamSetup : Window
	{
        public WindowManualStreamSetup()
		{
			this.InitializeComponent();
            Loaded += WindowManualStreamSetup_Loaded;
            comboManufacturer.SelectionChanged += comboManufacturer_SelectionChanged;
		}

        /// <summary>
        /// Compares the IP text box with the last applied IP, and the applied credentials with the
        /// pending ones; on any difference it copies the new values in as applied, so a second call
        /// with no edits in between returns false.
        /// </summary>
        private bool _HasChanged()
        {
            var hasChanged = false;

            if (textBoxIPAddress.Text != _ipaddress || _user != _user_new || _pass != _pass_new)
            {
                hasChanged = true;
                _ipaddress = textBoxIPAddress.Text;
                _user = _user_new;
                _pass = _pass_new;
            }

            return hasChanged;
        }

        void comboManufacturer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Emptying the applied IP makes the next _HasChanged report a change whenever the text
            // box holds any text, so devices are re-stamped for the new manufacturer.
            _ipaddress = string.Empty;
            // The filter ignores its sender and event arguments, so nulls are passed.
            textBoxModel_TextChanged(null, null);
        }

        void WindowManualStreamSetup_Loaded(object sender, RoutedEventArgs e)
        {   
            if (!string.IsNullOrWhiteSpace(_user_new) || !string.IsNullOrWhiteSpace(_pass_new))
            {
                checkBoxUseLogin.IsChecked = true;
            }

            _devices = DeviceDiscoveryUIHelper.GetManufacturerURLDatabase();

            // Distinct keeps the first occurrence of each name, so the combo follows database
            // order.
            var viewDataList = _devices.Select(m => m.Manufacturer).Distinct().ToList();

            _data = new ObservableCollection<string>(viewDataList);

            comboManufacturer.DataContext = _data;

            if (!string.IsNullOrWhiteSpace(_ipaddress))
            {
                textBoxIPAddress.Text = _ipaddress;
            }
        }

        /// <summary>
        /// No manufacturer and no model text leaves the grid empty; model text alone matches
        /// Version case-insensitively across all devices; a chosen manufacturer matches exactly and
        /// is optionally narrowed by Version, e.g. "x1" matches Version "PX100".
        /// </summary>
        private void textBoxModel_TextChanged(object sender, TextChangedEventArgs e)
        {
            var selection = (String)comboManufacturer.SelectedItem;

            List<ManufacturerDeviceURLDatabase.ManufacturerDevice> viewMData = new List<ManufacturerDeviceURLDatabase.ManufacturerDevice>();

            if (string.IsNullOrWhiteSpace(selection))
            {
                if (!string.IsNullOrWhiteSpace(textBoxModel.Text))
                {
                    this._UpdateDevices();
                  viewMData = _devices.FindAll(m => m.Version.ToLower().Contains(textBoxModel.Text.ToLower())).ToList();
                }
            }
            else
            {
                this._UpdateDevices();
                if (!string.IsNullOrWhiteSpace(textBoxModel.Text))
                {
                    viewMData = _devices.FindAll(m => m.Manufacturer == selection && m.Version.ToLower().Contains(textBoxModel.Text.ToLower())).ToList();
                }
                else
                {
                    viewMData = _devices.FindAll(m => m.Manufacturer == selection).ToList();
                }
            }

            // A fresh collection replaces the grid's DataContext on every run instead of editing
            // the old one.
            _mandata = new ObservableCollection<ManufacturerDeviceURLDatabase.ManufacturerDevice>(viewMData);

            DataGridDevices.DataContext = _mandata;          
        }

        /// <summary>
        /// Calls UpdateConnectionInfo on every device with the applied IP and credentials, and only
        /// when _HasChanged reports a change; ToList forces the lambda to run for each item.
        /// </summary>
        private void _UpdateDevices()
        {
            if (this._HasChanged())
            {
                this._devices = this._devices.Select(d =>
                    {
                        d.UpdateConnectionInfo(_ipaddress, _user, _pass);
                        return d;
                    }).ToList();
            }
        }

        private void buttonUseLogin_Click(object sender, RoutedEventArgs e)
        {
            var win = new WindowUserPass();
            // The dialog is pre-filled with the applied credentials, not the pending ones.
            win.Title = string.IsNullOrWhiteSpace(_ipaddress) ? "Manual Setup" : _ipaddress;
            win.User = _user;
            win.Pass = _pass;
            win.PreviousUserPass = DeviceDiscoveryUIHelper.GetPreviousONVIFUserPass();
            win.Owner = this;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (win.ShowDialog().Value)
            {
                if (win.IsNewUserInfo)
                {
                    // The remembered login list is written back only when the dialog reports new
                    // user information.
                    DeviceDiscoveryUIHelper.SetPreviousONVIFUserPass(win.PreviousUserPass);
                }
                _user_new = win.User;
                _pass_new = win.Pass;
                // Re-running the filter lets _HasChanged see the new pending credentials and apply
                // them to the devices.
                textBoxModel_TextChanged(null, null);

            }
        }
        /// <summary>
        /// Returns the applied IP, which follows the text box only as of the last filter run.
        /// </summary>
        public string IPAddress 
        { 
            get 
            {
                return _ipaddress; 
            } 
            set 
            {
                _ipaddress = value; 
            } 
        }

        /// <summary>
        /// Username and Password read and write the pending credentials, not the applied ones.
        /// </summary>
        public string Username
        {
            get
            {
                return _user_new;
            }
            set
            {
                _user_new = value;
            }
        }
        public string Password
        {
            get
            {
                return _pass_new;
            }
            set
            {
                _pass_new = value;
            }
        }
        /// <summary>
        /// Set as soon as a row is selected, even if the tag dialog is cancelled or the URL is
        /// rejected afterwards.
        /// </summary>
        public string SelectedURL { get; private set; }
        public CaptureDevice Device { get; set; }

        public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }

        private void buttonSelect_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridDevices.SelectedItem != null)
            {
                var selectedm = (ManufacturerDeviceURLDatabase.ManufacturerDevice)DataGridDevices.SelectedItem;

                SelectedURL = selectedm.URLFull;
                var goodURLContinue = true;

                // The extra dialog receives "true" or an empty string per field as a flag for
                // which values to ask for; after OK the same fields hold the entered values that
                // replace each tag in the URL.
                if (selectedm.ContainsAdditionalTag())
                {
                    var windowmanualstreamaddtional = new WindowManualStreamAdditional();
                    windowmanualstreamaddtional.Owner = this;
                    windowmanualstreamaddtional.WIDTH = selectedm.ContainsWidthTag() ? "true" : string.Empty;
                    windowmanualstreamaddtional.HEIGHT = selectedm.ContainsHeightTag() ? "true" : string.Empty;
                    windowmanualstreamaddtional.CHANNEL = selectedm.ContainsChannelTag() ? "true" : string.Empty;
                    windowmanualstreamaddtional.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                    if (windowmanualstreamaddtional.ShowDialog().Value)
                    {
                        SelectedURL = SelectedURL.Replace(selectedm.TagWidth, windowmanualstreamaddtional.WIDTH).Replace(selectedm.TagHeight,
                            windowmanualstreamaddtional.HEIGHT).Replace(selectedm.TagChannel, windowmanualstreamaddtional.CHANNEL);
                    }
                    else
                    {
                        // Cancelling the tag dialog stops here without any message and leaves this
                        // window open.
                        goodURLContinue = false;
                    }
                }
                 if (goodURLContinue)
                       {
                            Uri deviceURL;

                            // The Uri is built only to check the URL; a parse failure shows the
                            // IP/host error and keeps the dialog open.
                            try
                            {
                                deviceURL = new Uri(SelectedURL);
                            }
                            catch (Exception)
                            {
                                goodURLContinue = false;
                            }

                            if (goodURLContinue)
                            {
                                // A new device gets one media stream built from the URL and marks
                                // it as the selected stream; setting DialogResult closes the
                                // window.
                                Device = new CaptureDevice();
                                var mediastream = CaptureDevice.CreateMediaStream(SelectedURL);
                                Device.MediaStreams.Add(mediastream);
                                Device.SelectedMediaStreamID = mediastream.ID;
                                DialogResult = true;
                            }
                            else
                            {
                                MessageBox.Show("Invalid IP/Host Address", "Error", MessageBoxButton.OK);
                            }
                    }
                    }
            else
            {
                MessageBox.Show("Please Select A URL", "Error", MessageBoxButton.OK);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void DataGridDevices_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the grid scrolling a cell into view when it gains
            // focus.
            e.Handled = true;
        }

        private void checkBoxUseLogin_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box discards any pending credentials, so the next filter run applies
            // empty ones if earlier ones were set.
            _user_new = string.Empty;
            _pass_new = string.Empty;
        }

        ObservableCollection<string> _data = new ObservableCollection<string>();
        ObservableCollection<ManufacturerDeviceURLDatabase.ManufacturerDevice> _mandata = new ObservableCollection<ManufacturerDeviceURLDatabase.ManufacturerDevice>();
        /// <summary>
        /// Null until Loaded fills it from the database.
        /// </summary>
        List<ManufacturerDeviceURLDatabase.ManufacturerDevice> _devices = null;
        string _ipaddress = string.Empty;
        /// <summary>
        /// _user and _pass hold the credentials last applied to the devices; _user_new and
        /// _pass_new hold the pending ones from the login dialog or the Username and Password
        /// properties.
        /// </summary>
        string _user = string.Empty;
        string _pass = string.Empty;
        string _user_new = string.Empty;
        string _pass_new = string.Empty;
	}
}
