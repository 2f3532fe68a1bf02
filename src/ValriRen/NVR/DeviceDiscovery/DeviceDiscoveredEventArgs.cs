/*
 * Carries one discovered capture device to event handlers, together with a Cancel flag that starts
 * false.
 */
using System;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class DeviceDiscoveredEventArgs : EventArgs
    {
        public DeviceDiscoveredEventArgs()
        {
            Cancel = false;
        }

        public CaptureDevice Device { get; set; }

        public bool Cancel { get; set; }
    }
}
