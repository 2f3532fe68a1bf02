/*
 * Holds PTZDirection: compass moves, zoom, focus, preset and setup; None is 0.
 */
namespace ValriRen.NVR.DeviceDiscovery
{
    public static class PTZCommands
    {
        public enum PTZDirection { None, North, NorthEast, NorthWest, South, SouthEast, SouthWest, East, West, ZoomIn, ZoomOut, FocusIn, FocusOut, Preset, Setup }
    }
}
