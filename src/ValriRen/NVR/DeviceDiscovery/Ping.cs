/*
 * Sweeps a list of IPv4 addresses by ICMP ping and raises a discovered event for each address that
 * replies. The list is either the caller's IPAddresses or every host on the local interfaces'
 * subnets. Start sets up two timers: a 1 ms sweep timer whose callback handles one address per
 * tick, and a one-shot timer that ends the run after TimeOut. The running flag, guarded by
 * _sync_timeout, is shared by both callbacks and Stop. The interlocked busy flag keeps sweep ticks
 * from overlapping while a ping is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValriRen.Utilities.Net.IPAddress;
using System.Net.NetworkInformation;
using System.Net;
using System.Threading;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class Ping : DeviceDiscoveryBase
    {
        #region members
        private List<IPAddress> _ipaddresses = new List<IPAddress>();
        private bool _is_running = false;
        /// <summary>
        /// Next address to probe; only the sweep callback advances it, one step per handled tick.
        /// </summary>
        private int _index_position = 0;
        /// <summary>
        /// 1 while a sweep tick is working and 0 otherwise; claimed through
        /// Interlocked.CompareExchange.
        /// </summary>
        private int _is_busy = 0;
        private Timer _t;
        private Timer _t_timerout;
        private object _sync_timeout = new object();

        public List<IPAddress> IPAddresses { get; set; }
        #endregion

        #region calls
        public override bool Start()
        {
            bool started = base.Start();
            // A second Start while a run is still marked running returns false.
            started = started ? !_is_running : started;
            if (started)
            {
                this._SetIsRunning(true);

                _index_position = 0;
                _ipaddresses = new List<IPAddress>();

                if (IPAddresses != null)
                {
                    // An empty caller list is replaced by null, so an empty list behaves like none
                    // and the property is cleared for the caller.
                    IPAddresses = IPAddresses.Count > 0 ? IPAddresses : null;
                }

                if (IPAddresses == null)
                {
                    _ipaddresses = this.GetAllPossibleIPs();
                }
                else
                {
                    // The caller's list object itself is swept, not a copy.
                    _ipaddresses = IPAddresses;
                }

                this._WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "Count of all possible IPs found : " + _ipaddresses.Count.ToString());

                // TimeOut bounds the whole sweep: with a 10 s TimeOut, the run ends after 10 s
                // even if addresses remain.
                _t_timerout = new Timer(_t_timeout_cb, null, (long)this.TimeOut.TotalMilliseconds, Timeout.Infinite);
                // Fires every millisecond, but overlapping ticks return at once, so the sweep rate
                // is set by ping time.
                _t = new Timer(_t_cb, null, 1, 1);
            }

            return started;
        }
        public List<IPAddress> GetAllPossibleIPs()
        {
            List<IPAddress> all_possible = new List<IPAddress>();

            var ip_network = this._GetInterfaceIPInfo();
            foreach (var ipentry in ip_network)
            {
                if (!ipentry.Address.ToString().StartsWith("169."))
                {
                    all_possible.AddRange(this._GetAllPossibleIPs(ipentry));
                }
            }

            return all_possible;
        }


        /// <summary>
        /// Completes the run only if it is still marked running, so it does nothing after a
        /// finished sweep or a Stop.
        /// </summary>
        private void _t_timeout_cb(object state)
        {
            bool running = this._GetIsRunning();
            if (running)
            {
                _t.Change(Timeout.Infinite, Timeout.Infinite);
                _SetIsRunning(false);
                this._WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.DebugData, "Device Discovery Timed Out, " + this.TimeOut.ToString());
                base.OnDeviceDiscoveryCompleted(new EventArgs());
            }
        }
        /// <summary>
        /// Only clears the running flag; the next sweep tick then stops both timers, and no
        /// completion event is raised.
        /// </summary>
        public override void Stop()
        {   
            this._WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "User Cancelled Device Discovery");
            _SetIsRunning(false);
            base.Stop();
        }


        private void _SetIsRunning(bool enable)
        {
            lock (_sync_timeout)
            {
                _is_running = enable;
            }
        }
        private bool _GetIsRunning()
        {
            bool running = true;
            lock (_sync_timeout)
            {
                running = _is_running;
            }
            return running;
        }

        /// <summary>
        /// Each tick probes at most one address, with a 100 ms ping timeout. An unanswered /24 of
        /// 254 hosts therefore takes about 25 s, so a shorter TimeOut ends the run first.
        /// </summary>
        private void _t_cb(object state)
        {
            bool entered = (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0);
            if (entered)
            {
                bool running = this._GetIsRunning();
                if (running)
                {
                    if (_index_position < _ipaddresses.Count)
                    {
                        IPAddress ip = _ipaddresses[_index_position];
                        _index_position++;

                        CaptureDevice device = new CaptureDevice();
                        device.DeviceURI = new Uri("http://" + ip.ToString());
                        device.Standard = DeviceStandard.Other;
                        // Only replying addresses are reported; the HTTP check and presentation
                        // URL are added to the device before the event is raised.
                        if (this._SendPing(ip, 100))
                        {
                            device.HasHTTPServer = this.HasHTTPServer(device.DeviceURI.Host, 0);
                            if (device.HasHTTPServer)
                            {
                                device.Properties.Set("presentationurl", device.DeviceURI.ToString());
                            }

                            this._WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Information, "Device discovered : " + ip.ToString() + ", has HTTPserver : " + device.HasHTTPServer.ToString());

                            var args = new DeviceDiscoveredEventArgs();
                            args.Device = device;
                            base.OnDeviceDiscovered(args);
                        }
                    }
                    else
                    {
                        // All addresses are handled: both timers halt, and completion is raised if
                        // the run is still marked running.
                        _t.Change(Timeout.Infinite, Timeout.Infinite);
                        _t_timerout.Change(Timeout.Infinite, Timeout.Infinite);
                        bool running_now = this._GetIsRunning();
                        if(running_now)
                        {
                            _SetIsRunning(false);
                            base.OnDeviceDiscoveryCompleted(new EventArgs());
                        }
                    }
                }
                else
                {
                    _t.Change(Timeout.Infinite, Timeout.Infinite);
                    _t_timerout.Change(Timeout.Infinite, Timeout.Infinite);
                }
                // Releases the busy flag so the next tick can work.
                _is_busy = 0;
            }
        }

        /// <summary>
        /// Collects IPv4 addresses and their masks from interfaces that are up and whose physical
        /// address is non-empty and not zero in all of its first three bytes. Any exception ends
        /// the scan and returns what was gathered so far.
        /// </summary>
        private List<IPEntry> _GetInterfaceIPInfo()
        {
            List<IPEntry> ip_results = new List<IPEntry>();
            try
            {
                NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface ni in fNetworkInterfaces)
                {
                    if (ni.OperationalStatus == OperationalStatus.Up && !string.IsNullOrWhiteSpace(ni.GetPhysicalAddress().ToString()))
                    {
                        if (ni.GetPhysicalAddress().GetAddressBytes()[0] != 00 ||
                            ni.GetPhysicalAddress().GetAddressBytes()[1] != 00 ||
                            ni.GetPhysicalAddress().GetAddressBytes()[2] != 00)
                        {
                            UnicastIPAddressInformationCollection UnicastIPAddressInfoCol = ni.GetIPProperties().UnicastAddresses;
                            foreach (UnicastIPAddressInformation UnicatIPAddressInfo in UnicastIPAddressInfoCol)
                            {
                                if (UnicatIPAddressInfo.Address.GetAddressBytes().Length == 4)
                                {
                                    ip_results.Add(new IPEntry(UnicatIPAddressInfo.Address, UnicatIPAddressInfo.IPv4Mask));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return ip_results;
        }
        private List<IPAddress> _GetAllPossibleIPs(IPEntry ipentry)
        {
            List<IPAddress> results = new List<IPAddress>();
            // The segment built from the address and mask supplies the host list; each uint host
            // is turned back into an IPAddress through its dotted string.
            IPSegment segment = new IPSegment(ipentry.Address.ToString(), ipentry.SubnetIPv4Mask.ToString());

            foreach (uint ip in segment.Hosts())
            {
                results.Add(System.Net.IPAddress.Parse(IpHelpers.ToIpString(ip)));
            }
            return results;
        }

        /// <summary>
        /// Sends one echo with a 32-byte payload and don't-fragment set. Only an IPStatus.Success
        /// reply counts; a thrown exception is logged and treated as unreachable.
        /// </summary>
        private bool _SendPing(IPAddress ip, int timeout)
        {
            bool reached = false;

            System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();

            // Create a buffer of 32 bytes of data to be transmitted.
            PingOptions options = new PingOptions();
            options.DontFragment = true;
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);

            try
            {
                PingReply reply = pingSender.Send(ip.ToString(), timeout, buffer, options);
                reached = reply.Status == IPStatus.Success;
            }
            catch (Exception)
            {
                this._WriteToLog(ValriRen.NVR.LoggingBase.LogActivityType.Error, "Failed to Ping : " + ip.ToString());
            }
            pingSender.Dispose();

            return reached;
        }

        /// <summary>
        /// Host names and other text that does not parse as an IP address return false without
        /// sending a ping.
        /// </summary>
        public bool SendPing(string ipaddress)
        {
            bool reached = false;

            System.Net.IPAddress ip = null;
            if (System.Net.IPAddress.TryParse(ipaddress, out ip))
            {
                reached = this._SendPing(ip, 100);
            }

            return reached;
        }
        #endregion

        #region classes
        /// <summary>
        /// Pairs a local interface address with its IPv4 subnet mask for subnet expansion.
        /// </summary>
        private class IPEntry
        {
            public System.Net.IPAddress Address { get; set; }
            public System.Net.IPAddress SubnetIPv4Mask { get; set; }

            public IPEntry()
            {

            }

            public IPEntry(IPAddress address, IPAddress subnet_mask)
            {
                this.Address = address;
                this.SubnetIPv4Mask = subnet_mask;
            }
        }
        #endregion
    }
}
