using ValriRen.NVR.DeviceDiscovery;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowSelectStream.xaml
    /// </summary>
    public partial class WindowSelectStream : Window
    {
        /// <summary>
        /// StreamType and URL are read from the wrapped stream each time the grid asks.
        /// </summary>
        public class DisplayStream //to put in rows for the DataGrid of strean information
        {
            DeviceMediaStream _devicestream;

            public DeviceMediaStream DeviceStream //the data it references
            {
                get
                {
                    return _devicestream;
                }
            }
            public string StreamType
            {
                get
                {
                    return _devicestream.Scheme.ToString();
                }
            }
            public string URL
            {
                get
                {
                    return _devicestream.MediaStream.ToString();
                }
            }
            
            public DisplayStream(DeviceMediaStream devicestream)
            {
                _devicestream = devicestream;
            }
        }
    
        public CaptureDevice Device
        {
            get;
            set;
        }
        public IDiscoveryUIHelper DeviceDisoveryUIHelper
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor sets this to true. Set it to false before showing to list the streams
        /// already on Device without discovery.
        /// </summary>
        public bool DoStreamDiscovery //should we do stream discovery? if false then the device streams provided by the user are used
        {
            get;
            set;
        }

        List<DisplayStream> _display_streams; //rows shown in the DataGrid

        public WindowSelectStream()
        {
            //init
            _display_streams = new List<DisplayStream>();
            InitializeComponent();
            DoStreamDiscovery = true;
            this.Loaded += WindowSelectStream_Loaded;
        }
        private void WindowSelectStream_Loaded(object sender, RoutedEventArgs e)
        {
            _StartDiscovery();
        }
        /// <summary>
        /// Device must be set before the window loads.
        /// </summary>
        void _StartDiscovery()
        {
            CaptureDevice found_device = null;

            _display_streams.Clear(); //start with no streams

            //show device streams
            if (DoStreamDiscovery) //do steam discovery or use a preselected device stream
            {
                // The existing streams are cleared before discovery, so they are gone even if
                // discovery returns null.
                Device.MediaStreams.Clear(); //start with no media streams
                found_device = DeviceDisoveryUIHelper.GetDeviceSteams(Device, true, this); //host not lost
            }
            else //use the predefined media streams (setting this class on a managed server remote NVR channel)
            {
                found_device = Device;
            }

            if (found_device != null)
            {
                // The device returned by discovery replaces Device, and it is what
                // ButtonSelect_Click updates.
                Device = found_device;
                foreach (DeviceMediaStream stream in Device.MediaStreams)
                {
                    _display_streams.Add(new DisplayStream(stream));
                }
                //this is for refreshing the UI, binding the data to the UI not update itself by the way
                DataGridDevices.DataContext = null;
                DataGridDevices.DataContext = _display_streams;
            }
            else //no streams found
            {
                // Closes a dialog opened with ShowDialog with a false result, straight from
                // Loaded.
                this.DialogResult = false;
            }
        }
        private void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected the button does nothing and the window stays open.
            if (DataGridDevices.SelectedItem != null)
            {
                DisplayStream selected_stream = (DisplayStream)DataGridDevices.SelectedItem;

                Device.SelectedMediaStreamID = selected_stream.DeviceStream.ID; //important to set selected to this device, (on MediaDeviceBase will manage multiple streams), otheriwse sub class should handle determining a selected stream correctly

                this.DialogResult = true;
            }
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
