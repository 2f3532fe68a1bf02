namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// Holds two changeable ports: 51555 for signals and 51556 for announcements.
    /// </summary>
    public class UDPBroadcastClientServerBase
    {

        int _SignalPort = 51555;
        public int SignalPort
        {
            get { return _SignalPort; }
            set { _SignalPort = value; }
        }
        int _AnnouncePort = 51556;
        public int AnnouncePort
        {
            get { return _AnnouncePort; }
            set { _AnnouncePort = value; }
        }
        /// <summary>
        /// Addresses the signal and announcements go to; null means each interface's subnet broadcast address.
        /// </summary>
        public System.Collections.Generic.List<System.Net.IPAddress> BroadcastIPAddresses { get; set; }
        public UDPBroadcastClientServerBase()
        {

        }
    }
}
