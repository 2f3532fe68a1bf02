using System;
using System.IO.Ports;
using System.ComponentModel;
using System.Runtime.Serialization;
using ValriRen.NVR.UI.ClientServerCommon;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using ValriRen.NVR.DeviceDiscovery;
using System.Windows;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// URL templates for each camera command, used by HTTPGenericControl. #host# and #speed# are
    /// substituted before sending, and a blank template means that command sends no request. Speed
    /// limits apply only when MinimumSpeed is below MaximumSpeed, and DefaultSpeed only when it
    /// falls inside them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class HttpGenericConfig : ApplicationConfigurationObject
    {
        #region Configuration
        /// <summary>
        /// The user (if any) setup in the PTZ device to use PTZ functions.
        /// </summary>
        [DisplayName("1.Username")]
        [Category("1.Login Information")]
        [DataMember]
        [Description("The user (if any) setup in the PTZ device to use PTZ functions.")]
        public string Username { get; set; }

        /// <summary>
        /// The password (if any) setup in the PTZ device to use PTZ functions.
        /// </summary>
        [DisplayName("2.Password")]
        [Category("1.Login Information")]
        [DataMember]
        [Description("The password (if any) setup in the PTZ device to use PTZ functions.")]
        public string Password { get; set; }


        /// <summary>
        /// The HTTP command to pan left
        /// </summary>
        [DataMember]
        [Description("The HTTP command to pan left")]
        [Category("2.Directional Control")]
        [DisplayName("PAN Left")]
        public string PANLeft { get; set; }

        /// <summary>
        /// The HTTP command to pan right
        /// </summary>
        [DataMember]
        [Description("The HTTP command to pan right")]
        [Category("2.Directional Control")]
        [DisplayName("PAN Right")]
        public string PANRight { get; set; }


        /// <summary>
        /// The HTTP command to pan up
        /// </summary>
        [DataMember]
        [Description("The HTTP command to pan up")]
        [Category("2.Directional Control")]
        [DisplayName("PAN Up")]
        public string PANUp { get; set; }

        /// <summary>
        /// The HTTP command to pan down
        /// </summary>
        [DataMember]
        [Description("The HTTP command to pan down")]
        [Category("2.Directional Control")]
        [DisplayName("PAN Down")]
        public string PANDown { get; set; }

        /// <summary>
        /// The HTTP command to pan left up
        /// </summary>
        [DataMember]
        [Description("The HTTP command to pan left up")]
        [Category("2.Directional Control")]
        [DisplayName("PAN LeftUp")]
        public string PANLeftUp { get; set; }

        /// <summary>
        /// The HTTP command to pan right up
        /// </summary>
        [DataMember]
        [Description("The HTTP command to pan right up")]
        [Category("2.Directional Control")]
        [DisplayName("PAN RightUp")]
        public string PANRightUp { get; set; }

        /// <summary>
        /// The HTTP command to pan left down
        /// </summary>
        [DataMember]
        [Description("The HTTP command to pan left down")]
        [Category("2.Directional Control")]
        [DisplayName("PAN Left Down")]
        public string PANLeftDown { get; set; }

        /// <summary>
        /// The HTTP command to pan right down
        /// </summary>
        [DataMember]
        [Description("The HTTP command to pan right down")]
        [Category("2.Directional Control")]
        [DisplayName("PAN Right Down")]
        public string PANRightDown { get; set; }

        /// <summary>
        /// The HTTP command to stop movement
        /// </summary>
        [DataMember]
        [Description("The HTTP command to stop movement")]
        [Category("2.Directional Control")]
        [DisplayName("Move Stop")]
        public string MoveStop { get; set; }


        /// <summary>
        /// The HTTP command to zoom in
        /// </summary>
        [DataMember]
        [Description("The HTTP command to zoom in")]
        [Category("3.Lens Control")]
        [DisplayName("Zoom In")]
        public string ZoomIn { get; set; }


        /// <summary>
        /// The HTTP command to zoom out.
        /// </summary>
        [DataMember]
        [Description("The HTTP command to zoom out.")]
        [Category("3.Lens Control")]
        [DisplayName("Zoom Out")]
        public string ZoomOut { get; set; }

        /// <summary>
        /// The HTTP command to focus in
        /// </summary>
        [DataMember]
        [Description("The HTTP command to focus in")]
        [Category("3.Lens Control")]
        [DisplayName("Focus In")]
        public string FocusIn { get; set; }

        /// <summary>
        /// The HTTP command to focus out.
        /// </summary>
        [DataMember]
        [Description("The HTTP command to focus out.")]
        [Category("3.Lens Control")]
        [DisplayName("Focus Out")]
        public string FocusOut { get; set; }

        /// <summary>
        /// The HTTP command to set the movement speed.
        /// </summary>
        [DataMember]
        [Description("The HTTP command to set the movement speed.")]
        [Category("4.Speed Control")]
        [DisplayName("Set Speed")]
        public string SetSpeed { get; set; }

        /// <summary>
        /// Gets the speed.
        /// </summary>
        /// <value>The speed.</value>
        [Description("The minimum value speed can be set to.Must be less than the maximum value, otherwise a default of minimum = 1 and maximum = 100 will be used.")]
        [Category("4.Speed Control")]
        [ItemsSource(typeof(SpeedItemsSource))]
        [DataMember]
        [DisplayName("Minimum Speed")]
        public int MinimumSpeed { get; set; }

        /// <summary>
        /// Gets the speed.
        /// </summary>
        /// <value>The speed.</value>
        [Description("The maximum value speed can be set to. Must be greater than the minimum value, otherwise a default of minimum = 1 and maximum = 100 will be used.")]
        [Category("4.Speed Control")]
        [ItemsSource(typeof(SpeedItemsSource))]
        [DataMember]
        [DisplayName("Maximum Speed")]
        public int MaximumSpeed { get; set; }

        /// <summary>
        /// Gets or sets the default speed of Speed set when loading.
        /// </summary>
        /// <value>The default speed.</value>
        [Description("The default value speed is set to when interfece loads. Must be between the maximum value and the minimum value specified, otherwise it will be ignored and the minimum value will be used.")]
        [Category("4.Speed Control")]
        [DisplayName("Default Speed")]
        [DataMember]
        public int DefaultSpeed { get; set; }
        #endregion

        // Speed Items Source
        public class SpeedItemsSource : IItemsSource
        {
            /// <summary>
            /// Offers 1 through 999; the loop bound of 1000 is exclusive.
            /// </summary>
            public ItemCollection GetValues()
            {
                ItemCollection list = new ItemCollection();
                for (int i = 1; i < 1000; i++)
                {
                    list.Add(i);
                }

                return list;
            }
        }
    }

    /// <summary>
    /// Edits the HTTP config of a device. Two extra buttons load a template from a file or save the
    /// current values to one.
    /// </summary>
    public class HttpGenericConfigEditor : IPTZProtocolEditor
    {
        #region DeviceDiscoveryUIHelper 
        IDiscoveryUIHelper _DeviceDiscoveryUIHelper = null;

        public IDiscoveryUIHelper DeviceDiscoveryUIHelper
        {
            get { return _DeviceDiscoveryUIHelper; }
            set { _DeviceDiscoveryUIHelper = value; }
        }
        #endregion

        public bool ShowDialog(CaptureDevice device, Window owner = null)
        {
            Constants _constants = new Constants();

            HttpGenericConfig config = device.Properties.GetPrivate<HttpGenericConfig>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new HttpGenericConfig());

            WindowPropertyGrid wgeneral = new WindowPropertyGrid();

            // The button numbers must match the e.ButtonNumber checks in
            // wgeneral_CustomButtonClicked.
            wgeneral.SetCustomButton(1, "Load Template");
            wgeneral.SetCustomButton(2, "Save As Template");
            // The handler is attached to a window created for this call only.
            wgeneral.CustomButtonClicked += wgeneral_CustomButtonClicked;

            if (owner != null)
            {
                wgeneral.Owner = owner;
                wgeneral.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            wgeneral.ApplicationSettings = config;
            wgeneral.Height = 350;
            if (wgeneral.ShowDialog().Value)
            {
                // The settings are read back from the window because Load Template replaces
                // ApplicationSettings with a newly parsed object.
                config = (HttpGenericConfig)wgeneral.ApplicationSettings;
                device.Properties.SetPrivate(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, config);
                return true;
            }
            return false;
        }

        /// <summary>
        /// WPropertyGrid buttons.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WindowPropertyGrid.CustomButtonClickedEventArgs"/> instance containing the event data.</param>
        void wgeneral_CustomButtonClicked(object sender, WindowPropertyGrid.CustomButtonClickedEventArgs e)
        {
            // Handles the template buttons. Both need _DeviceDiscoveryUIHelper to pick and store
            // the template text, and without it only a message box is shown.
            string json = string.Empty;
            bool ret = false;

            if (_DeviceDiscoveryUIHelper != null)
            {
                Constants _constants = new Constants();

                // A wildcard pattern, "*." followed by the HTTP PTZ extension constant, passed to
                // the helper to pick matching template files.
                string extension = "*." + _constants.PTZ.CONFIGURATION_FILE_EXTENTIONS.HTTP_PTZ;

                // Button 1 Clicked - Load Template
                if (e.ButtonNumber == 1 && e.ApplicationSettings != null)
                {
                    // A blank result leaves the grid's current settings untouched.
                    json = _DeviceDiscoveryUIHelper.GetPTZTemplate(extension);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        // The text is parsed with the same serializer Save As Template writes
                        // with, so saved templates load back as HttpGenericConfig.
                        ValriRen.Utilities.XML.Serialize objSerialize = new ValriRen.Utilities.XML.Serialize();
                        e.ApplicationSettings = (HttpGenericConfig)objSerialize.FromString(json, typeof(HttpGenericConfig));

                        // Reset The PropertyGrids DataContext which
                        // forces it to show the new loaded property values.
                        e.ResetDataContext = true; 
                    }
                }

                // Button 2 Clicked - Save As Template
                if (e.ButtonNumber == 2 && e.ApplicationSettings != null)
                {
                    ValriRen.Utilities.XML.Serialize objSerialize = new ValriRen.Utilities.XML.Serialize();
                    // When serializing fails, nothing is passed on to be saved.
                    ret = objSerialize.ToString(out json, e.ApplicationSettings);
                    if (ret)
                    {
                        ret = _DeviceDiscoveryUIHelper.SetPTZTemplate(extension, json);
                    }
                }
            }
            else
            {
                MessageBox.Show("Not supported in this version.\r\nError : IDiscoveryUIHelper not defined.",
                                "Not Available", MessageBoxButton.OK);
            }
        }

    }
}
