using System.Collections.Generic;
using System.Windows;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Handed to the camera setup, device search and PTZ setup windows by the application that
    /// opens them, which owns device discovery.
    /// </summary>
    public interface IDiscoveryUIHelper
    {
        /// <summary>
        /// The devices found since the last call.
        /// </summary>
        List<CaptureDevice> GetDiscoveredDevices();
        bool IsDiscovering();
        void StartDiscovery(int device_type);
        void StopDiscovery();

        /// <summary>
        /// The devices installed by an NVR (each with the "active" property); null asks this NVR.
        /// </summary>
        List<CaptureDevice> GetNVRDevices(CaptureDevice nvr);
        List<CaptureDevice> GetDeviceDiscoveryCache(int device_type);
        CaptureDevice GetDeviceSteamsCache(CaptureDevice device);
        CaptureDevice GetDeviceSteams(CaptureDevice device, bool host_not_lost, Window owner);
        List<KeyValuePair<string, string>> GetPreviousONVIFUserPass();
        void SetPreviousONVIFUserPass(List<KeyValuePair<string, string>> user_pass);
        List<ManufacturerDeviceURLDatabase.ManufacturerDevice> GetManufacturerURLDatabase();
        string GetPTZTemplate(string extension);
        bool SetPTZTemplate(string extension, string json);
    }
}
