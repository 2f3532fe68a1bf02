using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowRemoteNVRManager.xaml
    /// </summary>
    public partial class WindowRemoteNVRManager : Window
    {
        /// <summary>
        /// Must be set before the window loads; the Loaded handler enumerates it and puts its items
        /// into _data, which the list binds to.
        /// </summary>
        public List<RemoteNVRChannelAssigmentDataSource> CameraAssigments
        {
            get;
            set;
        }
        public List<SampleImageSource> RemoteNVRSampleImages //contains all available channel images, do not modify this list, to list what is assigned to a channel assigment data source, see the ChannelAssigmentDataSource
        {
            get;
            set;
        }
        public string RemoteNVRHost //ip address
        {
            get;
            set;
        }
        public string RemoteNVRUser //user name
        {
            get;
            set;
        }
        public string RemoteNVRName //unique name
        {
            get;
            set;
        }

        /// <summary>
        /// Set before showing to preselect a choice. Empty or whitespace becomes 640x480 on load.
        /// Once the user picks a resolution, this holds the combo box's text, not an integer.
        /// </summary>
        public string RemoteNVRTransmitResolution //the transmit resolution, will be a string representation of the integer value or the string representation of the closest resolution, see the base camera class
        {
            get;
            set;
        }

        ObservableCollection<RemoteNVRChannelAssigmentDataSource> _data; //data context to try and correctly bind the channel assigments, so that all channels can act with eachother

        public WindowRemoteNVRManager()
        {
            //init
            _data = new ObservableCollection<RemoteNVRChannelAssigmentDataSource>();
            InitializeComponent();
            this.Loaded += WindowAnalogEncoderManager_Loaded;
        }
        private void WindowAnalogEncoderManager_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(RemoteNVRTransmitResolution))
            {
                RemoteNVRTransmitResolution = "640x480"; //set the default choice
            }

            List<string> supported_resolutions = Utilities.General.GetSupportedResolutions(true);
            foreach (string resolution in supported_resolutions)
            {
                comboBoxTransmitResolution.Items.Add(resolution);
            }

            string find_res = "640x480";
            int res = 0;
            // A bare integer is mapped to a supported resolution. Any other text, including
            // "640x480" itself, is matched to the closest supported one.
            if(int.TryParse(RemoteNVRTransmitResolution, out res))
            {
                find_res = Utilities.General.GetSupportedResolution(res);
            }
            else
            {
                find_res = Utilities.General.GetClosestSupportedResolution(RemoteNVRTransmitResolution);
            }
            // The items are added first so this selection can match one of them. Selecting fires
            // comboBoxTransmitResolution_SelectionChanged, which writes the string back to
            // RemoteNVRTransmitResolution. If find_res is not among the items, nothing is selected
            // and the property keeps its incoming value.
            comboBoxTransmitResolution.SelectedItem = find_res; //select the correct resolution

            //setup images
            ValriRen.WPF.Utilities.GraphicsHelper image_helper = new ValriRen.WPF.Utilities.GraphicsHelper();
            
            //update the UI
            textBlockRemoteNVRIPAddress.Text = RemoteNVRHost;
            textBlockRemoteNVRUsername.Text = RemoteNVRUser;
            textBlockRemoteNVRName.Text = RemoteNVRName;

            //copy existing list to an observable collection
            foreach (RemoteNVRChannelAssigmentDataSource dat in CameraAssigments)
            {
                _data.Add(dat);
            }

            //go through each channel assigment
            for (int i = 0; i < _data.Count; ++i)
            {
                // Each channel drops the camera selected on every other channel, so a camera
                // already assigned is not offered twice. With n channels this makes n*n passes;
                // channels sharing an ID do not prune each other.
                for (int j = 0; j < _data.Count; ++j)
                {
                    if (_data[i].ID != _data[j].ID)
                    {
                        _data[j].RemoveRemoteNVRCameraID(new List<int>() { _data[i].GetSelectedRemoteNVRCameraID() }); //remove the selected image of this channel assigment data source
                    }
                }
            }
            // Bound only after pruning, so the combo boxes first render the reduced lists.
            listBoxChannelAssigment.DataContext = _data; //set the data context
        }

        private void comboBoxEncoderChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //get the id of this combobox and its correspoding RemoteNVRChannelAssigmentDataSource
            int id = (int)((ComboBox)sender).Tag;
            RemoteNVRChannelAssigmentDataSource changed_item = null;
            foreach (RemoteNVRChannelAssigmentDataSource dat in _data)
            {
                if (dat.ID == id)
                {
                    changed_item = dat;
                    break;
                }
            }

            // A Tag with no matching ID leaves every channel untouched.
            if (changed_item != null)
            {
                // RemoteNVRCameras is a plain List with no change notification, so the binding is
                // cleared and reset to rebuild the combo boxes.
                listBoxChannelAssigment.DataContext = null; //set to null so it updates, TAG: PERFORMANCE

                //go through each channel assigment
                foreach (RemoteNVRChannelAssigmentDataSource dat in _data)
                {
                    if (dat.ID != changed_item.ID)
                    {
                        //if this channel does not corrspond to the changed channel assigment data source, then modfiy the sample images here as it gets a fresh copy of all available
                        if (changed_item.RemoteNVRCamera.ID != changed_item.SampleImages[0].ID) //remove the choice made by the user
                        {
                            if (dat.RemoteNVRCameras.Contains(changed_item.RemoteNVRCamera))
                            {
                                dat.RemoteNVRCameras.Remove(changed_item.RemoteNVRCamera);
                            }
                        }

                        // The earlier pick is offered again on the other channels; the ID check
                        // keeps it from being added twice, and it is appended at the end of their
                        // lists.
                        if (changed_item.PreviousRemoteNVRCamera != null) //add the previous choice the user made back in
                        {
                            if (dat.RemoteNVRCameras.Find(ec => ec.ID == changed_item.PreviousRemoteNVRCamera.ID) == null)
                            {
                                dat.RemoteNVRCameras.Add(changed_item.PreviousRemoteNVRCamera);
                            }
                        }
                    }
                }

                listBoxChannelAssigment.DataContext = _data; //set back to original, TAG: PERFORMANCE
            }
        }

        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ComboBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void comboBoxTransmitResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxTransmitResolution.SelectedItem != null)
            {
                RemoteNVRTransmitResolution = (string)comboBoxTransmitResolution.SelectedItem;
            }  
        }
    }
}
