/*
 * Finds analog video encoders on the network. A Ping scan reports live hosts, and each host is
 * checked on a thread-pool thread by fetching the root page on each template's web-server port and
 * matching that page against the template's required strings. Each host gets a StateInfo holding
 * its device and its own cloned template list, and the StateInfo stays in _pending_states until
 * its check calls back. Once the ping scan finishes, a one-second timer polls until no checks are
 * pending and then raises completion. A one-shot timer started in Start raises completion early if
 * TimeOut passes first. Both timers check and clear _is_running, which is guarded by
 * _sync_timeout, before reporting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ValriRen.NVR.DeviceDiscovery
{
    using System.Data.Common;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public class AnalogEncoder : DeviceDiscoveryBase
    {
        /// <summary>
        /// Lock object used only around reads and writes of _is_running.
        /// </summary>
        private Object _sync_timeout = new Object();
        private bool _is_running = false;
        /// <summary>
        /// Keyed by StateInfo.ID. An entry is added when a host is discovered and removed in
        /// _EncoderFound, so the count is the number of host checks still unfinished.
        /// </summary>
        private ConcurrentDictionary<string, StateInfo> _pending_states = new ConcurrentDictionary<string, StateInfo>();

        /// <summary>
        /// Set to 1 through Interlocked.CompareExchange while _t_cb works, so overlapping ticks
        /// skip. It stays 1 after completion is reported and is reset to 0 in Start.
        /// </summary>
        private int _is_busy = 0;
        private List<EncoderTemplate> _encoders = new List<EncoderTemplate>();
        /// <summary>
        /// Polling timer, created when the ping scan completes and ticking every second.
        /// </summary>
        private Timer _t;
        /// <summary>
        /// One-shot timer that fires once after TimeOut.
        /// </summary>
        private Timer _t_timerout;
        private List<EncoderTemplate> _encoders_found = new List<EncoderTemplate>();
        private Ping _ping = new Ping();

        public List<EncoderTemplate> EncoderTemplates { get; set; }
        /// <summary>
        /// Handed to the Ping scanner as the addresses to probe.
        /// </summary>
        public List<System.Net.IPAddress> IPAddressesToQuery { get; set; }


        [Serializable]
        public class EncoderTemplate
        {
            public string Name { get; set; }
            public string MACAddress { get; set; }
            public int WebServerPort { get; set; }
            /// <summary>
            /// Every entry must appear in the fetched page for a match, so an empty list matches
            /// any page that answers.
            /// </summary>
            public List<string> MustContain { get; set; }
            public string URLTemplate { get; set; }
            public int Channels { get; set; }
            private string _IPAddress;
            public string IPAddress { get { return _IPAddress; } set { _IPAddress = value; } }

            public string GetURL(int channel)
            {
                string url = string.Empty;
                if (!string.IsNullOrWhiteSpace(URLTemplate))
                {
                    url = URLTemplate.Replace("[ipaddress]", _IPAddress).Replace("[channel]", channel.ToString());
                }

                return url;
            }
        }

        public override bool Start()
        {
            bool result = Start(EncoderTemplates);
            return result;
        }

        /// <summary>
        /// Clears earlier results and pending checks first. The scan proceeds only if base.Start
        /// succeeds, no scan is running, and at least one template is given; otherwise the flag is
        /// cleared and false is returned.
        /// </summary>
        public bool Start(List<EncoderTemplate> templates)
        {
            bool result = base.Start();
            _encoders_found = new List<EncoderTemplate>();
            _pending_states = new ConcurrentDictionary<string, StateInfo>();
            _encoders = templates;
            EncoderTemplates = templates;
            // Each condition is only tested if the ones before it passed.
            result = result ? !_is_running : result;
            result = result ? templates != null && templates.Count > 0 : result;

            if (result)
            {

                _SetIsRunning(true);
                _is_busy = 0;
                _ping.CheckForWebserver = false;
                _ping.IPAddresses = IPAddressesToQuery;

                // Removing before adding keeps each handler attached once across repeated Start
                // calls on the same Ping instance.
                _ping.DeviceDiscovered -= ping_DeviceDiscovered;
                _ping.DeviceDiscovered += ping_DeviceDiscovered;
                _ping.DeviceDiscoveryCompleted -= ping_DeviceDiscoveryCompleted;
                _ping.DeviceDiscoveryCompleted += ping_DeviceDiscoveryCompleted;
                _ping.TimeOut = TimeOut;

                _ping.Start();

                // Disposes the previous run's timeout timer so it cannot fire into this run.
                if (_t_timerout != null)
                {
                    _t_timerout.Dispose();
                }
                // A period of -1 makes this fire only once.
                _t_timerout = new Timer(_t_timeout_cb, null, (long)TimeOut.TotalMilliseconds, -1);
            }
            else
            {
                _SetIsRunning(false); // Nothing to do.
            }

            return result;
        }

        private void ping_DeviceDiscoveryCompleted(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("ping complete, waiting for threads..." + _pending_states.Count.ToString());
            // Started also when no check is pending, so its first tick reports completion.
            _t = new Timer(_t_cb, null, 1000, 1000);
        }

        /// <summary>
        /// Runs once for each host the scan reports. It takes the last entry of the sender's
        /// DiscoveredDevices as that host.
        /// </summary>
        private void ping_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            // Last item added is the NEW one, which is the one we need to check.
            // Dont want to delve into the base class to add references which are completely unneeded
            // yet but repurpose where possible.
            CaptureDevice device = ((Ping)sender).DiscoveredDevices[((Ping)sender).DiscoveredDevices.Count - 1];

            StateInfo state = new StateInfo();
            state.Device = device;
            // Each check gets its own XML-serialized copy because WebServerChecker writes
            // MACAddress and IPAddress into the template that matches.
            state.Encoders = new ValriRen.Utilities.XML.Serialize().CloneObject(_encoders);
            // Registered before the work is queued, so the pending count cannot reach zero before
            // this check has started.
            _pending_states[state.ID] = state;

            ThreadPool.QueueUserWorkItem(_DoCheck, state);
        }

        private class StateInfo
        {
            /// <summary>
            /// A fresh GUID for each instance serves as the key in _pending_states.
            /// </summary>
            public string ID { get; set; }
            public CaptureDevice Device { get; set; }
            public List<EncoderTemplate> Encoders { get; set; }

            public StateInfo()
            {
                ID = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Checks whether all host checks have finished. If none are pending, it stops both timers,
        /// clears the running flag and raises completion. Otherwise it releases the busy flag for
        /// the next tick.
        /// </summary>
        private void _t_cb(object state)
        {
            bool executeJob = Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0;
            if (executeJob)
            {
                if (_GetIsRunning())
                {
                    // The ping timer call back has completed.
                    if (_pending_states.Count == 0)
                    {
                        // Nothing to wait for
                        _t.Change(-1, -1);
                        // Also stops the timeout timer so it cannot report a second completion.
                        _t_timerout.Change(-1, -1);
                        if (_GetIsRunning())
                        {
                            _SetIsRunning(false);
                            base.OnDeviceDiscoveryCompleted(new EventArgs());
                        }
                    }
                    else
                    {
                        // Released only while checks remain, so the next tick can look again.
                        _is_busy = 0;
                    }
                }
                else
                {
                    // The scan already ended through timeout or Stop, so the timers are just
                    // halted without reporting.
                    _t.Change(-1, -1);
                    _t_timerout.Change(-1, -1);
                }
            }
        }

        /// <summary>
        /// If the scan is still running when TimeOut elapses, this halts polling, clears the flag
        /// and raises completion even with checks still pending. _t is null until the ping scan has
        /// completed.
        /// </summary>
        private void _t_timeout_cb(object state)
        {
            if (_GetIsRunning())
            {
                if (_t != null)
                {
                    _t.Change(-1, -1);
                }
                _SetIsRunning(false);

                // if we are here, we have timed out
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device Discovery Timed Out, " + TimeOut.ToString());
                base.OnDeviceDiscoveryCompleted(new EventArgs());
            }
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
            bool result = true;
            lock (_sync_timeout)
            {
                result = _is_running;
            }

            return result;
        }

        /// <summary>
        /// Checks already queued keep running and still call _EncoderFound. The next poll tick sees
        /// the cleared flag and stops the timers without raising completion.
        /// </summary>
        public override void Stop()
        {
            _WriteToLog(LoggingBase.LogActivityType.Information, "User Cancelled Device Discovery");
            _ping.Stop();
            _SetIsRunning(false); // Stop everything!
            base.Stop();
        }

        /// <summary>
        /// Runs on a thread-pool thread. The web-server check is synchronous, so this thread is
        /// held through every HTTP request it makes.
        /// </summary>
        private void _DoCheck(object state)
        {
            CaptureDevice device = ((StateInfo)state).Device;

            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Checking : " + device.DeviceURI.ToString());
            System.Diagnostics.Debug.WriteLine("Checking : " + device.DeviceURI.ToString());
		    WebServerChecker wsc = new WebServerChecker();
		    wsc.CheckWebserverType(device.DeviceURI.Host, ((StateInfo)state).Encoders, state, _EncoderFound);
        }

        /// <summary>
        /// Called once per checked host, on the checking thread. A non-null encoder is published as
        /// a discovered device under _sync. The pending entry is removed outside the lock and for
        /// null results too, so every finished check lowers the count.
        /// </summary>
        private void _EncoderFound(EncoderTemplate encoder, Object state)
        {
		    lock (_sync)
		    {
			    if (encoder != null)
			    {
                    CaptureDevice device = ((StateInfo)state).Device;
                    _encoders_found.Add(encoder);
                    _WriteToLog(LoggingBase.LogActivityType.Information, "Analog Encoder Found, MAC : " + encoder.MACAddress + ", " + encoder.URLTemplate);
                    DeviceDiscoveredEventArgs args = new DeviceDiscoveredEventArgs();
                    args.Device = device;
                    args.Device.Properties.Set("encoder", encoder);
                    args.Device.Standard = DeviceStandard.Encoder;
                    args.Device.Properties.Set("name", encoder.Name);
                    // The "manufacturer" property is given the MAC address value.
                    args.Device.Properties.Set("manufacturer", encoder.MACAddress);
                    args.Device.Properties.Set(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS, encoder.MACAddress);
                        base.OnDeviceDiscovered(args);
			    }
            }
            StateInfo _throw_away;
            _pending_states.TryRemove(((StateInfo)state).ID, out _throw_away);
        }

        private class WebServerChecker
        {
            /// <summary>
            /// Requests the root URL on each distinct port and stops at the first template whose
            /// MustContain strings all appear in the page. A failed request is logged and the next
            /// port is tried. The callback is invoked exactly once, with null when nothing matched.
            /// </summary>
            public void CheckWebserverType(string ipaddress, List<EncoderTemplate> encoders, Object state, EncoderFoundDelegate cb)
            {
                System.Diagnostics.Debug.WriteLine("CheckWebserverType, " + ipaddress);
                EncoderTemplate enc_found = null;
                Dictionary<int, List<EncoderTemplate>> dict_encoders = SortByPort(encoders);
                foreach (int port in dict_encoders.Keys)
                {
                    System.Diagnostics.Debug.WriteLine("CheckWebserverType, trying " + ipaddress + " on port " + port.ToString());
                    try
                    {

                        string responseFromServer = "";
                        WebRequest request = WebRequest.Create("http://" + ipaddress + ":" + port.ToString());
                        request.Credentials = CredentialCache.DefaultCredentials;
                        WebResponse response = request.GetResponse();
                        Stream dataStream = response.GetResponseStream();

                        StreamReader reader = new StreamReader(dataStream);
                        responseFromServer = reader.ReadToEnd();
                        reader.Close();
                        response.Close();

                        encoders = dict_encoders[port];
                        foreach (EncoderTemplate et in encoders)
                        {
                            // just check mustcontain to determine vendor.
                            if (et.MustContain.Where(e => responseFromServer.Contains(e)).Count().Equals(et.MustContain.Count))
                            {
                                enc_found = et;
                                // Resolves the host's MAC address from its IP and stores it in the
                                // cloned template.
                                enc_found.MACAddress = ValriRen.Utilities.Networking.GetMacAddress(IPAddress.Parse(ipaddress)).ToString();
                                enc_found.IPAddress = ipaddress;
                                break;
                            }
                        }

                        if (enc_found != null)
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        System.Diagnostics.Debug.WriteLine("CheckWebserverType, FAILED " + ipaddress + " on port " + port.ToString());
                    }

                }


                cb(enc_found, state);
            }

            /// <summary>
            /// Groups templates by WebServerPort so each port is requested once and every template
            /// sharing that port is matched against the same page. For example, templates on ports
            /// 80, 80 and 8080 give {80: [t1, t2], 8080: [t3]}.
            /// </summary>
            private Dictionary<int, List<EncoderTemplate>> SortByPort(List<EncoderTemplate> encoders)
            {
               Dictionary<int, List<EncoderTemplate>> dict = new Dictionary<int, List<EncoderTemplate>>();

                foreach (EncoderTemplate et in encoders)
                {
                    if(!dict.ContainsKey(et.WebServerPort))
                    {
                        dict[et.WebServerPort] = new List<EncoderTemplate>();
                    }
                    dict[et.WebServerPort].Add(et);
                }

                return dict;
            }

            public delegate void EncoderFoundDelegate(EncoderTemplate encoder, Object state);
        }
    }
}
