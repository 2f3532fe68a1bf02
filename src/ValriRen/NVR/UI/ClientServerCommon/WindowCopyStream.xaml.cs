/*
 * Dialog that picks one of the supplied capture devices and builds a stream URL from it,
 * optionally with a different host. The caller fills Devices before showing the dialog; each
 * device is listed as "Camera #n, name". Selecting a device fills the URL and IP boxes from its
 * selected media stream and remembers the device in Tag. Editing the IP then rewrites the host
 * part of the URL. OK accepts the URL text only if UriBuilder can parse it, stores it in URL and
 * closes with true.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;
using ValriRen.NVR.DeviceDiscovery;
using Xceed.Wpf.Toolkit;


#endregion


namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCopyStream.xaml
    /// </summary>
    public partial class WindowCopyStream : Window
    {
        public List<CaptureDevice> Devices { get; set; }
        public string URL { get; set; }

        public WindowCopyStream():base()
        {
            this.InitializeComponent();

            this.Loaded += WindowCopyStream_Loaded;
            this.comboBoxDevices.SelectionChanged += comboBoxDevices_SelectionChanged;

        }


        private void textBoxIP_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(textBoxIP.Text) && !string.IsNullOrWhiteSpace(textBoxURL.Text))
            {
                UriBuilder temp = null;

                try
                {
                    temp = new UriBuilder(textBoxURL.Text);
                }
                catch (Exception) { }

                if(temp!=null)
                {
                    temp.Host = textBoxIP.Text;

                    try
                    {
                        textBoxURL.Text = temp.Uri.ToString();
                    }
                    catch (Exception) { }
                }
                else
                {
                    if (this.Tag != null)
                    {
                        textBoxURL.Text = ((CaptureDevice)this.Tag).GetSelectedMediaStream().MediaStream.ToString();
                    }
                    else
                    {
                        textBoxURL.Text = string.Empty;
                    }
                }
            }
        }

        void comboBoxDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (comboBoxDevices.SelectedItem != null)
            {

                // Detached so that filling the IP box here does not trigger a host rewrite of the
                // URL that was just filled. It is reattached below.
                textBoxIP.TextChanged -= textBoxIP_TextChanged;

                DeviceItem di = (DeviceItem)comboBoxDevices.SelectedItem;
                textBoxURL.Text = di.Device.GetSelectedMediaStream().MediaStream.ToString();
                textBoxIP.Text = di.Device.GetSelectedMediaStream().MediaStream.Host;
                // Remembers the device so that textBoxIP_TextChanged can restore its stream URL.
                this.Tag = di.Device;

                textBoxIP.TextChanged += textBoxIP_TextChanged;


            }
        }

        void WindowCopyStream_Loaded(object sender, RoutedEventArgs e)
        {
            // Devices must be assigned before the window loads.
            foreach( CaptureDevice c in this.Devices)
            {
                comboBoxDevices.Items.Add(new DeviceItem(c));
            }

        }


        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {

            // test url
            bool success = false;

            // Parsing is only a validity check. URL receives the box's raw text, not UriBuilder's
            // normalized form.
            UriBuilder stream_uri;
            try
            {
                stream_uri = new UriBuilder(this.textBoxURL.Text);
                success = true;
            }
            catch (Exception) { }

            if (success)
            {
                this.URL = this.textBoxURL.Text;
                this.DialogResult = true;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Invalid URL, Cannot Use");
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private class DeviceItem
        {
            public CaptureDevice Device { get; set; }

            public DeviceItem(CaptureDevice device)
            {
                this.Device = device;
            }

            public override string ToString()
            {
                // The camera number is read with a default of -1 and shown plus one. A device
                // without that property therefore displays as "Camera #0".
                string ret_val = "Camera #"
                                 + (Device.Properties.Get<int>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1) + 1).ToString()
                                 + ", " + Device.FriendlyName;

                return ret_val;
            }
        }

    }
}
