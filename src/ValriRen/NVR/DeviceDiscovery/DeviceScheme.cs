/*
 * Enum of device connection schemes; Unknown is 0, the default.
 */
namespace ValriRen.NVR.DeviceDiscovery
{
    public enum DeviceScheme { Unknown, RTSP, HTTP, SNAPSHOT, VIRTUAL, NVR }
}
