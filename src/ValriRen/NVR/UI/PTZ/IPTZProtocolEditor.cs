using System.Windows;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UI.ClientServerCommon;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Settings editor of a PTZ protocol (see PTZProtocolSelector.SelectProtocolEditor)
    /// </summary>
    public interface IPTZProtocolEditor
    {
        IDiscoveryUIHelper DeviceDiscoveryUIHelper { get; set; }

        bool ShowDialog(CaptureDevice device, Window owner = null);
    }
}
