/*
 * Edits which encoder channel each camera uses on one analog encoder, along with the encoder
 * login, and keeps any channel from being offered to two cameras at once. The caller sets
 * EncoderDescription, Username, Password and CameraAssigments before the window loads. The Loaded
 * handler fills the text fields, copies the assignments into the bound collection and strips from
 * each camera's list the channels the others already hold. Each combo box change then moves
 * channels between the lists, and Accept writes the edited login back to Username and Password
 * before closing with a true result.
 */
using static ValriRen.NVR.DeviceDiscovery.AnalogEncoder;
using ValriRen.NVR.VideoCapture;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowAnalogEncoderManager.xaml
    /// </summary>
    public partial class WindowAnalogEncoderManager : Window
    {
        /// <summary>
        /// Filled from CameraAssigments on load; the list box is bound to this collection, not to
        /// the property.
        /// </summary>
        private ObservableCollection<ChannelAssigmentDataSource> _data;

        public List<ChannelAssigmentDataSource> CameraAssigments
        {
            get;
            set;
        }

        public EncoderTemplate EncoderDescription
        {
            get;
            set;
        }

        public String Username
        {
            get;
            set;
        }

        public String Password
        {
            get;
            set;
        }


        public WindowAnalogEncoderManager()
        {
            _data = new ObservableCollection<ChannelAssigmentDataSource>();

            InitializeComponent();

            Loaded += WindowAnalogEncoderManager_Loaded;
        }

        /// <summary>
        /// All four public properties must be set by now; a null EncoderDescription or
        /// CameraAssigments throws here.
        /// </summary>
        private void WindowAnalogEncoderManager_Loaded(object sender, RoutedEventArgs e)
        {
            textBlockEncoderIPAddress.Text = EncoderDescription.IPAddress;
            textBlockEncoderMACAddress.Text = EncoderDescription.MACAddress;
            textBlockEncoderName.Text = EncoderDescription.Name;
            textboxUsername.Text = Username;
            textboxPassword.Text = Password;

            foreach (ChannelAssigmentDataSource item in CameraAssigments)
            {
                _data.Add(item);
            }

            // Every pair of distinct IDs is visited, so each source loses the channel returned by
            // every other source's GetSelectedEncoderChannel; with camera A on 1 and camera B on
            // 2, A's list drops 2 and B's drops 1.
            for (int i = 0; i < _data.Count; i++)
            {
                for (int j = 0; j < _data.Count; j++)
                {
                    if (_data[i].ID != _data[j].ID)
                    {
                        _data[j].RemmoveEncoderChannels(new List<int> { _data[i].GetSelectedEncoderChannel() });
                    }
                }
            }

            listBoxChannelAssigment.DataContext = _data;
        }

        private void comboBoxEncoderChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box Tag must hold the owning camera ID as a boxed int; any other type
            // makes this cast throw.
            Int32 change_camera_id = (int)((ComboBox)sender).Tag;
            ChannelAssigmentDataSource selected_source_to_change = null;
            foreach (ChannelAssigmentDataSource datasource in _data)
            {
                if (datasource.ID == change_camera_id)
                {
                    selected_source_to_change = datasource;
                    break;
                }
            }

            if (e.RemovedItems.Count > 0 && e.RemovedItems[0] != null)
            {
                Debug.WriteLine("unselected " + (string)e.RemovedItems[0]);
            }

            if (selected_source_to_change != null)
            {
                // Detaching the list box and setting it back after the edits makes its bindings
                // read the changed channel lists again.
                listBoxChannelAssigment.DataContext = null;
                foreach (ChannelAssigmentDataSource datasource in _data)
                {
                    if (datasource.ID != selected_source_to_change.ID)
                    {
                        // "Not Assigned" is never removed, so every camera can still pick it.
                        if (selected_source_to_change.EncoderChannel != "Not Assigned")
                        {
                            if (datasource.EncoderChannels.Contains(selected_source_to_change.EncoderChannel))
                            {
                                datasource.EncoderChannels.Remove(selected_source_to_change.EncoderChannel);
                            }
                        }

                        // The channel this camera held before is offered back to the others; for a
                        // camera moving from 2 to 4, every other list loses 4 and gains 2 if it is
                        // missing.
                        if (!String.IsNullOrWhiteSpace(selected_source_to_change.PreviousEncodeChannel))
                        {
                            if (!datasource.EncoderChannels.Contains(selected_source_to_change.PreviousEncodeChannel))
                            {
                                datasource.EncoderChannels.Add(selected_source_to_change.PreviousEncodeChannel);
                            }
                        }
                    }
                }
                listBoxChannelAssigment.DataContext = _data;
            }
        }

        private void buttonAccept_Click(object sender, RoutedEventArgs e)
        {
            Username = textboxUsername.Text;
            Password = textboxPassword.Text;
            // Setting DialogResult closes the dialog; Cancel leaves Username and Password as they
            // were passed in.
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
