/*
 * Fills a list of NVRs for the user to pick from, first from the discovery helper's cache and
 * otherwise from a live search that a one-second DispatcherTimer polls. Select stops any search,
 * attaches each chosen NVR's installed devices and adds it to SelectedNVRs before closing with
 * DialogResult true. DeviceDiscoveryUIHelper is used without a null check from Loaded on, so it
 * must be set before the window is shown. The timer field tells _StopDiscovery whether a search is
 * still running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Lists the NVRs the discovery helper finds (device type 3) and returns those the user
    /// selects, each with the devices it has installed under the property "devices".
    /// </summary>
    public partial class WindowNVRScan : Window
    {
        /// <summary>
        /// Device type passed to both the cache lookup and StartDiscovery.
        /// </summary>
        private const int FIND_NVRS = 3;

        /// <summary>
        /// Non-null only while a search is being polled.
        /// </summary>
        private DispatcherTimer _timer;

        public IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }

        public List<CaptureDevice> SelectedNVRs { get; set; }

        public WindowNVRScan()
        {
            // Created before the window shows, so callers get an empty list, not null, when the
            // dialog is cancelled.
            SelectedNVRs = new List<CaptureDevice>();
            InitializeComponent();
            Loaded += WindowNVRScan_Loaded;
            Closed += WindowNVRScan_Closed;
        }

        /// <summary>
        /// Shows the cached NVRs; a search runs only when the cache is empty, polled once a second.
        /// </summary>
        private void WindowNVRScan_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (CaptureDevice device in DeviceDiscoveryUIHelper.GetDeviceDiscoveryCache(FIND_NVRS))
            {
                ListBoxNVRs.Items.Add(device);
            }

            if (ListBoxNVRs.Items.Count == 0)
            {
                DeviceDiscoveryUIHelper.StartDiscovery(FIND_NVRS);
                _timer = new DispatcherTimer();
                _timer.Interval = new TimeSpan(0, 0, 1);
                _timer.Tick += _timer_Tick;
                _timer.Start();
            }
            else
            {
                TextBlockSearching.Text = ListBoxNVRs.Items.Count.ToString() + " NVRs.";
            }
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // Every device this returns is appended, and the status shows the list's running
            // total.
            List<CaptureDevice> devices = DeviceDiscoveryUIHelper.GetDiscoveredDevices();
            foreach (CaptureDevice device in devices)
            {
                ListBoxNVRs.Items.Add(device);
            }
            TextBlockSearching.Text = "Searching...Found " + ListBoxNVRs.Items.Count.ToString() + " NVRs.";

            // Stops only after a poll returned nothing and the helper says the search is over, so
            // devices from the last poll are kept.
            if ((devices.Count == 0) && !DeviceDiscoveryUIHelper.IsDiscovering())
            {
                _StopDiscovery();
                TextBlockSearching.Text = "Complete.";
            }
        }

        private void _StopDiscovery()
        {
            // The timer guard makes the repeated calls from Select and Closed harmless, and skips
            // StopDiscovery when the list came from the cache.
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
                DeviceDiscoveryUIHelper.StopDiscovery();
            }
        }

        private void ButtonSelect_Click(object sender, RoutedEventArgs e)
        {
            _StopDiscovery();
            foreach (CaptureDevice nvr in ListBoxNVRs.SelectedItems)
            {
                // The devices are fetched per NVR at selection time.
                nvr.Properties.Set("devices", DeviceDiscoveryUIHelper.GetNVRDevices(nvr));
                SelectedNVRs.Add(nvr);
            }
            // In a dialog shown with ShowDialog, this closes the window, which raises Closed.
            DialogResult = true;
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void WindowNVRScan_Closed(object sender, EventArgs e)
        {
            _StopDiscovery();
        }
    }
}
