/*
 * Keeps a lock-guarded list of found capture devices, tracks whether a discovery run is active,
 * and raises events for each find and for the end of a run. Start clears the list and sets the
 * running flag. Each find then goes through OnDeviceDiscovered, which drops IPv6 hosts when
 * IPv4Only is set, records the device and raises DeviceDiscovered. Stop ends the run through
 * OnDeviceDiscoveryCompleted, which logs the found URIs, clears the running flag and raises
 * DeviceDiscoveryCompleted. Lookups and removals match on the URI host alone, so entries that
 * differ only by port or path count as the same device. HasHTTPServer optionally probes a host
 * with a short HTTP request.
 */
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class DeviceDiscoveryBase : LoggingBase
    {
        /// <summary>
        /// Only read or changed under _sync; outside code only ever gets copies of it through
        /// DiscoveredDevices.
        /// </summary>
        private  List<CaptureDevice> _discovered_devices = new List<CaptureDevice>(); // Discovered devices
        protected Object _sync = new Object();               // For lock()'ing tasks and device results lists
        /// <summary>
        /// True from a fresh Start until OnDeviceDiscoveryCompleted runs; _IsDiscovering reads it
        /// under _sync.
        /// </summary>
        bool _running = false;

        public DeviceDiscoveryBase()
        {
            // Hours, minutes, seconds, so the default listening time is one minute.
            TimeOut = new TimeSpan(0, 1, 0);
            MaximumResults = 10000;
            IPv4Only = true;
            this.CheckForWebserver = true;
        }

        // The maximum number of devices you'd like to discover:
        public int MaximumResults { get; set; }

        // How long will we listen for new devices for?
        public TimeSpan TimeOut { get; set; }

        // Only scan for IPv4 Addresses
        public bool IPv4Only { get; set; }

        // Check for camera webserver
        public bool CheckForWebserver { get; set; }

        // The devices we've already found:
        public List<CaptureDevice> DiscoveredDevices
        {
            get
            {
                // A snapshot copy lets callers enumerate while discovery keeps adding devices, and
                // changes to the returned list never reach the internal one.
                var returned_list = new List<CaptureDevice>();
                lock (_sync)
                {
                    foreach (var host in _discovered_devices) returned_list.Add(host);
                }
                return returned_list;
            }
        }

        /// <summary>
        /// Returns true both for a fresh start and when already running, so the result does not
        /// tell the two apart; the list is cleared only on a fresh start, keeping the results of a
        /// run in progress.
        /// </summary>
        public virtual bool Start()
        {
            if (!_running)
            {
                _running = true;
                _WriteToLog(LogActivityType.DebugData, "Device discovery starting.");
                _discovered_devices.Clear();
            }
            else
            {
                _WriteToLog(LogActivityType.DebugData, "Device discovery requested, but already in discovery mode.");
            }

            return _running;
        }

        /// <summary>
        /// Halts no work by itself: it logs and goes through the completion handler, which resets
        /// the running flag and raises the completed event.
        /// </summary>
        public virtual void Stop()
        {
            _WriteToLog(LogActivityType.Information, "Discovery Cancelled.");
            OnDeviceDiscoveryCompleted(new EventArgs());
        }

        /// <summary>
        /// Case-sensitive comparison of hosts only, stopping at the first match; an empty list
        /// gives false.
        /// </summary>
        protected bool IsDeviceAlreadyFound(Uri uri)
        {
            bool found = false;
            lock (_sync)
                foreach (CaptureDevice device in _discovered_devices)
                {
                    found = device.DeviceURI.Host == uri.Host;

                    if(found)
                        break;
                }

            return found;
        }

        /// <summary>
        /// Matches hosts case-insensitively on a snapshot, so "Cam1.Local" finds a device whose
        /// host is "cam1.local"; a null or blank host, or no match, returns null.
        /// </summary>
        public CaptureDevice GetDiscoveredDevice(string host)
        {
            CaptureDevice ret = null;
            if (!string.IsNullOrWhiteSpace(host))
            {
                foreach (var dev in DiscoveredDevices)
                {
                    if(!(string.IsNullOrWhiteSpace(dev.DeviceURI.Host)) && dev.DeviceURI.Host.ToLower() == host.ToLower())
                    {
                        ret = dev;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes only the first entry with a matching host; any later entries with the same host
        /// stay.
        /// </summary>
        protected void RemoveDevice(Uri uri)
        {
            lock (_sync)
            {
                int index = -1;
                for (int i = 0; i < _discovered_devices.Count; ++i)
                {
                    if(uri.Host == _discovered_devices[i].DeviceURI.Host)
                    {
                        index = i;
                        break;
                    }
                }
                if(index > -1)
                    _discovered_devices.RemoveAt(index);
            }
        }

        protected bool _IsDiscovering()
        {
            bool isDiscovering = false;
            lock (_sync)
                isDiscovering = _running;
            return isDiscovering;
        }

        // The device discovered event:
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
        /// <summary>
        /// Does no duplicate check of its own; IsDeviceAlreadyFound is the separate test for that.
        /// </summary>
        protected virtual void OnDeviceDiscovered(DeviceDiscoveredEventArgs e)
        {
            bool add_device = true;
            _WriteToLog(LogActivityType.DebugData, "IP4 Filter on : " + this.IPv4Only.ToString());
            if(this.IPv4Only)
            {
                // Only IPv6 literal hosts are rejected; DNS names and IPv4 addresses pass the
                // filter.
                add_device = !(e.Device.DeviceURI.HostNameType == UriHostNameType.IPv6);
            }
            if (add_device)
            {
                lock (_sync)
                    _discovered_devices.Add(e.Device);

                // The handler is copied to a local and run outside the lock, so other threads are
                // not blocked while subscribers run.
                EventHandler<DeviceDiscoveredEventArgs> handler = DeviceDiscovered;
                if (handler != null)
                {
                    handler(this, e);
                }
            }
            else
            {
                _WriteToLog(LogActivityType.DebugData, "Ignoring Discovered IPv6 Device : " + e.Device.DeviceURI.ToString());
            }
        }

        // The device discovery completed event:
        public event EventHandler<EventArgs> DeviceDiscoveryCompleted;
        protected virtual void OnDeviceDiscoveryCompleted(EventArgs e)
        {
            int completed_searches = 0;
            List<string> devices = new List<string>();
            // URIs are copied under the lock and logged after it is released.
            lock (_sync)
            {
                completed_searches = _discovered_devices.Count;
                foreach (var dev in _discovered_devices)
                {
                    devices.Add(dev.DeviceURI.AbsoluteUri);
                }
            }

            _WriteToLog(LogActivityType.Information, "Device discovery ended.");
            _WriteToLog(LogActivityType.Error, "Devices found :  " + completed_searches.ToString());
            
            foreach(var dev_uri in devices)
                _WriteToLog(LogActivityType.DebugData, "Device uri : " + dev_uri);

            _running = false;
            EventHandler<EventArgs> handler = DeviceDiscoveryCompleted;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Returns false without any network call when CheckForWebserver is off; a port below 1
        /// falls back to 80.
        /// </summary>
        public bool HasHTTPServer(string host,  int port)
        {                                                                 bool hasServer = false;

            if(CheckForWebserver)
            {
                if (port < 1)
                    port = (int)80;
                 
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create("http://" + host + ":" + port.ToString());
                request.Referer = "";
                request.Timeout = 3000;
                request.UserAgent = "Mozilla/5.0";
                request.AllowAutoRedirect = false;
                // Overrides the earlier 3000, so the probe waits at most 200 milliseconds.
                request.Timeout = 200;
                System.Net.HttpWebResponse response = null;
                try
                {
                    response = (System.Net.HttpWebResponse)request.GetResponse();
                    // Only a 200 response counts; redirects are not followed, so a redirecting
                    // server gives false.
                    hasServer = response.StatusCode == System.Net.HttpStatusCode.OK;

                }
                catch (System.Net.WebException xcp)
                {
                    // The error response, such as a 404, is kept only so the finally block can
                    // close it; hasServer stays false.
                    response = (System.Net.HttpWebResponse)xcp.Response;
                }
                catch (Exception)
                {
                    // silent fail
                }
                finally
                {
                    if (response != null)
                        response.Close();
                }
            }
           
            return hasServer;
        }

    }
}
