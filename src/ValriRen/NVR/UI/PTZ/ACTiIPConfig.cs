/*
 * Defines the PTZ settings for an ACTi IP camera (control port, vendor, protocol, camera address)
 * and the dialog that edits them for a capture device. VendorItemsSource and ProtocolItemsSource
 * give the fixed choices the property grid offers for Vendor and Protocol.
 * ACTiIPConfigEditor.ShowDialog reads the device's stored settings under the PTZ protocol
 * configuration key, shows them in a WindowPropertyGrid, and writes them back under that same key
 * when the dialog is confirmed.
 */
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
    /// The four DataMember properties are the stored and edited values, and each one's DisplayName
    /// carries its 1–4 position label.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ACTiIPConfig : ApplicationConfigurationObject
    {
        /// <summary>
        /// Gets or sets ControlPort
        /// </summary>
        [Category("ACTi API Configuration")]
        [Description("PTZ Control Port.")]
        [DisplayName("1.Control Port")]
        [DataMember]
        public int ControlPort { get; set; }


        /// <summary>
        /// Gets or sets Vendor
        /// </summary>
        [DataMember]
        [Description("The Camera Manufacturer Name or Model.")]
        [ItemsSource(typeof(VendorItemsSource))]
        [Category("ACTi API Configuration")]
        [DisplayName("2.Camera Vendor")]
        public string Vendor { get; set; }


        /// <summary>
        /// Gets or sets Protocol
        /// </summary>
        [DataMember]
        [DisplayName("3.Protocol")]
        [ItemsSource(typeof(ProtocolItemsSource))]
        [Category("ACTi API Configuration")]
        [Description("PTZ Communication Protocol.")]
        public string Protocol { get; set; }


        /// <summary>
        /// Gets or sets Address
        /// </summary>
        [Category("ACTi API Configuration")]
        [DisplayName("4.Camera Address")]
        [Description("Camera Address")]
        [DataMember]
        public int Address { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ACTiIPConfig"/> class.
        /// </summary>
        public ACTiIPConfig()
        {
            // These defaults fill a fresh instance, which the editor passes as the fallback when
            // it reads the device's properties.
            Address = 1;
            ControlPort = 6001;
            // Matches the single entry in VendorItemsSource.
            Vendor = "ACTi | CAM-6600";
            // Matches the first entry in ProtocolItemsSource.
            Protocol = "DynaColor";
        }
    }

    /// <summary>
    /// Class VendorItemsSource.
    /// Used to restrict values on a property only to values supported by a camera model configuration.
    /// </summary>
    /// <seealso cref="Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource" />
    public class VendorItemsSource : IItemsSource
    {
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>ItemCollection.</returns>
        public ItemCollection GetValues()
        {
            ItemCollection list = new ItemCollection();   
            // This is the only vendor offered, so the grid's vendor choice has a single option.
            list.Add("ACTi | CAM-6600");
            
            return list;
        }
    }

    public class ProtocolItemsSource : IItemsSource
    {
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>ItemCollection.</returns>
        public ItemCollection GetValues()
        {
            ItemCollection list = new ItemCollection();
            // The first of three protocol choices, and also the constructor's default.
            list.Add("DynaColor");
            list.Add("Pelco-D");
            list.Add("Pelco-P");

            return list;
        }
    }

    public class ACTiIPConfigEditor : IPTZProtocolEditor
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

            // A new ACTiIPConfig is passed as the fallback value for this key.
            ACTiIPConfig config = device.Properties.GetPrivate<ACTiIPConfig>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new ACTiIPConfig());

            WindowPropertyGrid wgeneral = new WindowPropertyGrid();

            if (owner != null)
            {
                wgeneral.Owner = owner;
                // The window is centred over its owner only when an owner is given.
                wgeneral.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            wgeneral.ApplicationSettings = config;
            wgeneral.Height = 350;
            // Only a confirmed dialog stores the settings and returns true. Otherwise the device's
            // properties are not written and the method returns false.
            if (wgeneral.ShowDialog().Value)
            {
                // Reads the settings object back from the window instead of reusing config, so the
                // window's current settings object is the one that gets stored.
                config = (ACTiIPConfig)wgeneral.ApplicationSettings;
                // Uses the same key as the read above, so the next ShowDialog loads these saved
                // values.
                device.Properties.SetPrivate(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, config);
                return true;
            }
            return false;
        }        
    }
}
