/*
 * Enum of device standards; Other is 0, the default value.
 */
namespace ValriRen.NVR.DeviceDiscovery
{
    public enum DeviceStandard { Other, ONVIF, Encoder, UPNP }
}
