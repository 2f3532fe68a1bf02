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
    /// Serial line settings for a PTZ camera reached through an RS-232 to RS-485 adapter. Parity
    /// and StopBits are enums, so the grid offers their defined values, while the int fields are
    /// limited by the item sources below.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RS485Config : ApplicationConfigurationObject
    {
        /// <summary>
        /// Gets or sets Address
        /// </summary>
        [DataMember]
        [ItemsSource(typeof(PTZCameraAddressItemsSource))]
        [DisplayName("1.PTZ Camera Address")]
        [Category("Serial Port Configuration")]
        [Description("The PTZ Camera ID or Address.")]
        public int Address { get; set; }


        /// <summary>
        /// Gets or sets ComPort
        /// </summary>
        [DataMember]
        [ItemsSource(typeof(CommPortItemsSource))]
        [DisplayName("2.COM Port Number")]
        [Category("Serial Port Configuration")]
        [Description("The Port The RS232 to RS485 Adapter Is Using.")]
        public int ComPort { get; set; }


        /// <summary>
        /// Gets or sets BaudRate.
        /// </summary>
        [DataMember]
        [DisplayName("3.Baud Rate")]
        [Category("Serial Port Configuration")]
        [Description("The Comm Port Baud Rate. Must Match The Cameras Baud Rate.")]
        [ItemsSource(typeof(BaudRateItemsSource))]
        public int BaudRate { get; set; }

        /// <summary>
        /// Gets or sets Parity.
        /// </summary>
        [DataMember]
        [DisplayName("4.Parity")]
        [Category("Serial Port Configuration")]
        [Description("Comm. Port Parity")]
        public Parity Parity { get; set; }


        /// <summary>
        /// Gets or sets DataBits
        /// </summary>
        [DataMember]
        [DisplayName("5.Data Bits")]
        [Category("Serial Port Configuration")]
        [Description("Comm. Port Data Bits.")]
        [ItemsSource(typeof(DataBitsItemsSource))]
        public int DataBits { get; set; }

        /// <summary>
        /// Gets or sets StopBits.
        /// </summary>
        [DataMember]
        [DisplayName("6.Stop Bits")]
        [Category("Serial Port Configuration")]
        [Description("Comm. Port Stop Bits.")]
        public StopBits StopBits { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RS485Config"/> class.
        /// </summary>
        public RS485Config()
        {
            // The defaults are address 1 on COM1 at 2400 baud, 8 data bits, no parity and one stop
            // bit. Each default value is also one of its field's listed choices.
            Address = 1;
            ComPort = 1;
            // Must equal the camera's own baud rate; a mismatch leaves the camera receiving
            // unreadable bytes.
            BaudRate = 2400;
            Parity = Parity.None;
            DataBits = 8;
            StopBits = StopBits.One;
        }
    }


    /// <summary>
    /// Class PTZCameraAddressItemsSource.
    /// Used to restrict values on a property only to values supported by a camera model configuration.
    /// </summary>
    /// <seealso cref="Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource" />
    public class PTZCameraAddressItemsSource : IItemsSource
    {
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>ItemCollection.</returns>
        public ItemCollection GetValues()
        {
            // Offers addresses 1 through 255; the loop bound of 256 is exclusive.
            ItemCollection list = new ItemCollection();

            for (int i = 1; i < 256; i++)
            {
                list.Add(i);
            }
            return list;
        }
    }


    /// <summary>
    /// Class CommPortItemsSource.
    /// Used to restrict values on a property only to values supported by a camera model configuration.
    /// </summary>
    /// <seealso cref="Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource" />
    public class CommPortItemsSource : IItemsSource
    {
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>ItemCollection.</returns>
        public ItemCollection GetValues()
        {
            // Offers COM1 through COM20 whether or not those ports exist on the machine; the bound
            // of 21 is exclusive.
            ItemCollection list = new ItemCollection();

            // Add 1 - 20 Com Ports Regardless Of Detection
            for (int i = 1; i < 21; i++)
            {
                list.Add(i);
            }

            return list;
        }
    }

    /// <summary>
    /// Class BaudRateItemsSource.
    /// Used to restrict values on a property only to values supported by a camera model configuration.
    /// </summary>
    /// <seealso cref="Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource" />
    public class BaudRateItemsSource : IItemsSource
    {
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>ItemCollection.</returns>
        public ItemCollection GetValues()
        {
            // Only these rates can be picked in the grid. The default of 2400 is among them.
            ItemCollection list = new ItemCollection();
            list.Add(1200);
            list.Add(2400);
            list.Add(4800);
            list.Add(9600);
            list.Add(14400);
            list.Add(19200);
            list.Add(38400);
            list.Add(57600);
            list.Add(115200);
            list.Add(128000);
            
            return list;
        }
    }

    /// <summary>
    /// Class DataBitsItemsSource.
    /// Used to restrict values on a property only to values supported by a camera model configuration.
    /// </summary>
    /// <seealso cref="Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource" />
    public class DataBitsItemsSource : IItemsSource
    {
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <returns>ItemCollection.</returns>
        public ItemCollection GetValues()
        {
            // Offers 4 through 8 data bits, which includes the default of 8.
            ItemCollection list = new ItemCollection();
            list.Add(4);
            list.Add(5);
            list.Add(6);
            list.Add(7);
            list.Add(8);

            return list;
        }
    }

    /// <summary>
    /// Edits the RS-485 config of a device. The device is written only when the dialog is accepted.
    /// </summary>
    public class RS485ConfigEditor : IPTZProtocolEditor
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

            // A fresh RS485Config with the defaults above is edited when the device has none
            // stored.
            RS485Config config = device.Properties.GetPrivate<RS485Config>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new RS485Config());
            
            WindowPropertyGrid wgeneral = new WindowPropertyGrid();

            if (owner != null)
            {
                wgeneral.Owner = owner;
                wgeneral.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            wgeneral.ApplicationSettings = config;
            wgeneral.Height = 350;
            if (wgeneral.ShowDialog().Value)
            {
                // The settings are read back from the window so the object the grid ends with is
                // the one saved.
                config = (RS485Config)wgeneral.ApplicationSettings;
                device.Properties.SetPrivate(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, config);
                return true;
            }
            return false;
        }

    }
}
