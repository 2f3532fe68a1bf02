/*
 * Runs a modal camera setup window. Each numbered button stands for one NVR camera slot, and the
 * form edits the CaptureDevice held in the selected slot. On load, the incoming DevicesToEdit lose
 * their snapshots, are serialized for later change detection, and are placed in slots by their
 * camera-number property. SelectButton copies a slot's device into the form, and SaveTab copies
 * the form back when the tab validates. The search, encoder, remote NVR, stream, PTZ and backup
 * dialogs all write into the same _data_entry slots and then pass through SelectButton and
 * SaveTab. On confirm, _ValidateConfiguration fills DevicesToSave and works out which devices were
 * modified or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;

using ValriRen.NVR.DeviceDiscovery;
using static ValriRen.NVR.DeviceDiscovery.AnalogEncoder;
using static ValriRen.NVR.VideoCapture.MotionFilter;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.UI.PTZ;
using ValriRen.NVR.Networking;


namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCameraSetup.xaml
    /// </summary>
    public partial class WindowCameraSetup : Window
    {

        #region "Public Interface
        /// <summary>
        /// Handed to the find-device, stream-selection, manual-setup and PTZ editor dialogs, and
        /// used directly for the ONVIF stream cache and the remembered ONVIF credentials. It must
        /// be set before any of those buttons are used.
        /// </summary>
        public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }
        /// <summary>
        /// Read once in the Loaded handler to choose the first slot shown. SelectButton treats it
        /// as a slot index and, if no slot has that key, as a device ID to search for; null selects
        /// slot 0.
        /// </summary>
        public int? SelectedCameraNumberOrID { get; set; }
        /// <summary>
        /// Must be populated before the window loads, because the Loaded handler iterates it to
        /// take snapshots, serialize originals and assign slots. A full restore replaces this list,
        /// the delete handlers remove items from it, and the camera list report reads it rather
        /// than the edited slots.
        /// </summary>
        public List<CaptureDevice> DevicesToEdit { get; set; }
        /// <summary>
        /// Filled only by _ValidateConfiguration with the devices of every non-empty slot that
        /// passes ValidateDataEntry. It stays unset until the OK, backup or similar path has
        /// validated the configuration.
        /// </summary>
        public List<CaptureDevice> DevicesToSave { get; set; }
        /// <summary>
        /// Sets how many slot buttons and _data_entry keys the Loaded handler creates, numbered 0
        /// to this value minus one. It also caps how many DevicesToEdit entries are considered, so
        /// it must be set before the window loads.
        /// </summary>
        public int MaximumSupportedCameras { get; set; }
        /// <summary>
        /// These three flags are read only in the Loaded handler. Changing them afterwards has no
        /// effect on rows that are already laid out.
        /// </summary>
        public bool HideDecodeResolution { get; set; }
        public bool HideDisplayResolution { get; set; }
        public bool HideRecordResolution { get; set; }
        /// <summary>
        /// Raised by the virtual setup button. A subscriber fills VirtualCommand, and its string
        /// form becomes the URL text; with no subscriber, the button does nothing.
        /// </summary>
        public event EventHandler<VirtualCameraParamsEventArgs> VirtualCameraParamsRequested;
        /// <summary>
        /// Raised while building the remote NVR mapping dialog. The subscriber receives any
        /// connection parsed from the current URL and must fill the parameter dictionary and
        /// Connection. If it sets Cancel, or leaves a required key missing, no mapping dialog is
        /// shown.
        /// </summary>
        public event EventHandler<RemoteNVRParamsEventArgs> RemoteNVRParamsRequested;
        #endregion

        #region "Class Setup"

        #region "Constants"
        /// <summary>
        /// Keys into each CaptureDevice's property bag. SaveTab writes them, SelectButton reads
        /// them back, and the apply-all buttons copy them across slots, so all three must use the
        /// same key string.
        /// </summary>
        private readonly string KEY_DEVICE_DISPLAY_RES = "display_resolution";
        private readonly string KEY_DEVICE_RECORD_RES = "record_resolution";
        private readonly string KEY_DEVICE_RECORDTYPE = "record_type";
        private readonly string KEY_DEVICE_PRERECORD = "prerecord";
        private readonly string KEY_DEVICE_POSTRECORD = "postrecord";
        private readonly string KEY_DEVICE_HIDEDISPLAY = "hidedisplay";
        private readonly string KEY_DEVICE_CAMERANUMBER = "cameranumber";
        private readonly string KEY_DEVICE_MAINTAINASPECT = "keepaspect";
        private readonly string KEY_DEVICE_ROTATION = "rotation";
        private readonly string KEY_DEVICE_STREAMTCPUDP = "stream_type";
        private readonly string KEY_DEVICE_DECODE_MAINTAINASPECT = "decodekeepaspect";
        /// <summary>
        /// Channel-type names shown in comboBoxChannelType. Selection logic, visibility switching
        /// and ValidateTab all compare the selected item against these exact strings.
        /// </summary>
        private readonly string KEY_CHANNELTYPE_IPCAMERA = "IP Camera";
        private readonly string KEY_CHANNELTYPE_ENCODER = "Video Encoder";
        private readonly string KEY_CHANNELTYPE_VIRTUAL = "Virtual Camera";
        private readonly string KEY_CHANNELTYPE_NVR = "NVR Camera";
        #endregion
        /// <summary>
        /// Change-tracking record per device ID. OriginalData holds the device serialized at load
        /// (or an empty array for devices added later), and _ValidateConfiguration sets Modified by
        /// comparing those bytes with a fresh serialization.
        /// </summary>
        private class DeviceModified
        {
            /// <summary>
            /// Taken after the snapshot property is stripped in the Loaded handler, so a snapshot
            /// bitmap never counts as a change.
            /// </summary>
            public byte[] OriginalData { get; set; }
            public bool Modified { get; set; }
            public DeviceModified() { Modified = false; }
        }
        /// <summary>
        /// Slot wrapper that exposes the form's text fields as string views over the underlying
        /// CaptureDevice, plus the snapshot kept apart from the device's properties. Every getter
        /// and setter reads or writes the device directly, so edits take effect immediately on the
        /// object later put into DevicesToSave.
        /// </summary>
        private class DataEntry
        {
            public string Name
            {
                get
                {
                    string ret = Device.FriendlyName;
                    return ret;
                }
                set
                {
                    Device.FriendlyName = value;
                }
            }
            /// <summary>
            /// Get returns the selected media stream's URI as text, or an empty string when none is
            /// selected. Set replaces every stream with a single stream built from the text and
            /// selects it. It also copies the URI's user name and password into the device
            /// properties, which is where the credentials dialog in _QueryDevice reads them.
            /// </summary>
            public string URL 
            {
                get
                {
                    string ret = string.Empty;
                    DeviceMediaStream mediastream = Device.GetSelectedMediaStream();
                    if (mediastream != null)
                    {
                        ret = mediastream.MediaStream.ToString();
                    }
                    return ret;
                }
                set
                {
                    DeviceMediaStream new_stream = null;
                    bool isan_onvif_media_stream = false;
                    Device.MediaStreams.Clear();

                    // Outside source was not onvif media statements, see if its possibly an URI
                    if (!isan_onvif_media_stream)
                    {
                        // The new stream's ID becomes the selection, so the getter immediately
                        // returns this value through GetSelectedMediaStream.
                        new_stream = CaptureDevice.CreateMediaStream(value);
                        Device.MediaStreams.Add(new_stream);
                        Device.SelectedMediaStreamID = new_stream.ID;
                    }

                    // Pre-Parse the URI for the username and password in advance...
                    UriBuilder builder = new UriBuilder(value);
                    // Parsed with UriBuilder, whose constructor throws on text it cannot parse.
                    // SaveTab only reaches this setter after ValidateTab has constructed a
                    // UriBuilder from the same text.
                    Device.Properties.Set("username", builder.UserName);
                    Device.Properties.Set("password", builder.Password);
                }
            }
            /// <summary>
            /// Get shows 0 as an empty string, so a device without a rate displays blank and fails
            /// _validateFPS. Set accepts only whole numbers from 1 to 30. For example, "15" is
            /// stored, while "0", "31" or "abc" leave the previous value unchanged without any
            /// error.
            /// </summary>
            public string FPS 
            {
                get
                {
                    string ret = Device.FPS.ToString();
                    if (ret == "0")
                    {
                        ret = string.Empty;
                    }
                    return ret;
                }
                set
                {
                    int fps = 0;
                    if (int.TryParse(value, out fps))
                    {
                        if ((fps > 0) && (fps <= 30))
                        {
                            Device.FPS = fps;
                        }
                    }
                }
            }
            /// <summary>
            /// Stored as the "active" property with false as the fallback. _DecorateButton and
            /// SaveTab use it to colour slot buttons green (active) or black.
            /// </summary>
            public bool Active
            {
                get
                {
                    bool ret = Device.Properties.Get<bool>("active", false);
                    return ret;
                }
                set
                {
                    Device.Properties.Set("active", value);
                }
            }
            /// <summary>
            /// Replaced wholesale by ButtonSearch_Click with the discovered device, so the field
            /// should not be treated as a stable object reference.
            /// </summary>
            public CaptureDevice Device { get; set; }
            public BitmapSource Snapshot { get; set; }
            /// <summary>
            /// An empty slot gets a blank CaptureDevice. SelectButton relies on this constructor
            /// when a null slot is selected, so the form always has a device to edit.
            /// </summary>
            public DataEntry() { Snapshot = null; Device = new CaptureDevice(); }
            public DataEntry(CaptureDevice device, BitmapSource snapshot = null) { Snapshot = snapshot; Device = device; }
        }
        /// <summary>
        /// Carries the result back from a VirtualCameraParamsRequested subscriber. A null
        /// VirtualCommand after the call means no URL is set.
        /// </summary>
        public class VirtualCameraParamsEventArgs : EventArgs
        {
            public Uri VirtualCommand { get; set; }
            public VirtualCameraParamsEventArgs() { }
        }
        /// <summary>
        /// Two-way arguments for RemoteNVRParamsRequested. The window may pre-fill Connection from
        /// the current nvr URI. The subscriber returns camera IDs, names, sample images, site name
        /// and serial number in RemoteNVRParams under the keys read in _DisplayRemoteNVRSetup.
        /// </summary>
        public class RemoteNVRParamsEventArgs : EventArgs
        {
            public ConnectionInformation Connection { get; set; }
            public Dictionary<string, object> RemoteNVRParams { get;set; }
            /// <summary>
            /// Cleared by the window before raising the event when a handler exists. A subscriber
            /// setting it to true stops the mapping dialog from opening.
            /// </summary>
            public bool Cancel { get; set; }
            public RemoteNVRParamsEventArgs() { Cancel = false; RemoteNVRParams = new Dictionary<string, object>(); }
        }

        /// <summary>
        /// Slot number to entry, with a key for every slot from 0 to MaximumSupportedCameras minus
        /// one and null meaning unconfigured. The many loops over 0..Count depend on these keys
        /// staying contiguous.
        /// </summary>
        private Dictionary<int, DataEntry> _data_entry = new Dictionary<int, DataEntry>();
        /// <summary>
        /// Indexed in step with _data_entry. Each button's Tag holds its slot number, which the
        /// click and drag handlers cast back to int.
        /// </summary>
        private Button[] _camera_buttons = new Button[0];
        private readonly Constants _constants = new Constants();
        /// <summary>
        /// Used when a slot has no frame rate. ButtonFPSApplyAll_Click replaces it with the applied
        /// value, so later new slots inherit it.
        /// </summary>
        private string _default_fps = "5";
        /// <summary>
        /// Keyed by device ID. It is seeded in the Loaded handler from DevicesToEdit and extended
        /// in _ValidateConfiguration for devices that did not exist at load.
        /// </summary>
        private Dictionary<int, DeviceModified> _modified = new Dictionary<int, DeviceModified>();
        /// <summary>
        /// Filled by _ValidateConfiguration with tracked IDs that no longer appear among the saved
        /// devices, and returned directly by GetDeletedDevices.
        /// </summary>
        private List<int> _removed = new List<int>();
        private string _text_url_prev_value = string.Empty;
        /// <summary>
        /// Created after the buttons exist. It reports drags from one slot button to another
        /// through DragEnd, which swaps the two slots.
        /// </summary>
        private DragPointerHelper _drag_pointer_helper;
        #endregion

        /// <summary>
        /// Sets defaults that a caller may override before showing the window. The real setup is
        /// deferred to the Loaded handler because it depends on properties the caller assigns after
        /// construction.
        /// </summary>
        public WindowCameraSetup()
        {
            InitializeComponent();

            // Defaults for this window...
            MaximumSupportedCameras = 16;
            SelectedCameraNumberOrID = null;
            HideDecodeResolution = false;
            HideDisplayResolution = false;
            HideRecordResolution = false;

            this.Loaded += new RoutedEventHandler(WindowGridTest_Loaded);
        }

        /// <summary>
        /// Empties DevicesToEdit and every slot and resets all button labels. The slot keys
        /// themselves are kept, so slot indexing stays valid. Button colours are left as they were.
        /// </summary>
        private void _ClearDevices()
        {
            DevicesToEdit.Clear();
            for (int index = 0; index < _data_entry.Count; index++)
            {
                _data_entry[index] = null;
            }
            for (int index = 0; index < _camera_buttons.Length; index++)
            {
                _camera_buttons[index].Content = _FormatButtonContent(index, string.Empty);
            }
        }

        /// <summary>
        /// Does nothing for an empty slot. Otherwise it finds the DevicesToEdit item whose ID
        /// matches the slot's device (the last match wins if several do), removes it, then empties
        /// the slot and resets its label. Deletion is not recorded here; _ValidateConfiguration
        /// later detects it as a tracked ID missing from the saved list.
        /// </summary>
        private void _ClearDevice(int index)
        {
            if (_data_entry[index] != null)
            {
                CaptureDevice cd_potential_to_remove = null;
                foreach (CaptureDevice cd in DevicesToEdit)
                {
                    cd_potential_to_remove = _data_entry[index].Device.ID == cd.ID ? cd : cd_potential_to_remove;
                }
                if (cd_potential_to_remove != null)
                {
                    DevicesToEdit.Remove(cd_potential_to_remove);
                }
                _data_entry[index] = null;
                _camera_buttons[index].Content = _FormatButtonContent(index, string.Empty);
            }
        }

        /// <summary>
        /// Reports device IDs whose Modified flag is set. The flags are computed only in
        /// _ValidateConfiguration, so this is meaningful only after a successful OK or backup.
        /// </summary>
        public List<int> GetModifiedDevices()
        {
            List<int> ret = new List<int>();
            foreach (int camera_number in _modified.Keys)
            {
                if (_modified[camera_number].Modified)
                {
                    ret.Add(camera_number);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the live _removed list rather than a copy, so callers see, and can change, the
        /// window's own list.
        /// </summary>
        public List<int> GetDeletedDevices()
        {
            List<int> ret = _removed;
            return ret;
        }

        /// <summary>
        /// Fills post-record with whole seconds and pre-record with fractional seconds from the
        /// shared constants. Index 4 preselects the fifth post-record value, so that list needs at
        /// least five entries.
        /// </summary>
        private void InitPreAndPostRecordDropDown()
        {
            ComboBoxPostRecord.Items.Clear();
            List<int> vals_in_sec = _constants.VIDEOCAPTURE.DEVICE.VALUES_POSTRECORD_SECONDS;
            foreach (int item in vals_in_sec)
            {
                ComboBoxPostRecord.Items.Add(item);
            }
            ComboBoxPostRecord.SelectedIndex = 4;

            ComboBoxPreRecord.Items.Clear();
            List<double> seconds = _constants.VIDEOCAPTURE.DEVICE.VALUES_PRERECORD_SECONDS;
            for (int index = 0; index < seconds.Count; index++)
            {
                ComboBoxPreRecord.Items.Add(seconds[index]);
            }
            ComboBoxPreRecord.SelectedIndex = 0;
        }

        /// <summary>
        /// Passing true to GetSupportedResolutions gives the decode list. Unlike the display and
        /// record lists, no "Use Decoded Resolution" entry is added before it.
        /// </summary>
        private void InitDecodeResolutionDropDown()
        {
            ComboBoxDecodeResolution.Items.Clear();
            List<string> sorted_list = General.GetSupportedResolutions(true);
            foreach (string res in sorted_list)
            {
                ComboBoxDecodeResolution.Items.Add(res);
            }
            ComboBoxDecodeResolution.SelectedIndex = 0;
        }

        private void InitRotationDropDown()
        {
            comboBoxRotation.Items.Clear();
            comboBoxRotation.Items.Add(0);
            comboBoxRotation.Items.Add(90);
            comboBoxRotation.Items.Add(180);
            comboBoxRotation.Items.Add(270);
            comboBoxRotation.SelectedIndex = 0;
        }

        /// <summary>
        /// Maps the selected degree value to a WPF Rotation. For example, 270 becomes Rotate270. No
        /// selection, or any other value, gives Rotate0. SelectButton performs the reverse mapping.
        /// </summary>
        private System.Windows.Media.Imaging.Rotation _GetRotation()
        {
            System.Windows.Media.Imaging.Rotation rotation = System.Windows.Media.Imaging.Rotation.Rotate0;
            if (comboBoxRotation.SelectedItem != null)
            {
                if ((int)comboBoxRotation.SelectedItem == 0)
                {
                    rotation = System.Windows.Media.Imaging.Rotation.Rotate0;
                }
                if ((int)comboBoxRotation.SelectedItem == 180)
                {
                    rotation = System.Windows.Media.Imaging.Rotation.Rotate180;
                }
                if ((int)comboBoxRotation.SelectedItem == 270)
                {
                    rotation = System.Windows.Media.Imaging.Rotation.Rotate270;
                }
                if ((int)comboBoxRotation.SelectedItem == 90)
                {
                    rotation = System.Windows.Media.Imaging.Rotation.Rotate90;
                }
            }

            return rotation;
        }

        /// <summary>
        /// Returns the selected text only if it contains an "x", so a size like "1280x720" passes
        /// through. Entries such as "Use Decoded Resolution" become empty strings, which is how "no
        /// override" is stored in the properties.
        /// </summary>
        private string _GetResolutionFromDropDown(System.Windows.Controls.ComboBox combo)
        {
            string ret = string.Empty;
            if (combo.SelectedItem != null)
            {
                ret = (string)combo.SelectedItem;
                if (!ret.Contains("x"))
                {
                    ret = string.Empty;
                }
            }
            return ret;
        }

        /// <summary>
        /// Index 0 is the "Use Decoded Resolution" entry, which _GetResolutionFromDropDown turns
        /// into an empty string and SelectButton selects again whenever the stored value is blank.
        /// </summary>
        private void InitDisplayResolutionDropDown()
        {
            ComboBoxDisplayResolution.Items.Clear();
            ComboBoxDisplayResolution.Items.Add("Use Decoded Resolution");
            List<string> sorted_list = General.GetSupportedResolutions(false);
            foreach (string res in sorted_list)
            {
                ComboBoxDisplayResolution.Items.Add(res);
            }
            ComboBoxDisplayResolution.SelectedIndex = 0;
        }

        private void InitRecordResolutionDropDown()
        {
            ComboBoxRecordResolution.Items.Clear();
            ComboBoxRecordResolution.Items.Add("Use Decoded Resolution");
            List<string> sorted_list = General.GetSupportedResolutions(false);
            foreach (string res in sorted_list)
            {
                ComboBoxRecordResolution.Items.Add(res);
            }
            ComboBoxRecordResolution.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the whole window in a fixed order. It first applies the hide flags and PTZ
        /// options. Next it strips snapshots and serializes the originals, then fills the remaining
        /// combos. Finally it creates the slot buttons with null slots, assigns devices, selects
        /// the first slot and attaches drag support. The slot keys must exist before
        /// _AssignDevicesToButtons and SelectButton run.
        /// </summary>
        private void WindowGridTest_Loaded(object sender, RoutedEventArgs e)
        {
            if (HideDecodeResolution)
            {
                RowDecode.Height = new GridLength(0);
            }
            if (HideRecordResolution)
            {
                RowRecord.Height = new GridLength(0);
            }
            if (HideDisplayResolution)
            {
                StackPanelDisplay.Visibility = Visibility.Hidden;
                ButtonDisplayResApplyAll.Visibility = Visibility.Hidden;
                TextBlockDisplayHeader.Text = "Display :";
            }
            // Starts hidden because protocol NONE is preselected. The selection handler is
            // attached only after index 0 is set, so that preselection does not fire it.
            buttonConfigurerPelco.Visibility = Visibility.Hidden;
            comboBoxPTZProtocol.Items.Add(_constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_NONE);
            comboBoxPTZProtocol.Items.Add(_constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ONVIF);
            comboBoxPTZProtocol.Items.Add(_constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD);
            comboBoxPTZProtocol.Items.Add(_constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP);
            comboBoxPTZProtocol.Items.Add(_constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD_IP);
            comboBoxPTZProtocol.Items.Add(_constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP_IP);
            comboBoxPTZProtocol.Items.Add(_constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ACTI_IP);
            comboBoxPTZProtocol.Items.Add(_constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_HTTP_GENERIC);
            comboBoxPTZProtocol.SelectedIndex = 0;
            comboBoxPTZProtocol.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(comboBoxPTZProtocol_SelectionChanged);

            // Hold onto snapshots of the cameras, they are quite expensive to properties...removed them from
            // the collection and apply them later...
            Dictionary<int, System.Windows.Media.Imaging.BitmapSource> snapshots = new Dictionary<int, System.Windows.Media.Imaging.BitmapSource>();
            // Snapshot bitmaps are pulled out of the device properties before serialization. This
            // keeps them out of both the comparison bytes and any saved config. They are then
            // handed to the slot entries separately.
            foreach (CaptureDevice dev in DevicesToEdit)
            {
                snapshots[dev.ID] = dev.Properties.Get<System.Windows.Media.Imaging.BitmapSource>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.SNAPSHOT, null);
                dev.Properties.Remove(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.SNAPSHOT);
            }

            // Serialize our original incoming devices for comparison later on
            ValriRen.Utilities.XML.Binary.Serialize binary_is = new ValriRen.Utilities.XML.Binary.Serialize();
            // These bytes are the baseline for change detection. They are keyed by each device's
            // ID as it arrives, before _AssignDevicesToButtons renumbers IDs to camera numbers.
            foreach (CaptureDevice item in DevicesToEdit)
            {
                _modified[item.ID] = new DeviceModified();
                _modified[item.ID].OriginalData = binary_is.ToArray(item);
            }

            checkBoxDecodeMaintainAspect.IsChecked = true;
            comboBoxChannelType.Items.Add(KEY_CHANNELTYPE_IPCAMERA);
            comboBoxChannelType.Items.Add(KEY_CHANNELTYPE_ENCODER);
            comboBoxChannelType.Items.Add(KEY_CHANNELTYPE_VIRTUAL);
            comboBoxChannelType.Items.Add(KEY_CHANNELTYPE_NVR);
            comboBoxChannelType.SelectedItem = KEY_CHANNELTYPE_IPCAMERA;

            InitRotationDropDown();
            InitDecodeResolutionDropDown();
            InitDisplayResolutionDropDown();
            InitRecordResolutionDropDown();
            InitPreAndPostRecordDropDown();
            TextBoxFPS.Text = _default_fps;

            comboBoxTCPUDP.Items.Clear();
            comboBoxTCPUDP.Items.Add("TCP");
            comboBoxTCPUDP.Items.Add("UDP");
            comboBoxTCPUDP.SelectedIndex = 0;


            // Each radio button carries its ImageSaveType in Tag. SaveTab and the record-type
            // apply-all read the checked button's Tag instead of mapping buttons to values by
            // hand.
            RadioRecordContinously.Tag = ValriRen.NVR.VideoCapture.MotionFilter.ImageSaveType.SaveContinously;
            RadioRecordNever.Tag = ValriRen.NVR.VideoCapture.MotionFilter.ImageSaveType.SaveNever;
            RadioRecordOnMotion.Tag = ValriRen.NVR.VideoCapture.MotionFilter.ImageSaveType.SaveOnMotion;
            RadioRecordOnMotion.IsChecked = true;

            // One button per supported camera, each labelled "Camera # n" and tagged with its
            // zero-based slot. Each slot is registered as null so _data_entry gets one key per
            // button.
            _camera_buttons = new Button[MaximumSupportedCameras];
            for (int index = 0; index < _camera_buttons.Length; index++)
            {
                _camera_buttons[index] = new Button();
                _camera_buttons[index].Content = _FormatButtonContent(index, string.Empty);
                _camera_buttons[index].Height = 60;
                _camera_buttons[index].Width = 80;
                _camera_buttons[index].Margin = new Thickness(2);
                _camera_buttons[index].Tag = index;
                _camera_buttons[index].Click += new RoutedEventHandler(b_Click);
                tabs.Children.Add(_camera_buttons[index]);
                _data_entry[index] = null;
            }

            // Must follow the loop above, because assignment indexes _data_entry and
            // _camera_buttons by camera number.
            _AssignDevicesToButtons(snapshots);
            if (SelectedCameraNumberOrID.HasValue)
            {
                SelectButton(SelectedCameraNumberOrID.Value);
            }
            else
            {
                SelectButton(0);
            }

            // Created last so it receives the full button array.
            _drag_pointer_helper = new DragPointerHelper(StackPanelCameraButtons, _camera_buttons);
            _drag_pointer_helper.DragEnd += new EventHandler<DragPointerHelper.DragEndEventArgs>(_drag_pointer_helper_DragEnd);
        }

        /// <summary>
        /// The protocol configuration button is collapsed for NONE and ONVIF and shown for every
        /// other protocol, which have editors opened through buttonConfigurerPelco_Click.
        /// </summary>
        private void comboBoxPTZProtocol_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            buttonConfigurerPelco.Visibility = ((string)comboBoxPTZProtocol.SelectedItem == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_NONE) ||
                                               ((string)comboBoxPTZProtocol.SelectedItem == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ONVIF) ?
                                               Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Places each device in the slot named by its camera-number property, skipping devices
        /// without one (-1). The device's ID is then overwritten with that slot number. Only the
        /// first MaximumSupportedCameras devices are examined; for example, with 20 devices and a
        /// maximum of 16, the last four are ignored even if they carry valid numbers.
        /// </summary>
        private void _AssignDevicesToButtons(Dictionary<int, BitmapSource> snapshots)
        {
            int count = DevicesToEdit.Count > MaximumSupportedCameras ? MaximumSupportedCameras : DevicesToEdit.Count;
            for (int index = 0; index < count; index++)
            {
                CaptureDevice device = DevicesToEdit[index];
                int camera_number = device.Properties.Get<int>(KEY_DEVICE_CAMERANUMBER, -1);
                if (camera_number > -1)
                {
                    // Snapshots are looked up by the device ID before it is renumbered on the next
                    // line, matching how the Loaded handler keyed them.
                    BitmapSource bs = snapshots.ContainsKey(device.ID) ? snapshots[device.ID] : null;
                    _data_entry[camera_number] = new DataEntry(device, bs);
                    _data_entry[camera_number].Device.ID = camera_number;
                    _DecorateButton(camera_number);
                }
            }
        }

        /// <summary>
        /// Leaves the existing button label alone when the device has a blank name. The colour
        /// always tracks the Active flag: green when active, black otherwise.
        /// </summary>
        private void _DecorateButton(int index)
        {
            if (!string.IsNullOrWhiteSpace(_data_entry[index].Device.FriendlyName))
            {
                _camera_buttons[index].Content = _FormatButtonContent(index, _data_entry[index].Device.FriendlyName);
            }
            _camera_buttons[index].Foreground = _data_entry[index].Active ? System.Windows.Media.Brushes.Green : System.Windows.Media.Brushes.Black;
        }

        /// <summary>
        /// Swaps two slots after a drag between different buttons. If both are empty, nothing
        /// happens. Labels and colours are swapped, then each slot is selected and saved in turn,
        /// so its ID and stored camera number match its new position. SelectButton fills an empty
        /// side with a new entry, so the later Device.ID writes always have an entry.
        /// </summary>
        private void _drag_pointer_helper_DragEnd(object sender, DragPointerHelper.DragEndEventArgs e)
        {
            int start_index = (int)e.StartButton.Tag;
            int end_index = (int)e.EndButton.Tag;

            if (start_index != end_index)
            {
                if ((_data_entry[start_index] != null) || (_data_entry[end_index] != null))
                {
                    //UI...
                    DataEntry entry = _data_entry[start_index];
                    DataEntry new_entry = _data_entry[end_index];
                    _data_entry[start_index] = new_entry;
                    _data_entry[end_index] = entry;
                    _camera_buttons[start_index].Content = _FormatButtonContent(start_index, (_data_entry[start_index] != null)  ? _data_entry[start_index].Device.FriendlyName : string.Empty);
                    _camera_buttons[end_index].Content = _FormatButtonContent(end_index, (_data_entry[end_index] != null) ? _data_entry[end_index].Device.FriendlyName : string.Empty);

                    // Colours are swapped rather than recomputed, so a red "invalid" mark follows
                    // its entry to the new slot.
                    System.Windows.Media.Brush start_color_old = _camera_buttons[start_index].Foreground;
                    System.Windows.Media.Brush end_color_old = _camera_buttons[end_index].Foreground;
                    _camera_buttons[start_index].Foreground = end_color_old;
                    _camera_buttons[end_index].Foreground = start_color_old;

                    // Tabs...
                    SelectButton(start_index);
                    // TabMain.Tag is set by SelectButton, so reading it here gives the slot just
                    // selected. SaveTab with a null sender saves without navigating elsewhere.
                    int camera_number = (int)TabMain.Tag;
                    _data_entry[camera_number].Device.ID = camera_number;
                    SaveTab(null);
                    SelectButton(end_index);
                    camera_number = (int)TabMain.Tag;
                    _data_entry[camera_number].Device.ID = camera_number;
                    SaveTab(null);
                }
            }
        }

        /// <summary>
        /// Restores the arrow cursor when the pointer leaves a splitter, unless the window is
        /// showing a wait cursor.
        /// </summary>
        private void GridSplitter_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Input.Cursors.Wait)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Chooses the resize cursor from the splitter's XAML name: vertical sizing for
        /// "HorizontalSplitter", horizontal sizing for "VerticalSplitter". A wait cursor is never
        /// overridden.
        /// </summary>
        private void GridSplitter_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (((System.Windows.FrameworkElement)sender).Name == "HorizontalSplitter")
            {
                if (this.Cursor != System.Windows.Input.Cursors.Wait)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeNS;
                }
            }
            if (((System.Windows.FrameworkElement)sender).Name == "VerticalSplitter")
            {
                if (this.Cursor != System.Windows.Input.Cursors.Wait)
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeWE;
                }
            }
        }

        /// <summary>
        /// Labels are one-based. For example, slot 2 with name "Door" becomes "Camera # 3", a line
        /// break, then "Door"; a blank name gives just the first line.
        /// </summary>
        private string _FormatButtonContent(int index, string friendlyname)
        {
            string ret = "Camera # " + (index + 1).ToString() + (!string.IsNullOrWhiteSpace(friendlyname) ? Environment.NewLine + friendlyname : string.Empty);
            return ret;
        }

        /// <summary>
        /// Every slot button saves the current tab first, and SaveTab then selects the clicked
        /// button's slot from its Tag.
        /// </summary>
        private void b_Click(object sender, RoutedEventArgs e)
        {
            SaveTab(sender);
        }

        /// <summary>
        /// Writes the form back into the current slot. When ValidateTab fails, nothing is written,
        /// the current button turns red, and the result is still true, so navigation goes ahead.
        /// When it passes, each field is compared with the stored value and set only if it differs.
        /// Finally, a sender whose Tag holds a slot number is selected, which reloads the form.
        /// </summary>
        private bool SaveTab(object sender)
        {
            bool ret = ValidateTab();
            if (!ret)
            {
                ret = true;
                if (TabMain.Tag != null)
                {
                    _camera_buttons[(int)TabMain.Tag].Foreground = System.Windows.Media.Brushes.Red;
                }
            }
            else
            {
                // Refreshes the button's colour and label from the form before the data is
                // written, so the button reflects what was just saved.
                Constants check = new Constants();
                _camera_buttons[(int)TabMain.Tag].Foreground = CheckBoxActive.IsChecked.Value ? System.Windows.Media.Brushes.Green : System.Windows.Media.Brushes.Black;
                _camera_buttons[(int)TabMain.Tag].Content = _FormatButtonContent((int)TabMain.Tag, TextBoxName.Text);

                // Name, URL and FPS go through the DataEntry wrappers. The URL setter rebuilds the
                // media stream list, so it runs only when the text actually changed.
                if (_data_entry[(int)TabMain.Tag].Name != TextBoxName.Text)
                {
                    _data_entry[(int)TabMain.Tag].Name = TextBoxName.Text;
                }

                if (_data_entry[(int)TabMain.Tag].URL != TextBoxURL.Text)
                {
                    _data_entry[(int)TabMain.Tag].URL = TextBoxURL.Text;
                }

                if (_data_entry[(int)TabMain.Tag].FPS != TextBoxFPS.Text)
                {
                    _data_entry[(int)TabMain.Tag].FPS = TextBoxFPS.Text;
                }

                if (_data_entry[(int)TabMain.Tag].Active != CheckBoxActive.IsChecked.Value)
                {
                    _data_entry[(int)TabMain.Tag].Active = CheckBoxActive.IsChecked.Value;
                }

                if (_data_entry[(int)TabMain.Tag].Device.DecodeResolution != _GetResolutionFromDropDown(ComboBoxDecodeResolution))
                {
                    _data_entry[(int)TabMain.Tag].Device.DecodeResolution = _GetResolutionFromDropDown(ComboBoxDecodeResolution);
                }

                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<string>(KEY_DEVICE_DISPLAY_RES, string.Empty) != _GetResolutionFromDropDown(ComboBoxDisplayResolution))
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_DISPLAY_RES, _GetResolutionFromDropDown(ComboBoxDisplayResolution));
                }

                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<string>(KEY_DEVICE_RECORD_RES, string.Empty) != _GetResolutionFromDropDown(ComboBoxRecordResolution))
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_RECORD_RES, _GetResolutionFromDropDown(ComboBoxRecordResolution));
                }

                // Written when the key is missing, even if the selected type equals the
                // SaveOnMotion fallback. This means every saved device ends up with an explicit
                // record type.
                if ((_data_entry[(int)TabMain.Tag].Device.Properties.Exists(KEY_DEVICE_RECORDTYPE) == false) ||
                    (_data_entry[(int)TabMain.Tag].Device.Properties.Get<ImageSaveType>(KEY_DEVICE_RECORDTYPE, ImageSaveType.SaveOnMotion) != (ImageSaveType)(_GetSelectedRadioButton().Tag)))
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_RECORDTYPE, (ImageSaveType)(_GetSelectedRadioButton().Tag));
                }
                // Pre-record is stored in milliseconds, while post-record is stored as the
                // whole-second value from the combo.
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<int>(KEY_DEVICE_PRERECORD, 0) != _GetPreRecordSelection())
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_PRERECORD, _GetPreRecordSelection());
                }
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<int>(KEY_DEVICE_POSTRECORD, 0) != _GetPostRecordSelection())
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_POSTRECORD, _GetPostRecordSelection());
                }
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<bool>(KEY_DEVICE_HIDEDISPLAY, false) != CheckBoxDisplayLiveImage.IsChecked.Value)
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_HIDEDISPLAY, CheckBoxDisplayLiveImage.IsChecked.Value);
                }
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<bool>(KEY_DEVICE_MAINTAINASPECT, false) != CheckBoxMaintainAspect.IsChecked.Value)
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_MAINTAINASPECT, CheckBoxMaintainAspect.IsChecked.Value);
                }
                // Records the slot number on the device. _AssignDevicesToButtons uses it to place
                // the device in the same slot the next time the window loads.
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<int>(KEY_DEVICE_CAMERANUMBER, -1) != (int)TabMain.Tag)
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_CAMERANUMBER, (int)TabMain.Tag);
                }
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<System.Windows.Media.Imaging.Rotation>(KEY_DEVICE_ROTATION, System.Windows.Media.Imaging.Rotation.Rotate0) != _GetRotation())
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_ROTATION, _GetRotation());
                }
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<string>(KEY_DEVICE_STREAMTCPUDP, "TCP") != (string)comboBoxTCPUDP.SelectedItem)
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_STREAMTCPUDP, (string)comboBoxTCPUDP.SelectedValue);
                }
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<bool>(KEY_DEVICE_DECODE_MAINTAINASPECT, true) != checkBoxDecodeMaintainAspect.IsChecked.Value)
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(KEY_DEVICE_DECODE_MAINTAINASPECT, checkBoxDecodeMaintainAspect.IsChecked.Value);
                }
                // Any channel type other than Video Encoder drops the encoder template and
                // channel. Switching a slot away from an encoder therefore also ends its encoder
                // mapping.
                if (((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_IPCAMERA) ||
                    ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_VIRTUAL) ||
                    ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_NVR))
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Remove(check.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER);
                    _data_entry[(int)TabMain.Tag].Device.Properties.Remove(check.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER_CHANNEL);
                }
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Get<string>(check.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, check.PTZ.PROTOCOLS.PTZ_PROTOCOL_NONE) != (string)comboBoxPTZProtocol.SelectedItem)
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(check.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, (string)comboBoxPTZProtocol.SelectedItem);
                }
                // A device with no ID yet takes its slot number as its ID, which _modified and
                // _removed then use as the key.
                if (_data_entry[(int)TabMain.Tag].Device.ID == -1)
                {
                    _data_entry[(int)TabMain.Tag].Device.ID = (int)TabMain.Tag;
                }
                // end of cases where changes trigger mods ...
            }
            // Navigation happens whether or not validation passed. The OK button and drag handler
            // reach this with a sender that has no slot Tag or is null, so they stay on the
            // current slot.
            if (ret)
            {
                if (sender != null)
                {
                    if (((Button)sender).Tag != null)
                    {
                        SelectButton((int)((Button)sender).Tag);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses the slot count as the bound, which equals the button count because both are created
        /// together in the Loaded handler.
        /// </summary>
        private void DeSelectAllButtons()
        {
            for (int index = 0; index < _data_entry.Count; index++)
            {
                _camera_buttons[index].FontWeight = System.Windows.FontWeights.Normal;
            }
        }

        /// <summary>
        /// Loads a slot into the form and makes it current through TabMain.Tag. An unknown index is
        /// first treated as a device ID and mapped to the slot holding that device; if neither
        /// matches, nothing changes. An empty slot receives a new entry named "Camera #n". For
        /// example, index 0 gives "Camera #1".
        /// </summary>
        private void SelectButton(int index)
        {
            // Reset to IP Camera first. The channel-type change handler then restores the default
            // button layout before the slot's real type is chosen below.
            comboBoxChannelType.SelectedItem = KEY_CHANNELTYPE_IPCAMERA;
            if (!_data_entry.ContainsKey(index))
            {
                // Oh Oh Old config remap... values
                for (int ex = 0; ex < _data_entry.Count; ex++)
                {
                    if (_data_entry[ex] != null)
                    {
                        if (_data_entry[ex].Device.ID == index)
                        {
                            index = ex;
                            ex = _data_entry.Count;
                        }
                    }
                }
            }
            if (_data_entry.ContainsKey(index))
            {
                DeSelectAllButtons();
                _camera_buttons[index].FontWeight = System.Windows.FontWeights.Bold;

                if (_data_entry[index] == null)
                {
                    _data_entry[index] = new WindowCameraSetup.DataEntry();
                    _data_entry[index].Name = "Camera #" + (index + 1).ToString();
                }
                // A blank stored name keeps whatever the name box already holds, rather than
                // clearing it.
                TextBoxName.Text = !string.IsNullOrWhiteSpace(_data_entry[index].Name) ? _data_entry[index].Name : TextBoxName.Text;
                _SetTextBoxURL(_data_entry[index].URL);
                // Falls back to _default_fps, so a slot without a rate shows the last value
                // applied to all slots.
                TextBoxFPS.Text = !string.IsNullOrWhiteSpace(_data_entry[index].FPS) ? _data_entry[index].FPS : _default_fps;
                // Stream enumeration is offered only for ONVIF devices.
                if (_data_entry[index].Device.Standard == DeviceStandard.ONVIF)
                {
                    ButtonThisDeviceStreams.Visibility = Visibility.Visible;
                }
                else
                {
                    ButtonThisDeviceStreams.Visibility = Visibility.Hidden;
                }

                CheckBoxActive.IsChecked = _data_entry[index].Active;
                if (!string.IsNullOrWhiteSpace(_data_entry[index].Device.DecodeResolution))
                {
                    ComboBoxDecodeResolution.SelectedValue = _data_entry[index].Device.DecodeResolution;
                }
                else
                {
                    ComboBoxDecodeResolution.SelectedIndex = 0;
                }
                if (!string.IsNullOrWhiteSpace(_data_entry[index].Device.Properties.Get<string>(KEY_DEVICE_DISPLAY_RES, string.Empty)))
                {
                    ComboBoxDisplayResolution.SelectedValue = _data_entry[index].Device.Properties.Get<string>(KEY_DEVICE_DISPLAY_RES, string.Empty);
                }
                else
                {
                    ComboBoxDisplayResolution.SelectedIndex = 0;
                }
                if (!string.IsNullOrWhiteSpace(_data_entry[index].Device.Properties.Get<string>(KEY_DEVICE_RECORD_RES, string.Empty)))
                {
                    ComboBoxRecordResolution.SelectedValue = _data_entry[index].Device.Properties.Get<string>(KEY_DEVICE_RECORD_RES, string.Empty);
                }
                else
                {
                    ComboBoxRecordResolution.SelectedIndex = 0;
                }
                comboBoxRotation.SelectedValue = _data_entry[index].Device.Properties.Get<int>(KEY_DEVICE_ROTATION, 0);
                CheckBoxDisplayLiveImage.IsChecked = _data_entry[index].Device.Properties.Get<bool>(KEY_DEVICE_HIDEDISPLAY, false);
                CheckBoxMaintainAspect.IsChecked = _data_entry[index].Device.Properties.Get<bool>(KEY_DEVICE_MAINTAINASPECT, false);
                checkBoxDecodeMaintainAspect.IsChecked = _data_entry[index].Device.Properties.Get<bool>(KEY_DEVICE_DECODE_MAINTAINASPECT, true);

                ComboBoxDisplayResolution.IsEnabled = ! CheckBoxDisplayLiveImage.IsChecked.Value;
                // A record type missing from the properties shows as record-on-motion, which is
                // the radio default set in the Loaded handler.
                ImageSaveType selected_type = _data_entry[index].Device.Properties.Get<ImageSaveType>(KEY_DEVICE_RECORDTYPE, ImageSaveType.SaveOnMotion);
                switch (selected_type)
                {
                    case ImageSaveType.SaveContinously:
                        {
                            RadioRecordContinously.IsChecked = true;
                            break;
                        }
                    case ImageSaveType.SaveNever:
                        {
                            RadioRecordNever.IsChecked = true;
                            break;
                        }
                    case ImageSaveType.SaveOnMotion:
                        {
                            RadioRecordOnMotion.IsChecked = true;
                            break;
                        }
                }
                // Stored pre-record is in milliseconds, with 1000 as the fallback. It is converted
                // to seconds and rounded to one decimal to match the combo items. For example,
                // 1500 gives 1.5. A value not in the list, or 0, selects the first item.
                // Post-record falls back to 10 seconds and must match an item exactly.
                int selected_pre_record = _data_entry[index].Device.Properties.Get<int>(KEY_DEVICE_PRERECORD, 1000);
                int selected_post_record = _data_entry[index].Device.Properties.Get<int>(KEY_DEVICE_POSTRECORD, 10);
                if (selected_pre_record == 0)
                {
                    ComboBoxPreRecord.SelectedIndex = 0;
                }
                else
                {
                    double val_in_sec = ((double)selected_pre_record) / 1000d;
                    if (ComboBoxPreRecord.Items.Contains(Math.Round(val_in_sec, 1)) == false)
                    {
                        ComboBoxPreRecord.SelectedIndex = 0;
                    }
                    else
                    {
                        ComboBoxPreRecord.SelectedItem = Math.Round(val_in_sec, 1);
                    }
                }
                if (selected_post_record == 0)
                {
                    ComboBoxPostRecord.SelectedIndex = 0;
                }
                else
                {
                    if (ComboBoxPostRecord.Items.Contains(selected_post_record) == false)
                    {
                        ComboBoxPostRecord.SelectedIndex = 0;
                    }
                    else
                    {
                        ComboBoxPostRecord.SelectedItem = selected_post_record;
                    }
                }
                // The channel type is decided by later checks overriding earlier ones. The default
                // is IP Camera, then a VIRTUAL scheme, then an encoder property, then an NVR
                // scheme. A device with both an encoder property and an NVR scheme therefore shows
                // as NVR Camera.
                if (_data_entry[index].Device.GetSelectedMediaStream() != null)
                {
                    comboBoxChannelType.SelectedItem = KEY_CHANNELTYPE_IPCAMERA;
                    if (_data_entry[index].Device.GetSelectedMediaStream().Scheme == DeviceScheme.VIRTUAL)
                    {
                        comboBoxChannelType.SelectedItem = KEY_CHANNELTYPE_VIRTUAL;
                    }
                    if (_data_entry[index].Device.Properties.Exists(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER))
                    {
                        comboBoxChannelType.SelectedItem = KEY_CHANNELTYPE_ENCODER;
                    }
                    if (_data_entry[index].Device.GetSelectedMediaStream().Scheme == DeviceScheme.NVR)
                    {
                        comboBoxChannelType.SelectedItem = KEY_CHANNELTYPE_NVR;
                    }
                }
                // Sets each action button's visibility from the chosen type, on top of what the
                // channel-type change handler already did.
                ButtonSearch.Visibility = ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_IPCAMERA) ? Visibility.Visible : Visibility.Collapsed;
                ButtonSetupVirtual.Visibility = ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_VIRTUAL) ? Visibility.Visible : Visibility.Collapsed;
                ButtonModifyEncoder.Visibility = ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_ENCODER) ? Visibility.Visible : Visibility.Collapsed;
                ButtonSetupRemoteNVR.Visibility = ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_NVR) ? Visibility.Visible : Visibility.Collapsed;

                // Maps the stored Rotation back to degrees to select the combo item. For example,
                // Rotate90 selects 90, and a missing value gives 0.
                System.Windows.Media.Imaging.Rotation rotation = _data_entry[index].Device.Properties.Get<System.Windows.Media.Imaging.Rotation>(KEY_DEVICE_ROTATION, System.Windows.Media.Imaging.Rotation.Rotate0);
                int rotation_value = 0;
                if (rotation == System.Windows.Media.Imaging.Rotation.Rotate0)
                {
                    rotation_value = 0;
                }
                if (rotation == System.Windows.Media.Imaging.Rotation.Rotate180)
                {
                    rotation_value = 180;
                }
                if (rotation == System.Windows.Media.Imaging.Rotation.Rotate270)
                {
                    rotation_value = 270;
                }
                if (rotation == System.Windows.Media.Imaging.Rotation.Rotate90)
                {
                    rotation_value = 90;
                }
                comboBoxRotation.SelectedValue = rotation_value;
                // The message reflects whether the device reports a "ptz" capability, independent
                // of the protocol chosen in the combo.
                textBlockOnvifPTZDetected.Text = _data_entry[index].Device.HasCapability("ptz") ? "ONVIF PTZ Detected" : "ONVIF PTZ Not Detected";
                textBlockOnvifPTZDetected.Foreground = _data_entry[index].Device.HasCapability("ptz") ? System.Windows.Media.Brushes.Green : System.Windows.Media.Brushes.Red;
                comboBoxTCPUDP.SelectedItem = _data_entry[index].Device.Properties.Get<string>(KEY_DEVICE_STREAMTCPUDP, "TCP");
                comboBoxPTZProtocol.SelectedItem = _data_entry[index].Device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_NONE);
                _SetSnapshot(_data_entry[index].Snapshot);
                // Set last, so TabMain.Tag changes only after the form holds the new slot's
                // values. SaveTab and the other handlers treat it as the current slot.
                TabMain.Tag = index;
            }
        }

        /// <summary>
        /// The same bitmap is shown in both image controls. A null snapshot clears them.
        /// </summary>
        private void _SetSnapshot(BitmapSource bs)
        {
            imageSnap.Source = bs;
            imageSnap2.Source = bs;
        }

        /// <summary>
        /// The tooltip repeats the full URL so long URLs can be read in full.
        /// </summary>
        private void _SetTextBoxURL(string url)
        {
            TextBoxURL.Text = url;
            TextBoxURL.ToolTip = url;
        }

        /// <summary>
        /// The OK button. DialogResult becomes true only when the configuration validates, which
        /// also fills DevicesToSave.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            bool did_validate_trigger = _ValidateConfiguration(sender);
            if (did_validate_trigger)
            {
                this.DialogResult = true;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("A camera setup is invalid, please correct.");
            }
        }

        /// <summary>
        /// Saves the current tab, then collects the device of every non-empty slot that passes
        /// ValidateDataEntry into DevicesToSave. Each collected device is marked modified or not by
        /// comparing serialized bytes. Every tracked ID without a collected device is added to
        /// _removed. SaveTab always returns true, so this method returns true as well.
        /// </summary>
        private bool _ValidateConfiguration(object sender)
        {
            bool ret = false;
            bool did_save_tab_finish_ok = SaveTab(sender);
            if (did_save_tab_finish_ok)
            {
                List<CaptureDevice> capture_devices = new List<CaptureDevice>();
                // Slots whose name, URL and rate are all blank are left out, just like empty
                // slots, and their IDs are then reported as removed.
                for (int index = 0; index < _data_entry.Count; index++)
                {
                    if (_data_entry[index] != null)
                    {
                        bool has_name_or_url_or_fps = ValidateDataEntry(_data_entry[index]);
                        if (has_name_or_url_or_fps)
                        {
                            capture_devices.Add(_data_entry[index].Device);
                        }
                    }
                }

                ValriRen.Utilities.XML.Binary.Serialize binary_is = new ValriRen.Utilities.XML.Binary.Serialize();
                // A device added since load gets an empty baseline, which any non-empty
                // serialization differs from. The bytes are compared as ASCII strings, so any
                // differing byte marks the device modified.
                foreach (CaptureDevice item in capture_devices)
                {
                    // Added ones are new...
                    if (!_modified.ContainsKey(item.ID))
                    {
                        _modified[item.ID] = new DeviceModified();
                        _modified[item.ID].Modified = true;
                        _modified[item.ID].OriginalData = new byte[0];
                    }
                    // Cheap Comparison
                    _modified[item.ID].Modified = System.Text.Encoding.ASCII.GetString(_modified[item.ID].OriginalData) != System.Text.Encoding.ASCII.GetString(binary_is.ToArray(item));
                }
                // Runs once per validation, so validating twice can add the same ID to _removed
                // again.
                foreach (int item in _modified.Keys)
                {
                    int count = capture_devices.Where(d => d.ID == item).Count();
                    if (count == 0)
                    {
                        _removed.Add(item);
                    }
                }
                ret = true;
                DevicesToSave = capture_devices;
            }
            return ret;
        }

        /// <summary>
        /// An entry counts as a real device if it has any of name, URL or frame rate. It must then
        /// also have a valid rate. Because the FPS getter shows 0 as blank, a named entry with no
        /// rate fails.
        /// </summary>
        private bool ValidateDataEntry(DataEntry de)
        {
            bool ret = false;
            ret = !string.IsNullOrWhiteSpace(de.Name) ||
                  !string.IsNullOrWhiteSpace(de.URL) ||
                  !string.IsNullOrWhiteSpace(de.FPS);
            if (ret)
            {
                ret = _validateFPS(de.FPS);
            }
            return ret;
        }

        /// <summary>
        /// Requires name, URL and rate, a rate from 1 to 30, and a URL that UriBuilder can parse.
        /// The last check pairs the selected channel type with prefix tests on textBlockURL's text.
        /// </summary>
        private bool ValidateTab()
        {
            bool ret = false;
            ret = !string.IsNullOrWhiteSpace(TextBoxName.Text) &&
                  !string.IsNullOrWhiteSpace(TextBoxURL.Text) &&
                  !string.IsNullOrWhiteSpace(TextBoxFPS.Text);
            if (ret)
            {
                ret = _validateFPS(TextBoxFPS.Text);
            }
            if (ret)
            {
                // Only the constructor's exception matters, and the builder is discarded. It
                // guards the URL setter, which builds a UriBuilder from the same text.
                try
                {
                    System.UriBuilder builder2 = new System.UriBuilder(TextBoxURL.Text);
                }
                catch (Exception ) { ret = false; }
            }
            if (ret)
            {
                ret = (((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_VIRTUAL) && (textBlockURL.Text.ToLower().StartsWith("virtual") == true)) ||
                      (((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_IPCAMERA) && (textBlockURL.Text.ToLower().StartsWith("virtual") == false)) ||
                      (((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_ENCODER) && (textBlockURL.Text.ToLower().StartsWith("virtual") == false) && (textBlockURL.Text.ToLower().StartsWith("nvr") == false)) ||
                      (((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_NVR) && (textBlockURL.Text.ToLower().StartsWith("nvr") == true));
            }
            return ret;
        }

        /// <summary>
        /// Accepts whole numbers from 1 to 30. For example, "30" passes, while "0", "31", "7.5" and
        /// blank text fail.
        /// </summary>
        private bool _validateFPS(string text)
        {
            bool ret = false;
            if (!string.IsNullOrWhiteSpace(text))
            {
                int val = 0;
                ret = int.TryParse(text, out val);
                if (ret)
                {
                    ret = val <= 30 && val > 0;
                }
            }
            return ret;
        }

        /// <summary>
        /// The Cancel button. DialogResult is false, and DevicesToSave is left as it was.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Search type 1 looks for encoders; any other channel type uses 0. A found encoder opens
        /// its channel-mapping dialog. Any other found device replaces the current slot's device
        /// but keeps the slot's ID, is marked active, selects ONVIF PTZ if it reports that
        /// capability, and is reloaded into the form.
        /// </summary>
        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            CaptureDevice found_device = _FindDevice((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_ENCODER ? 1 : 0);
            if (found_device != null)
            {
                if ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_ENCODER)
                {
                    ValriRen.NVR.DeviceDiscovery.AnalogEncoder.EncoderTemplate template = found_device.Properties.Get<ValriRen.NVR.DeviceDiscovery.AnalogEncoder.EncoderTemplate>("encoder", null);
                    _DisplayEncoderSetup(template);
                }
                else
                {
                    found_device.ID = _data_entry[(int)TabMain.Tag].Device.ID;
                    if (found_device.HasCapability("ptz"))
                    {
                        found_device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ONVIF);
                    }
                    _data_entry[(int)TabMain.Tag].Device = found_device;
                    _data_entry[(int)TabMain.Tag].Active = true;
                    SelectButton((int)TabMain.Tag);
                }
            }
        }

        /// <summary>
        /// Returns the device chosen in the modal finder, or null if the dialog is cancelled.
        /// </summary>
        private CaptureDevice _FindDevice(int device_search_type)
        {
            CaptureDevice cd = null;
            WindowFindDevice wfd = new WindowFindDevice();
            wfd.Owner = this;
            wfd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wfd.DeviceDiscoveryUIHelper = DeviceDiscoveryUIHelper;
            wfd.FindDevicesOfType = device_search_type;
            bool did_find_device = wfd.ShowDialog().Value;
            if (did_find_device)
            {
                cd = wfd.SelectedDevice;
            }
            return cd;
        }

        /// <summary>
        /// Maps NVR slots to channels of one encoder, identified by its MAC address. The rows
        /// offered are the unassigned slots plus the slots already mapped to this encoder, sorted.
        /// After OK, each row with a channel above 0 configures its slot; a row without a channel
        /// clears a slot that was mapped before.
        /// </summary>
        private void _DisplayEncoderSetup(EncoderTemplate encoder)
        {
            if (encoder != null)
            {
                // Slots already used by this encoder are added to the free list so their current
                // mapping can be edited or removed.
                List<int> available_camera_numbers = _GetUnassignedNVRCameraNumbers();
                Dictionary<int, int> existing_assignments = _GetExistingChannelToEncoderAssigments(encoder.MACAddress);
                foreach (int nvr_channel in existing_assignments.Keys)
                {
                    if (!available_camera_numbers.Contains(nvr_channel))
                    {
                        available_camera_numbers.Add(nvr_channel);
                    }
                }
                available_camera_numbers.Sort();

                List<ChannelAssigmentDataSource> data = new List<ChannelAssigmentDataSource>();
                foreach (int nvr_channel in available_camera_numbers)
                {
                    ChannelAssigmentDataSource cads = new ChannelAssigmentDataSource(encoder.Channels);
                    cads.ID = nvr_channel;
                    cads.SetNVRCameraNumber(nvr_channel);
                    if (existing_assignments.ContainsKey(nvr_channel))
                    {
                        cads.SetSelectedEncoderChannel(existing_assignments[nvr_channel]);
                    }
                    data.Add(cads);
                }

                // Credentials come from the user-info part of the current slot's URL. They are
                // used only when it splits into exactly two parts on ":". For example, "admin:pw"
                // gives admin and pw, while a user name without a password leaves both blank.
                string username = string.Empty;
                string password = string.Empty;
                string cam_url = _data_entry[(int)TabMain.Tag].URL;
                if (!string.IsNullOrEmpty(cam_url))
                {
                    Uri cam_uri = new Uri(cam_url);
                    if (!string.IsNullOrEmpty(cam_uri.UserInfo))
                    {
                        string[] toks = cam_uri.UserInfo.Split(':');
                        if (toks.Length == 2)
                        {
                            username = toks[0];
                            password = toks[1];
                        }
                    }
                }

                // The encoder manager edits the assignment rows in place. The loop below reads the
                // same row objects back from CameraAssigments.
                WindowAnalogEncoderManager wfe = new WindowAnalogEncoderManager();
                wfe.CameraAssigments = data;
                wfe.EncoderDescription = encoder;
                wfe.Username = username;
                wfe.Password = password;
                wfe.Owner = this;
                wfe.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                bool did_win_finish_ok = wfe.ShowDialog().Value;
                if (did_win_finish_ok)
                {
                    // Remembered so the form can return to this slot after each mapped slot has
                    // been visited to save it.
                    int previous_controller_cam_id = (int)TabMain.Tag;
                    foreach (ChannelAssigmentDataSource item in wfe.CameraAssigments)
                    {
                        if (item.GetNVRCameraNumber() > -1)
                        {
                            // Any changes are stashed...
                            if (!existing_assignments.ContainsKey(item.GetNVRCameraNumber()) && (item.GetSelectedEncoderChannel() > 0))
                            {
                                // A newly mapped slot that is still empty gets a blank device
                                // numbered by its slot, ready for the properties set next.
                                if (_data_entry[item.GetNVRCameraNumber()] == null)
                                {
                                    _data_entry[item.GetNVRCameraNumber()] = new DataEntry(new CaptureDevice(), null);
                                    _data_entry[item.GetNVRCameraNumber()].Device.ID = item.GetNVRCameraNumber();
                                }
                            }
                            // Configures the slot as an encoder channel: camera number, channel,
                            // template, MAC, an "Encoder Ch n" name, active, and the encoder's URL
                            // for that channel. The slot is then selected and saved so the form's
                            // other settings are written too, before returning to the original
                            // slot.
                            if (item.GetSelectedEncoderChannel() > 0)
                            {
                                Constants constants = new Constants();
                                _data_entry[item.GetNVRCameraNumber()].Device.Properties.Set(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, item.GetNVRCameraNumber());
                                _data_entry[item.GetNVRCameraNumber()].Device.Properties.Set(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER_CHANNEL, item.GetSelectedEncoderChannel());
                                _data_entry[item.GetNVRCameraNumber()].Device.Properties.Set(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER, encoder);
                                _data_entry[item.GetNVRCameraNumber()].Device.Properties.Set(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS, encoder.MACAddress);
                                _data_entry[item.GetNVRCameraNumber()].Device.FriendlyName = "Encoder Ch " + item.GetSelectedEncoderChannel().ToString();
                                _data_entry[item.GetNVRCameraNumber()].Active = true;
                                string url = encoder.GetURL(item.GetSelectedEncoderChannel());

                                // Credentials from the manager are put into the channel URL only
                                // when both the user name and password are non-empty.
                                if (!string.IsNullOrEmpty(wfe.Username) && !string.IsNullOrEmpty(wfe.Password))
                                {
                                    UriBuilder builder = new UriBuilder(url);
                                    builder.UserName = wfe.Username;
                                    builder.Password = wfe.Password;
                                    url = builder.Uri.ToString();
                                }
                                _data_entry[item.GetNVRCameraNumber()].URL = url;
                                _DecorateButton(item.GetNVRCameraNumber());

                                SelectButton(item.GetNVRCameraNumber());
                                SaveTab(_camera_buttons[item.GetNVRCameraNumber()]);
                                SelectButton(previous_controller_cam_id);
                            }
                            else
                            {
                                // A row left without a channel clears its slot only if that slot
                                // was mapped to this encoder before, so unrelated cameras in free
                                // slots are untouched.
                                if (existing_assignments.ContainsKey(item.GetNVRCameraNumber()))
                                {
                                    if (_data_entry[item.GetNVRCameraNumber()] != null)
                                    {
                                        SelectButton(item.GetNVRCameraNumber());
                                        _ClearDevice(item.GetNVRCameraNumber());
                                        SelectButton(previous_controller_cam_id);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps slots to cameras on a remote NVR. A URI with a scheme other than NVR is ignored.
        /// The subscriber to RemoteNVRParamsRequested supplies the remote camera list, and the
        /// dialog only proceeds when active cameras, camera names, sample images and a connection
        /// are all returned. Existing slots pointing at the same host and port are pre-mapped.
        /// After OK, slots are configured or cleared as in the encoder flow.
        /// </summary>
        private void _DisplayRemoteNVRSetup(Uri uri)
        {
            // For example, an "rtsp" URI counts as the wrong type and is dropped, so the
            // subscriber receives no pre-filled connection.
            if ((uri != null) && (!string.IsNullOrWhiteSpace(uri.Scheme)) && (uri.Scheme.ToLower() != DeviceScheme.NVR.ToString().ToLower()))
            { // Wrong type sent...
                uri = null;
            }
            Dictionary<int, int> active_cameras = new Dictionary<int, int>();
            Dictionary<int, string> camera_names = new Dictionary<int, string>();
            List<SampleImageSource> sample_images = new List<SampleImageSource>();
            ConnectionInformation connection = null;
            string remote_nvr_site_name = "No Name";

            // Cancel starts true, so without a subscriber the method ends without showing
            // anything.
            RemoteNVRParamsEventArgs rnpea = new RemoteNVRParamsEventArgs();
            rnpea.Cancel = true;
            EventHandler<RemoteNVRParamsEventArgs> handler = RemoteNVRParamsRequested;
            if (handler != null)
            {
                rnpea.Cancel = false;
                try
                {
                    if (uri != null)
                    {
                        UriBuilder builder = new UriBuilder(uri);
                        connection = new ConnectionInformation();
                        connection.Host = builder.Host;
                        connection.Port = builder.Port;
                        connection.User.Username = builder.UserName;
                        connection.User.Password = builder.Password;
                        rnpea.Connection = connection;
                    }
                }
                catch (Exception) { }
                // Parse errors above are ignored, so the handler is still raised, just without a
                // connection.
                handler(this, rnpea);
                // Cancel is set true again and cleared only if the nested checks below find all
                // three lists and a connection. A missing key quietly aborts the dialog.
                if (!rnpea.Cancel)
                {
                    rnpea.Cancel = true;
                    const string KEY_ACTIVE_CAMERAS = "activecameras";
                    const string KEY_CAMERA_NAMES = "cameranames";
                    const string KEY_SAMPLE_IMAGES = "sampleimages";

                    const string KEY_REMOTE_NVR_SITE_NAME = "sitename";
                    const string KEY_REMOTE_NVR_SERIAL_NUMBER = "serialnumber";
                    // The activecameras map is keyed by remote camera ID, with the remote camera
                    // number as the value. Slot names later show that value plus one.
                    if (rnpea.RemoteNVRParams.ContainsKey(KEY_ACTIVE_CAMERAS))
                    {
                        active_cameras = (Dictionary<int, int>)rnpea.RemoteNVRParams[KEY_ACTIVE_CAMERAS];
                        if (rnpea.RemoteNVRParams.ContainsKey(KEY_CAMERA_NAMES))
                        {
                            camera_names = (Dictionary<int, string>)rnpea.RemoteNVRParams[KEY_CAMERA_NAMES];
                            if (rnpea.RemoteNVRParams.ContainsKey(KEY_SAMPLE_IMAGES))
                            {
                                sample_images = (List<SampleImageSource>)rnpea.RemoteNVRParams[KEY_SAMPLE_IMAGES];
                                if (rnpea.Connection != null)
                                {
                                    connection = rnpea.Connection;
                                    rnpea.Cancel = false;
                                }
                            }
                        }
                    }
                    // Site name and serial number are joined with a comma. For example, "Office"
                    // and "A1" give "Office, A1". With no site name key, the "No Name" default is
                    // kept in front of the serial.
                    if (rnpea.RemoteNVRParams.ContainsKey(KEY_REMOTE_NVR_SITE_NAME))
                    {
                        remote_nvr_site_name = (string)rnpea.RemoteNVRParams[KEY_REMOTE_NVR_SITE_NAME];
                    }
                    if (rnpea.RemoteNVRParams.ContainsKey(KEY_REMOTE_NVR_SERIAL_NUMBER))
                    {
                        remote_nvr_site_name += (!string.IsNullOrWhiteSpace(remote_nvr_site_name) ? ", " : string.Empty) + (string)rnpea.RemoteNVRParams[KEY_REMOTE_NVR_SERIAL_NUMBER];
                    }
                }
            }
            // Everything below needs the connection and lists the subscriber returned.
            if (!rnpea.Cancel)
            {
                // previously_mapped_cameras maps a local slot to a remote camera ID.
                List<int> available_camera_numbers = _GetUnassignedNVRCameraNumbers();
                Dictionary<int, int> previously_mapped_cameras = new Dictionary<int, int>();

                if (connection != null)
                {
                    // Only slots whose device points at this host and port are considered. Their
                    // URLs carry either "id:" or "camera:" values from
                    // _GetExistingChannelToRemoteNVRAssigments.
                    Dictionary<int, string> existing_assignments = _GetExistingChannelToRemoteNVRAssigments(connection);
                    foreach (int nvr_channel in existing_assignments.Keys)
                    {
                        // Numbers will be camera:# if this camera number is allready accounted for by a remotely connected camera number...
                        if (existing_assignments[nvr_channel].Contains("camera:"))
                        {
                            // A "camera:n" value names a remote camera number, which is turned
                            // into the remote ID whose active_cameras value equals it. For
                            // example, "camera:3" maps to the key whose value is 3. Numbers with
                            // no match are left unmapped.
                            string cam_number_as_text = existing_assignments[nvr_channel].Replace("camera:", string.Empty);
                            int camera_number = 0;
                            if (int.TryParse(cam_number_as_text, out camera_number))
                            {
                                var collection = active_cameras.Where(ac => ac.Value == camera_number);
                                if (collection.Count() > 0)
                                {
                                    previously_mapped_cameras[nvr_channel] = collection.FirstOrDefault().Key;
                                }
                            }
                        }
                        // If the new strings are used to access this camera, helps us retain a look at exiting camera mappings going forward.
                        if (existing_assignments[nvr_channel].Contains("id:"))
                        {
                            // An "id:n" value is already a remote camera ID and is used as is,
                            // overriding any camera-number match for the same slot.
                            string cam_id_as_text = existing_assignments[nvr_channel].Replace("id:", string.Empty);
                            int camera_id = 0;
                            if (int.TryParse(cam_id_as_text, out camera_id))
                            {
                                previously_mapped_cameras[nvr_channel] = camera_id;
                            }
                        }
                    }
                }

                // Already-mapped slots join the free slots so their mapping appears in the dialog
                // and can be changed.
                foreach (int nvr_channel in previously_mapped_cameras.Keys)
                {
                    if (!available_camera_numbers.Contains(nvr_channel))
                    {
                        available_camera_numbers.Add(nvr_channel);
                    }
                }
                available_camera_numbers.Sort();

                // Each row gets the remote sample images and the supported resolution list for
                // choosing a camera and the transmit resolution.
                List<RemoteNVRChannelAssigmentDataSource> data = new List<RemoteNVRChannelAssigmentDataSource>();
                foreach (int nvr_channel in available_camera_numbers)
                {
                    RemoteNVRChannelAssigmentDataSource cads = new RemoteNVRChannelAssigmentDataSource(sample_images, General.GetSupportedResolutions(false));
                    cads.ID = nvr_channel;
                    cads.SetNVRCameraNumber(nvr_channel);
                    if (previously_mapped_cameras.ContainsKey(nvr_channel))
                    {
                        cads.SetSelectedRemoteNVRCameraID(previously_mapped_cameras[nvr_channel]);
                    }
                    data.Add(cads);
                }

                // The current URI's query supplies the transmit resolution. A "resolutionword"
                // value overrides "resolution" when both are present.
                Dictionary<string, string> queries = General.ParseQueryString(uri == null ? string.Empty : uri.Query);
                WindowRemoteNVRManager wfe = new WindowRemoteNVRManager();
                wfe.RemoteNVRUser = connection.User.Username;
                wfe.RemoteNVRHost = connection.Host + ":" + connection.Port.ToString();
                wfe.RemoteNVRName = remote_nvr_site_name;
                wfe.RemoteNVRSampleImages = sample_images;

                if (queries.ContainsKey("resolution"))
                {
                    wfe.RemoteNVRTransmitResolution = queries["resolution"];
                }
                if (queries.ContainsKey("resolutionword"))
                { // New resolution tokens show the word from the resolutions that match the available supported setup higher resolutions...
                    wfe.RemoteNVRTransmitResolution = queries["resolutionword"];
                }

                wfe.CameraAssigments = data;
                wfe.Owner = this;
                wfe.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                bool did_win_finish_ok = wfe.ShowDialog().Value;
                // Rows with a remote ID of -1 or more configure their slot, and other rows clear a
                // slot that was mapped before. Each configured slot is selected and saved, then
                // the form returns to the original slot.
                if (did_win_finish_ok)
                {
                    int previous_controller_cam_id = (int)TabMain.Tag;
                    foreach (RemoteNVRChannelAssigmentDataSource item in wfe.CameraAssigments)
                    {
                        if (item.GetNVRCameraNumber() > -1)
                        {
                            // Any changes are stashed...
                            if (!previously_mapped_cameras.ContainsKey(item.GetNVRCameraNumber()) && (item.GetSelectedRemoteNVRCameraID() > -1))
                            {
                                // A newly mapped empty slot gets a blank device numbered by its
                                // slot.
                                if (_data_entry[item.GetNVRCameraNumber()] == null)
                                {
                                    _data_entry[item.GetNVRCameraNumber()] = new DataEntry(new CaptureDevice(), null);
                                    _data_entry[item.GetNVRCameraNumber()].Device.ID = item.GetNVRCameraNumber();
                                }
                            }
                            if (item.GetSelectedRemoteNVRCameraID() > -1)
                            {
                                Constants constants = new Constants();
                                _data_entry[item.GetNVRCameraNumber()].Device.Properties.Set(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, item.GetNVRCameraNumber());
                                _data_entry[item.GetNVRCameraNumber()].Device.Properties.Set(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.MAINTAIN_ASPECT_RATIO, true);
                                // The name uses the remote camera number plus one. For example,
                                // remote ID 7 whose active_cameras value is 2 gives "Remote NVR
                                // Camera# 3". An ID not found in active_cameras throws here.
                                _data_entry[item.GetNVRCameraNumber()].Device.FriendlyName = "Remote NVR Camera# " + (active_cameras[item.GetSelectedRemoteNVRCameraID()] + 1).ToString();
                                _data_entry[item.GetNVRCameraNumber()].Active = true;
                                // The URL embeds the connection's credentials, host and port. Its
                                // query holds "id" and "resolutionword", which
                                // _GetExistingChannelToRemoteNVRAssigments and the resolution
                                // lookup above read back the next time this dialog opens.
                                _data_entry[item.GetNVRCameraNumber()].URL = "nvr:\\\\" + connection.User.Username + ":" + connection.User.Password + "@" + connection.Host + ":" + connection.Port.ToString() + "?id=" + item.GetSelectedRemoteNVRCameraID().ToString() + "&resolutionword=" + wfe.RemoteNVRTransmitResolution;
                                _DecorateButton(item.GetNVRCameraNumber());

                                // Selecting and saving writes the form's remaining settings into
                                // the newly configured slot before returning to the slot that
                                // opened the dialog.
                                SelectButton(item.GetNVRCameraNumber());
                                SaveTab(_camera_buttons[item.GetNVRCameraNumber()]);
                                SelectButton(previous_controller_cam_id);
                            }
                            else
                            {
                                // Only slots mapped to this remote NVR before are cleared when
                                // their row has no remote camera.
                                if (previously_mapped_cameras.ContainsKey(item.GetNVRCameraNumber()))
                                {
                                    if (_data_entry[item.GetNVRCameraNumber()] != null)
                                    {
                                        SelectButton(item.GetNVRCameraNumber());
                                        _ClearDevice(item.GetNVRCameraNumber());
                                        SelectButton(previous_controller_cam_id);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A slot counts as free when it is empty or its entry has no URL. Both encoder and remote
        /// NVR mapping use this to offer slots.
        /// </summary>
        private List<int> _GetUnassignedNVRCameraNumbers()
        {
            List<int> ret = new List<int>();
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] == null)
                {
                    ret.Add(index);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(_data_entry[index].URL))
                    {
                        ret.Add(index);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns slot to encoder channel for every slot whose encoder template has the given MAC
        /// address. Slots without a channel value (-1) are skipped.
        /// </summary>
        private Dictionary<int, int> _GetExistingChannelToEncoderAssigments(string mac_address)
        {
            Dictionary<int, int> assignments = new Dictionary<int, int>();
            Constants constants = new Constants();
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] != null)
                {
                    EncoderTemplate encoder = _data_entry[index].Device.Properties.Get<EncoderTemplate>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER, null);
                    if ((encoder != null) && (encoder.MACAddress == mac_address))
                    {
                        int channel = _data_entry[index].Device.Properties.Get<int>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER_CHANNEL, -1);
                        int nvr_channel = index;
                        if (channel > -1)
                        {
                            assignments[nvr_channel] = channel;
                        }
                    }
                }
            }
            return assignments;
        }

        /// <summary>
        /// Returns slot to "id:n" or "camera:n" for every slot whose device URI has the given host
        /// and port and whose selected stream uses the NVR scheme. The "id" query value is
        /// preferred; "camera" is used only when no numeric id is present.
        /// </summary>
        private Dictionary<int, string> _GetExistingChannelToRemoteNVRAssigments(ConnectionInformation connection)
        {
            Dictionary<int, string> assignments = new Dictionary<int, string>();
            Constants constants = new Constants();
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] != null)
                {
                    // Only interrested in ways we are connected to a nvr...
                    if ((_data_entry[index].Device.DeviceURI.Host == connection.Host) &&
                         (_data_entry[index].Device.DeviceURI.Port == connection.Port) &&
                        (_data_entry[index].Device.GetSelectedMediaStream() != null))
                    {
                        if (_data_entry[index].Device.GetSelectedMediaStream().Scheme == DeviceScheme.NVR)
                        {
                            Dictionary<string, string> queries = General.ParseQueryString(_data_entry[index].Device.GetSelectedMediaStream().MediaStream.Query);

                            int nvr_channel = index;
                            int channel = -1;
                            // For example, "?id=4&resolutionword=…" gives "id:4", while
                            // "?camera=2" gives "camera:2".
                            if (queries.Keys.Contains("id") && int.TryParse(queries["id"], out channel))
                            {
                                assignments[nvr_channel] = "id:" + channel.ToString();
                            }
                            else
                            {
                                if (queries.Keys.Contains("camera") && int.TryParse(queries["camera"], out channel))
                                {
                                    assignments[nvr_channel] = "camera:" + channel.ToString();
                                }
                            }
                        }
                    }
                }
            }
            return assignments;
        }

        /// <summary>
        /// Replaces the current slot's stream list and selection with the result of the stream
        /// dialog, then reloads the slot. Cancelling leaves the device unchanged.
        /// </summary>
        private void ButtonThisDeviceStreams_Click(object sender, RoutedEventArgs e)
        {
            CaptureDevice updated_device = _QueryDevice(_data_entry[(int)TabMain.Tag].Device);
            if (updated_device != null)
            {
                // Only the streams and the selected stream ID are copied, so the slot's other
                // properties and ID stay as they were.
                _data_entry[(int)TabMain.Tag].Device.MediaStreams = updated_device.MediaStreams;
                _data_entry[(int)TabMain.Tag].Device.SelectedMediaStreamID = updated_device.GetSelectedMediaStream().ID;
                SelectButton((int)TabMain.Tag);
            }
        }

        /// <summary>
        /// Either reuses a cached stream list, if the user chooses to, or asks for credentials and
        /// runs stream discovery. Both paths return the device from the stream dialog, or null if a
        /// dialog is cancelled.
        /// </summary>
        private CaptureDevice _QueryDevice(CaptureDevice device)
        {
            CaptureDevice ret = null;
            bool use_cache = false;
            CaptureDevice cached_device = DeviceDiscoveryUIHelper.GetDeviceSteamsCache(device);
            if (cached_device != null)
            {
                use_cache = System.Windows.MessageBox.Show("A list of this cameras streams was previously saved." + Environment.NewLine + Environment.NewLine + "  Select Yes - To use this list." + Environment.NewLine + Environment.NewLine + "  Select No - To query the camera for a new list." , "Alert", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
            }
            // Without the cache, credentials are requested first, seeded from the device's stored
            // user name and password and the remembered ONVIF logins.
            if (!use_cache)
            {
                WindowUserPass get_user_name_password = new WindowUserPass();
                get_user_name_password.Title = device.FriendlyName;
                get_user_name_password.User = device.Properties.Get<string>("username", string.Empty);
                get_user_name_password.Pass = device.Properties.Get<string>("password", string.Empty);
                get_user_name_password.PreviousUserPass = DeviceDiscoveryUIHelper.GetPreviousONVIFUserPass();
                get_user_name_password.Owner = this;
                get_user_name_password.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                bool did_input_user_pass = get_user_name_password.ShowDialog().Value;
                if (did_input_user_pass)
                {
                    // The entered credentials are written onto the passed device before stream
                    // discovery, so they stay on it even if the stream dialog is then cancelled.
                    device.Properties.Set("username", get_user_name_password.User);
                    device.Properties.Set("password", get_user_name_password.Pass);

                    WindowSelectStream ws = new WindowSelectStream();
                    ws.Device = device;
                    ws.Owner = this;
                    ws.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    ws.DeviceDisoveryUIHelper = DeviceDiscoveryUIHelper;
                    bool did_change_stream = ws.ShowDialog().Value;
                    if (did_change_stream)
                    {
                        ret = ws.Device;
                        // New credentials are remembered only after a stream was actually chosen.
                        if (get_user_name_password.IsNewUserInfo)
                        {
                            DeviceDiscoveryUIHelper.SetPreviousONVIFUserPass(get_user_name_password.PreviousUserPass);
                        }
                    }
                }
            }
            else
            {
                // The cached list is shown with discovery turned off, so the camera is not
                // contacted.
                WindowSelectStream ws = new WindowSelectStream();
                ws.DeviceDisoveryUIHelper = DeviceDiscoveryUIHelper;
                ws.Device = cached_device;
                ws.DoStreamDiscovery = false;
                ws.Owner = this;
                ws.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                bool did_change_stream = ws.ShowDialog().Value;
                if (did_change_stream)
                {
                    ret = ws.Device;
                }
            }
            return ret;
        }

        /// <summary>
        /// Copies a valid rate to every configured slot and makes it the default for slots that
        /// have none. An invalid rate changes nothing and shows a message.
        /// </summary>
        private void ButtonFPSApplyAll_Click(object sender, RoutedEventArgs e)
        {
            bool valid_entry = _validateFPS(TextBoxFPS.Text);
            if (valid_entry)
            {
                for (int index = 0; index < _data_entry.Count; index++)
                {
                    if (_data_entry[index] != null)
                    {
                        if (_data_entry[index].FPS != TextBoxFPS.Text)
                        {
                            _data_entry[index].FPS = TextBoxFPS.Text;
                        }
                    }
                }
                _default_fps = TextBoxFPS.Text;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Invalid Frame Rate");
            }
        }

        /// <summary>
        /// Copies the decode resolution to every configured slot. A selection without an "x"
        /// applies an empty value, meaning no override.
        /// </summary>
        private void ButtonDecodeResApplyAll_Click(object sender, RoutedEventArgs e)
        {
            string select_resolution = _GetResolutionFromDropDown(ComboBoxDecodeResolution);
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] != null)
                {
                    if (_data_entry[index].Device.DecodeResolution != select_resolution)
                    {
                        _data_entry[index].Device.DecodeResolution = select_resolution;
                    }
                }
            }
        }


        /// <summary>
        /// Copies the display resolution to every configured slot. "Use Decoded Resolution" applies
        /// an empty string, which SelectButton shows as the first combo item.
        /// </summary>
        private void ButtonDisplayResApplyAll_Click(object sender, RoutedEventArgs e)
        {
            string select_resolution = _GetResolutionFromDropDown(ComboBoxDisplayResolution);
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] != null)
                {
                    if (_data_entry[index].Device.Properties.Get<string>(KEY_DEVICE_DISPLAY_RES, string.Empty) != select_resolution)
                    {
                        _data_entry[index].Device.Properties.Set(KEY_DEVICE_DISPLAY_RES, select_resolution);
                    }
                }
            }
        }


        /// <summary>
        /// Copies the record resolution to every configured slot, with the same empty-string rule
        /// for the first combo item.
        /// </summary>
        private void ButtonRecordResApplyAll_Click(object sender, RoutedEventArgs e)
        {
            string select_resolution = _GetResolutionFromDropDown(ComboBoxRecordResolution);
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] != null)
                {
                    if (_data_entry[index].Device.Properties.Get<string>(KEY_DEVICE_RECORD_RES, string.Empty) != select_resolution)
                    {
                        _data_entry[index].Device.Properties.Set(KEY_DEVICE_RECORD_RES, select_resolution);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the checked record type to every configured slot. As in SaveTab, a missing key is
        /// always written.
        /// </summary>
        private void ButtonRecordTypeApplyAll_Click(object sender, RoutedEventArgs e)
        {
            RadioButton checked_button = _GetSelectedRadioButton();
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] != null)
                {
                    if ((_data_entry[index].Device.Properties.Exists(KEY_DEVICE_RECORDTYPE) == false) ||
                        (_data_entry[index].Device.Properties.Get<ImageSaveType>(KEY_DEVICE_RECORDTYPE, ImageSaveType.SaveOnMotion) != (ImageSaveType)(checked_button.Tag)))
                    {
                        _data_entry[index].Device.Properties.Set(KEY_DEVICE_RECORDTYPE, (ImageSaveType)(checked_button.Tag));
                    }
                }
            }
        }

        /// <summary>
        /// Falls back to record-on-motion when neither of the other two buttons is checked.
        /// </summary>
        private RadioButton _GetSelectedRadioButton()
        {
            RadioButton checked_button = RadioRecordOnMotion;
            if (RadioRecordContinously.IsChecked.Value)
            {
                checked_button = RadioRecordContinously;
            }
            else if (RadioRecordNever.IsChecked.Value)
            {
                checked_button = RadioRecordNever;
            }
            return checked_button;
        }

        /// <summary>
        /// Converts the selected seconds to milliseconds, truncating. For example, 0.5 gives 500.
        /// No selection gives 0.
        /// </summary>
        private int _GetPreRecordSelection()
        {
            int ret = 0;
            if (ComboBoxPreRecord.SelectedItem != null)
            {
                double seconds = (double)ComboBoxPreRecord.SelectedItem;
                ret = (int)(seconds * 1000);
            }
            return ret;
        }

        /// <summary>
        /// Returns the selected post-record value unchanged, as whole seconds, or 0 with no
        /// selection.
        /// </summary>
        private int _GetPostRecordSelection()
        {
            int ret = 0;
            if (ComboBoxPostRecord.SelectedItem != null)
            {
                ret = (int)ComboBoxPostRecord.SelectedItem;
            }
            return ret;
        }

        /// <summary>
        /// Writes both pre- and post-record to every configured slot without comparing first.
        /// </summary>
        private void ButtonPrePostApplyAll_Click(object sender, RoutedEventArgs e)
        {
            int pre_record = _GetPreRecordSelection();
            int post_record = _GetPostRecordSelection();
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] != null)
                {
                    {
                        _data_entry[index].Device.Properties.Set(KEY_DEVICE_PRERECORD, pre_record);
                        _data_entry[index].Device.Properties.Set(KEY_DEVICE_POSTRECORD, post_record);
                    }
                }
            }
        }

        /// <summary>
        /// When the live image is hidden, the display resolution no longer applies, so its combo is
        /// disabled.
        /// </summary>
        private void CheckBoxDisplayLiveImage_Click(object sender, RoutedEventArgs e)
        {
            ComboBoxDisplayResolution.IsEnabled = !CheckBoxDisplayLiveImage.IsChecked.Value;
        }

        /// <summary>
        /// Copies the hide-live-display flag to every configured slot.
        /// </summary>
        private void ButtonHideLiveDisplayApplyAll_Click(object sender, RoutedEventArgs e)
        {
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] != null)
                {
                    if (_data_entry[index].Device.Properties.Get<bool>(KEY_DEVICE_HIDEDISPLAY, false) != CheckBoxDisplayLiveImage.IsChecked.Value)
                    {
                        _data_entry[index].Device.Properties.Set(KEY_DEVICE_HIDEDISPLAY, CheckBoxDisplayLiveImage.IsChecked.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the keep-aspect flag to every configured slot.
        /// </summary>
        private void ButtonMaintinAspectApplyAll_Click(object sender, RoutedEventArgs e)
        {
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if (_data_entry[index] != null)
                {
                    if (_data_entry[index].Device.Properties.Get<bool>(KEY_DEVICE_MAINTAINASPECT, false) != CheckBoxMaintainAspect.IsChecked.Value)
                    {
                        _data_entry[index].Device.Properties.Set(KEY_DEVICE_MAINTAINASPECT, CheckBoxMaintainAspect.IsChecked.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Backs up either all slots or the current slot to a config file after the configuration
        /// validates. Validation also updates DevicesToSave and the change tracking, just as OK
        /// does.
        /// </summary>
        private void ButtonBackupCameraConfig_Click(object sender, RoutedEventArgs e)
        {
            // _ValidateConfiguration saves the current tab first, so the backup includes unsaved
            // edits in the form.
            bool did_validate_trigger = _ValidateConfiguration(sender);
            if (did_validate_trigger)
            {
                System.Windows.Forms.SaveFileDialog save = new System.Windows.Forms.SaveFileDialog();
                save.DefaultExt = "config";
                save.OverwritePrompt = true;
                save.FileName = "All Cameras";
                save.Filter = "Config files (*.config)|*.config";
                save.InitialDirectory = General.GetServerMyDocumentsFolder();
                WindowCameraBackupSelector wcbs = new WindowCameraBackupSelector();
                wcbs.Owner = this;
                wcbs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                bool result_ok = wcbs.ShowDialog().Value;
                if (result_ok)
                {
                    // The full backup uses the same filter as DevicesToSave: non-empty slots with
                    // a name, URL or rate and a valid rate.
                    if (wcbs.Selection == WindowCameraBackupSelector.BackupSelection.All)
                    {
                        if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            List<CaptureDevice> capture_devices = new List<CaptureDevice>();
                            for (int index = 0; index < _data_entry.Count; index++)
                            {
                                if (_data_entry[index] != null)
                                {
                                    bool has_name_or_url_or_fps = ValidateDataEntry(_data_entry[index]);
                                    if (has_name_or_url_or_fps)
                                    {
                                        capture_devices.Add(_data_entry[index].Device);
                                    }
                                }
                            }
                            ValriRen.Utilities.XML.Binary.Serialize binary_is = new ValriRen.Utilities.XML.Binary.Serialize();
                            bool did_save = binary_is.ToDisk(save.FileName, capture_devices, true);
                            System.Windows.Forms.MessageBox.Show(did_save ? "Saved Devices Successfully" : "Error Saving Devices", "Save Devices");
                        }
                    }
                    else
                    {
                        // The single backup writes the current slot's device. An empty slot shows
                        // a message and writes no file.
                        save.FileName = "Single Camera Backup";
                        if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            if (_data_entry[(int)TabMain.Tag] != null)
                            {
                                ValriRen.Utilities.XML.Binary.Serialize binary_is = new ValriRen.Utilities.XML.Binary.Serialize();
                                bool did_save = binary_is.ToDisk(save.FileName, _data_entry[(int)TabMain.Tag].Device, true);
                                System.Windows.Forms.MessageBox.Show(did_save ? "Saved Device Successfully" : "Error Saving Device", "Save Single Device");
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Selected Camera Not Configured");
                            }
                        }
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Invalid Entries Found, please correct.", "Cannot Save");
            }
        }

        /// <summary>
        /// Restores either a device list, replacing every slot, or a single device, replacing the
        /// current slot. The file's object type must match the chosen mode, or an error is shown.
        /// </summary>
        private void ButtonRestoreCameraConfig_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            open.InitialDirectory = General.GetServerMyDocumentsFolder();
            open.Filter = "Config files (*.config)|*.config";
            WindowCameraBackupSelector wcbs = new WindowCameraBackupSelector();
            wcbs.Owner = this;
            wcbs.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wcbs.Restore = true;
            bool result_ok = wcbs.ShowDialog().Value;
            if (result_ok)
            {
                if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    ValriRen.Utilities.XML.Binary.Serialize binary_is = new ValriRen.Utilities.XML.Binary.Serialize();
                    object obj = binary_is.FromDisk(open.FileName);
                    if (obj != null)
                    {
                        if (wcbs.Selection == WindowCameraBackupSelector.BackupSelection.All)
                        {
                            // A restored list replaces DevicesToEdit and is placed by
                            // camera-number property, with no snapshots. Devices without a camera
                            // number are not placed.
                            List<CaptureDevice> capture_devices = obj as List<CaptureDevice>;
                            if (capture_devices == null)
                            {
                                obj = null;
                            }
                            else
                            {
                                _ClearDevices();
                                DevicesToEdit = capture_devices;
                                _AssignDevicesToButtons(new Dictionary<int, BitmapSource>());
                                SelectButton(0);
                            }
                        }
                        else
                        {
                            // If the user declines the overwrite, obj stays non-null, so no error
                            // message follows.
                            bool restore_device = System.Windows.MessageBox.Show("This configuration will overwrite the currently selected camera, continue ?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
                            if (restore_device)
                            {
                                CaptureDevice capture_device = obj as CaptureDevice;
                                if (capture_device == null)
                                {
                                    obj = null;
                                }
                                else
                                {
                                    // The restored device takes the current slot's number as its
                                    // ID. Its camera-number property is only brought in line when
                                    // SaveTab next saves this slot.
                                    int camera_number = (int)TabMain.Tag;
                                    _data_entry[camera_number] = new DataEntry(capture_device);
                                    _data_entry[camera_number].Device.ID = camera_number;
                                    _DecorateButton(camera_number);
                                }
                            }
                        }
                    }
                    // Reached for unreadable files and for files whose content does not match the
                    // chosen mode.
                    if (obj == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Invalid Camera Configuration File", "Error");
                    }
                }
            }
        }

        /// <summary>
        /// Layout for IP Camera: the URL is editable, search and manual setup are offered, and
        /// virtual, encoder and remote NVR controls are hidden.
        /// </summary>
        private void radioChannelTypeIPStream_Checked(object sender, RoutedEventArgs e)
        {
            textBlockURL.Text = "Stream URL :";
            ButtonSearch.Visibility = Visibility.Visible;
            ButtonSetupManual.Visibility = Visibility.Visible;
            ButtonSearch.Content = "Search For Cameras...";
            ButtonThisDeviceStreams.Visibility = Visibility.Visible;
            TextBoxURL.IsEnabled = true;
            ButtonSetupVirtual.Visibility = Visibility.Hidden;
            comboBoxTCPUDP.IsEnabled = true;
            ButtonModifyEncoder.Visibility = Visibility.Hidden;
            buttonCopyStream.IsEnabled = true;
            ButtonSetupRemoteNVR.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Layout for Virtual Camera: the URL box is read-only because the URL comes from the
        /// virtual setup event, and TCP/UDP and stream copying are disabled.
        /// </summary>
        private void radioChannelTypeVirtual_Checked(object sender, RoutedEventArgs e)
        {
            ButtonModifyEncoder.Visibility = Visibility.Hidden;
            ButtonSearch.Visibility = Visibility.Hidden;
            ButtonSetupManual.Visibility = Visibility.Hidden;
            ButtonThisDeviceStreams.Visibility = Visibility.Hidden;
            TextBoxURL.IsEnabled = false;
            ButtonSetupVirtual.Visibility = Visibility.Visible;
            textBlockURL.Text = "Virtual URL :";
            comboBoxTCPUDP.IsEnabled = false;
            buttonCopyStream.IsEnabled = false;
            ButtonSetupRemoteNVR.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Only a non-null VirtualCommand changes the URL box. The slot itself changes when the tab
        /// is saved.
        /// </summary>
        private void ButtonSetupVirtual_Click(object sender, RoutedEventArgs e)
        {
            EventHandler<VirtualCameraParamsEventArgs> handler = VirtualCameraParamsRequested;
            if (handler != null)
            {
                VirtualCameraParamsEventArgs vcpea = new VirtualCameraParamsEventArgs();
                handler(this, vcpea);
                if (vcpea.VirtualCommand != null)
                {
                    _SetTextBoxURL(vcpea.VirtualCommand.ToString());
                }
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// After confirmation, clears the current slot and reselects it, which fills it with a
        /// fresh default entry.
        /// </summary>
        private void buttonDeleteDevices_Click(object sender, RoutedEventArgs e)
        {
            int camera_number = (int)TabMain.Tag;
            if (_data_entry[camera_number] != null)
            {
                bool is_ok = System.Windows.Forms.MessageBox.Show("Permanently Delete : " + _data_entry[camera_number].Name, "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;
                if (is_ok)
                {
                    _ClearDevice(camera_number);
                    SelectButton(camera_number);
                }
            }
        }

        /// <summary>
        /// After confirmation, empties every slot and DevicesToEdit and selects slot 0. The
        /// deletions are reported only after the next validation.
        /// </summary>
        private void buttonDeleteAllDevices_Click(object sender, RoutedEventArgs e)
        {
            bool is_ok = System.Windows.Forms.MessageBox.Show("Permanently Delete All Devices", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes;
            if (is_ok)
            {
                _ClearDevices();
                SelectButton(0);
            }
        }

        /// <summary>
        /// Layout for Video Encoder: the URL box is read-only and search looks for encoders. A slot
        /// that already has an encoder template gets the modify button instead of search.
        /// </summary>
        private void radioChannelTypeEncoder_Checked(object sender, RoutedEventArgs e)
        {
            ButtonSearch.Visibility = Visibility.Visible;
            ButtonSetupManual.Visibility = Visibility.Hidden;
            ButtonSearch.Content = "Search For Encoders...";
            ButtonThisDeviceStreams.Visibility = Visibility.Hidden;
            TextBoxURL.IsEnabled = false;
            ButtonSetupVirtual.Visibility = Visibility.Hidden;
            textBlockURL.Text = "Encoder URL :";
            comboBoxTCPUDP.IsEnabled = true;
            buttonCopyStream.IsEnabled = false;
            ButtonSetupRemoteNVR.Visibility = Visibility.Hidden;
            if ((TabMain.Tag != null) && (_data_entry[(int)TabMain.Tag] != null))
            {
                Constants constants = new Constants();
                if (_data_entry[(int)TabMain.Tag].Device.Properties.Exists(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER))
                {
                    ButtonSearch.Visibility = Visibility.Hidden;
                    ButtonModifyEncoder.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Reopens the channel-mapping dialog for the current slot's encoder template. Without a
        /// template, _DisplayEncoderSetup does nothing.
        /// </summary>
        private void ButtonModifyEncoder_Click(object sender, RoutedEventArgs e)
        {
            if ((TabMain.Tag != null) && (_data_entry[(int)TabMain.Tag] != null))
            {
                Constants constants = new Constants();
                EncoderTemplate encoder = _data_entry[(int)TabMain.Tag].Device.Properties.Get<EncoderTemplate>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ENCODER, null);
                _DisplayEncoderSetup(encoder);
            }
        }

        private void buttonCopyStream_Click(object sender, RoutedEventArgs e)
        {
            // Collect a list of all devices that are not virtual ...
            int cam_id = (int)TabMain.Tag;
            // Candidates are the other slots whose selected stream is not virtual. Only the URL
            // text box is filled; the slot changes when the tab is saved.
            List<CaptureDevice> allowed_to_copy = new List<CaptureDevice>();
            for (int index = 0; index < _data_entry.Count; index++)
            {
                if ((cam_id != index) && (_data_entry[index] != null) && (_data_entry[index].Device != null))
                {
                    if ((_data_entry[index].Device.GetSelectedMediaStream() != null) &&
                        (_data_entry[index].Device.GetSelectedMediaStream().Scheme != DeviceScheme.VIRTUAL))
                    {
                        allowed_to_copy.Add(_data_entry[index].Device);
                    }
                }
            }
            if (allowed_to_copy.Count > 0)
            {
                WindowCopyStream copy_window = new WindowCopyStream();
                copy_window.Devices = allowed_to_copy;
                copy_window.Owner = this;
                copy_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                bool dialog_was_selected = copy_window.ShowDialog().Value;
                if (dialog_was_selected)
                {
                    _SetTextBoxURL(copy_window.URL);
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("No Devices To Copy From");
            }
        }

        /// <summary>
        /// The combo's protocol is written onto the device first so PTZProtocolSelector picks the
        /// matching editor. If no editor exists, or the editor does not report success, the
        /// previous protocol is restored.
        /// </summary>
        private void buttonConfigurerPelco_Click(object sender, RoutedEventArgs e)
        {
            if ((TabMain.Tag != null) && (_data_entry[(int)TabMain.Tag] != null))
            {
                // An empty string stands for no protocol stored before, and it is what gets
                // written back on failure.
                string old_protocol = _data_entry[(int)TabMain.Tag].Device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty);
                _data_entry[(int)TabMain.Tag].Device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, (string)comboBoxPTZProtocol.SelectedItem);
                bool executed_ok = false;
                IPTZProtocolEditor editor = PTZProtocolSelector.SelectProtocolEditor(_data_entry[(int)TabMain.Tag].Device);
                if (editor != null)
                {
                    editor.DeviceDiscoveryUIHelper = DeviceDiscoveryUIHelper;
                    executed_ok = editor.ShowDialog(_data_entry[(int)TabMain.Tag].Device, this);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("No Protocol Editor Defined.", "Editor Error", System.Windows.Forms.MessageBoxButtons.OK);
                }
                if (!executed_ok)
                {
                    _data_entry[(int)TabMain.Tag].Device.Properties.Set(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, old_protocol);
                }
            }
        }

        /// <summary>
        /// Switches the button layout when the channel type changes. SelectButton changes the type
        /// while loading a slot, so this runs on every slot selection.
        /// </summary>
        private void comboBoxChannelType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (comboBoxChannelType.SelectedItem != null)
            {
                if ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_IPCAMERA)
                {
                    radioChannelTypeIPStream_Checked(null, null);
                }
                if ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_ENCODER)
                {
                    radioChannelTypeEncoder_Checked(null, null);
                }
                if ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_VIRTUAL)
                {
                    radioChannelTypeVirtual_Checked(null, null);
                }
                // Layout for NVR Camera: the URL comes only from the remote NVR mapping, so the
                // URL box, search and stream tools are disabled and only the remote NVR setup
                // button is shown.
                if ((string)comboBoxChannelType.SelectedItem == KEY_CHANNELTYPE_NVR)
                {
                    ButtonModifyEncoder.Visibility = Visibility.Hidden;
                    ButtonSearch.Visibility = Visibility.Hidden;
                    ButtonSetupManual.Visibility = Visibility.Hidden;
                    ButtonThisDeviceStreams.Visibility = Visibility.Hidden;
                    TextBoxURL.IsEnabled = false;
                    ButtonSetupVirtual.Visibility = Visibility.Hidden;
                    textBlockURL.Text = "NVR URL :";
                    comboBoxTCPUDP.IsEnabled = false;
                    buttonCopyStream.IsEnabled = false;
                    ButtonSetupRemoteNVR.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Passes the current slot's selected stream URI, or null, to the remote NVR mapping. A URI
        /// of another scheme is discarded there.
        /// </summary>
        private void ButtonSetupRemoteNVR_Click(object sender, RoutedEventArgs e)
        {
            if ((TabMain.Tag != null) && (_data_entry[(int)TabMain.Tag] != null))
            {
                Uri uri = null;
                if (_data_entry[(int)TabMain.Tag].Device.GetSelectedMediaStream() != null)
                {
                    uri = _data_entry[(int)TabMain.Tag].Device.GetSelectedMediaStream().MediaStream;
                }
                _DisplayRemoteNVRSetup(uri);
            }
        }

        /// <summary>
        /// Puts the URL built in the manual stream dialog into the URL box. The slot changes when
        /// the tab is saved.
        /// </summary>
        private void ButtonSetupManual_Click(object sender, RoutedEventArgs e)
        {
            WindowManualStreamSetup tcp_setup = new WindowManualStreamSetup();
            tcp_setup.Owner = this;
            tcp_setup.DeviceDiscoveryUIHelper = DeviceDiscoveryUIHelper;
            tcp_setup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool was_selected = tcp_setup.ShowDialog().Value;
            if (was_selected)
            {
                _SetTextBoxURL(tcp_setup.SelectedURL);
            }
        }

        /// <summary>
        /// Lists the devices in DevicesToEdit, active ones first, in a text window. Because it
        /// reads DevicesToEdit rather than the edited slots, unsaved edits are not shown, which the
        /// opening message explains.
        /// </summary>
        private void ButtonCameraList_Click(object sender, RoutedEventArgs e)
        {
            bool ok = SelectionMenuHelper.ShowDialogA(this, "Any changes made, must be saved for them to be reflected in this list.", -1, "Ok") == -1;
            if (ok)
            {
                List<string> camera_list = new List<string>();
                foreach (CaptureDevice item in DevicesToEdit)
                {
                    if (item.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false))
                    {
                        camera_list.Add(_FormatForOutputList("ACTIVE", item));
                    }
                }
                foreach (CaptureDevice item in DevicesToEdit)
                {
                    if (!item.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false))
                    {
                        camera_list.Add(_FormatForOutputList("NOT-ACTIVE", item));
                    }
                }
                if (camera_list.Count > 0)
                {
                    WindowTextDisplay wtd = new WindowTextDisplay();
                    wtd.Owner = this;
                    wtd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    wtd.DisplayText = string.Join(Environment.NewLine, camera_list);
                    wtd.Title = "Camera List";
                    wtd.ShowDialog();
                }
                else
                {
                    SelectionMenuHelper.ShowDialogA(this, "No cameras setup.", -1, "Ok");
                }
            }
        }

        /// <summary>
        /// Builds one report line: status, camera number padded to two digits, host, camera name
        /// falling back to the friendly name, and the stream URI. For example, camera number 3
        /// gives "CAM03", and a missing number gives "CAM-1".
        /// </summary>
        private string _FormatForOutputList(string active_text, CaptureDevice item)
        {
            string ret = active_text + ", CAM" + item.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1).ToString().PadLeft(2, '0') + ", " + item.DeviceURI.Host + ", " + item.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NAME, item.FriendlyName) + ", " + item.GetSelectedMediaStream().MediaStream.ToString();
            return ret;
        }
    }
}
