/*
 * Finds ONVIF devices in two stages: it pings candidate hosts, then probes each host that answered
 * to see if it has an ONVIF device service. Start launches Ping workers. When IPAddresses is empty
 * it starts one worker per 25-address batch of every possible local address, otherwise a single
 * worker for the given list. Their DeviceDiscovered events put de-duplicated hosts into a queue
 * under _sync_completed. A one-second timer takes one queued host per tick, raises
 * DeviceDiscovered for hosts that prove to be ONVIF, and raises DeviceDiscoveryCompleted once
 * every worker has finished and the queue has stayed empty for ten ticks. A separate one-shot
 * timer stops the run when TimeOut elapses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.ONVIF;
using ValriRen.Utilities;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace ValriRen.NVR.DeviceDiscovery
{
    public class ONVIFDirect : DeviceDiscoveryBase
    {
        /// <summary>
        /// Path added to each pinged host to build the URI that IsONVIF probes; the scheme is
        /// always http and the host's port is not kept.
        /// </summary>
        private const string ONVIF_STANDARD_URI = "/onvif/device_service";

        #region Properties

        /// <summary>
        /// Hosts to ping; when this is empty at Start, every address from Ping.GetAllPossibleIPs is
        /// scanned instead.
        /// </summary>
        public List<IPAddress> IPAddresses { get; set; }

        /// <summary>
        /// When true, each confirmed device whose host parses as an IP address gets a MAC address
        /// property.
        /// </summary>
        public bool GetMACAddress { get; set; }

        #endregion

        #region Private

        /// <summary>
        /// Polling timer with a one-second period that runs _t_cb to probe queued hosts.
        /// </summary>
        private System.Threading.Timer _t;
        /// <summary>
        /// One-shot timer that fires after TimeOut and forces completion and Stop.
        /// </summary>
        private System.Threading.Timer _t_timerout;
        private ONVIFTools _onvif_tools = new ONVIFTools();
        /// <summary>
        /// Hosts reported by the Ping workers that are waiting to be probed; guarded by
        /// _sync_completed.
        /// </summary>
        private Queue<CaptureDevice> _pinged_devices = new Queue<CaptureDevice>();
        /// <summary>
        /// A 0/1 flag set with Interlocked.CompareExchange, so a timer tick that overlaps a running
        /// probe skips instead of probing at the same time.
        /// </summary>
        int _is_busy = 0;
        private List<Ping> _pings = new List<Ping>();
        /// <summary>
        /// Number of Ping workers that have raised DeviceDiscoveryCompleted; pinging counts as done
        /// when this equals _pings.Count.
        /// </summary>
        private int _completed_count = 0;
        /// <summary>
        /// Set under _sync_completed by whichever comes first, the completion check in _t_cb or the
        /// timeout, so the other path does nothing afterwards in the same run.
        /// </summary>
        private bool _completed = false;
        private object _sync_completed = new object();
        /// <summary>
        /// Hosts already queued in this run, so a host reported twice, or by several workers, is
        /// probed only once.
        /// </summary>
        private List<string> _pinged_hosts = new List<string>();
        /// <summary>
        /// Number of consecutive ticks that found the queue empty; reset whenever a device is
        /// dequeued.
        /// </summary>
        private int _none_waiting_count = 0;

        #endregion

        public ONVIFDirect() : base()
        {
            GetMACAddress = true;
            IPAddresses = new List<IPAddress>();
            // Default overall limit of three minutes before the timeout timer stops discovery.
            TimeOut = new TimeSpan(0, 3, 0);
        }

        public override bool Start()
        {
            // Cleared before base.Start so that hosts found in an earlier run are queued again.
            _pinged_hosts = new List<string>();
            bool ret = base.Start();
            if (ret)
            {
                // Resets the per-run counters under the same lock that the Ping callbacks and the
                // timer use.
                lock (_sync_completed)
                {
                    _pinged_devices.Clear();
                    _pings.Clear();
                    _completed_count = 0;
                    _none_waiting_count = 0;
                    _completed = false;
                }
                // Timers from a previous run are disposed so that only the timers created below
                // keep firing.
                if (_t != null)
                {
                    _t.Dispose();
                }
                if (_t_timerout != null)
                {
                    _t_timerout.Dispose();
                }
      
                if (IPAddresses.Count == 0)
                {
                    Ping ping = new Ping();
                    List<System.Net.IPAddress> ips = ping.GetAllPossibleIPs();
                    // Each batch of 25 addresses is pinged by its own worker; for example, 254
                    // addresses give 11 workers, ten with 25 addresses and one with 4.
                    List<List<System.Net.IPAddress>> splitted = Split<System.Net.IPAddress>(ips, 25);
              
         
                    foreach (var ip in splitted)
                    {
                        ping = new Ping();
                        ping.IPAddresses = ip;
                        // Only reachability is checked here; ONVIF support is tested later in
                        // _t_cb.
                        ping.CheckForWebserver = false;
                        ping.DeviceDiscoveryCompleted += ping_DeviceDiscoveryCompleted;
                        ping.DeviceDiscovered += ping_DeviceDiscovered;
                        ping.Start();
                        // Every worker is recorded so that Stop can halt it and the completion
                        // check can compare _completed_count with _pings.Count.
                        _pings.Add(ping);
                    }
                }
                else
                {
                    Ping ping = new Ping();
                    ping.IPAddresses = IPAddresses;
                    ping.CheckForWebserver = false;
                    ping.DeviceDiscoveryCompleted += ping_DeviceDiscoveryCompleted;
                    ping.DeviceDiscovered += ping_DeviceDiscovered;
                    ping.Start();
                    _pings.Add(ping);
                }

                // First tick after one second, then one tick every second.
                _t = new System.Threading.Timer(_t_cb,null,1000,1000);
                // A period of -1 makes the timeout fire only once.
                _t_timerout = new System.Threading.Timer(_t_timeout_cb, null, (long) TimeOut.TotalMilliseconds, -1);
            }

            System.Diagnostics.Debug.WriteLine("ONVIF DIRECT STARTED " + ret.ToString());
            return ret;
        }

        /// <summary>
        /// Runs on a thread-pool thread when TimeOut elapses. The _completed check stops it from
        /// acting once _t_cb has already raised completion, and it calls Stop while still holding
        /// the lock.
        /// </summary>
        void _t_timeout_cb(object state)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device Discovery Timed Out, " + TimeOut.ToString());
            lock (_sync_completed)
            {
               if (!_completed)
               {
                   _completed = true;
                   Stop();
               }
            }
        }
        /// <summary>
        /// Disables the timeout timer and the polling timer with Change(-1, -1) rather than
        /// disposing them, so the next Start can dispose them. It also halts every Ping worker,
        /// then runs base.Stop under _sync_completed so that it doesn't overlap queue access or the
        /// completion check.
        /// </summary>
        public override void Stop()
        {
            if (_t_timerout != null)
            {
                _t_timerout.Change(-1, -1);
            }
            foreach (var ping in _pings)
            {  
                ping.Stop();
            }
            if (_t != null)
            {
                _t.Change(-1, -1);
            }
            lock (_sync_completed)
            {
                base.Stop();
            }
        }

        /// <summary>
        /// Cuts source into consecutive groups of count_per_group items, keeping their order. The
        /// last group holds the remainder, and an empty source gives an empty list.
        /// </summary>
        List<List<T>> Split<T>(List<T> source, int count_per_group)
        {
            var splitted = source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / count_per_group)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();

            return splitted;
        }

        

        /// <summary>
        /// Counts finished Ping workers; _t_cb treats pinging as done when this count equals
        /// _pings.Count.
        /// </summary>
        void ping_DeviceDiscoveryCompleted(object sender, EventArgs e)
        {
            lock (_sync_completed)
            {
                _completed_count++;
            }
        }

        void ping_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            lock (_sync_completed)
            {
                if (!_pinged_hosts.Contains(e.Device.DeviceURI.Host))
                {
                    _pinged_hosts.Add(e.Device.DeviceURI.Host);
                    e.Device.DeviceURI = new Uri("http://"+e.Device.DeviceURI.Host+ONVIF_STANDARD_URI);
                    _pinged_devices.Enqueue(e.Device);
                    System.Diagnostics.Debug.WriteLine("onvif direct ping added " + e.Device.DeviceURI.ToString());
                }

            }
        }

        /// <summary>
        /// Probes at most one queued device per tick; ticks that arrive while a slow probe is still
        /// running are skipped.
        /// </summary>
        void _t_cb(object state)
        {
           // If an earlier tick is still probing, this tick does nothing.
           int org_val = Interlocked.CompareExchange(ref _is_busy, 1, 0);
           if (org_val == 0)
           {
               CaptureDevice device = null;
               // Only the dequeue is locked; the slow IsONVIF probe runs outside the lock, so Ping
               // callbacks can keep queuing meanwhile.
               lock (_sync_completed)
               {
                   if (_pinged_devices.Count > 0)
                   {
                       device = _pinged_devices.Dequeue();
                   }
               }
               if (device != null)
               {
                   System.Diagnostics.Debug.WriteLine("onvif direct, checking " + device.DeviceURI.ToString());
                    // Any dequeued device restarts the count of empty ticks.
                    _none_waiting_count = 0;

                   ONVIF onvif = new ONVIF();
                   bool ret = onvif.IsONVIF(device);
                   if (ret)
                   {
                       device.Standard = DeviceStandard.ONVIF;

                       IPAddress ip;
                        // The MAC address is looked up only for hosts given as IP literals; hosts
                        // given as names are skipped.
                        if(GetMACAddress && IPAddress.TryParse(device.DeviceURI.Host, out ip))
                        {
                                device.Properties.Set(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS,
                                                                ValriRen.Utilities.Networking.GetMacAddress(ip).ToString());
                        }
                       var evnt = new DeviceDiscoveredEventArgs();
                       evnt.Device = device;
                       OnDeviceDiscovered(evnt);
                   }
               }
               else
               {
                   // Completion needs at least ten consecutive empty ticks, every Ping worker
                   // finished and no earlier completion; with 11 workers, for example,
                   // _completed_count must reach 11.
                   _none_waiting_count++;
                   System.Diagnostics.Debug.WriteLine(string.Format("onvif direct, nothing waiting {0}", _none_waiting_count));
                   lock (_sync_completed)
                   {
                       if (_none_waiting_count >= 10 && _completed_count == _pings.Count && !_completed)
                       {
                           _completed = true;
                           OnDeviceDiscoveryCompleted(new EventArgs());
                       }
                   }
               }

              
               // Releases the busy flag so the next tick can probe again.
               _is_busy = 0;
           }
        }

       
        /// <summary>
        /// Batch form of _t_cb. It dequeues up to ten devices under the lock and probes each on its
        /// own task against a fresh device that carries only the URI. It waits for all the tasks,
        /// then reports the ones marked isonvif; completion needs thirty empty ticks instead of
        /// ten.
        /// </summary>
        void _t_cb_old(object state)
        {
            IPAddress ip;
            int org_val = Interlocked.CompareExchange(ref _is_busy, 1, 0);
            if (org_val == 0)
            {
                var task = new List<Task>();
                CaptureDevice device = null;
                lock (_sync_completed)
                {
                    int count = 0;
                    while (_pinged_devices.Count > 0 && count < 10)
                    {
                        device = _pinged_devices.Dequeue();
                        if (device != null)
                        {
                            System.Diagnostics.Debug.WriteLine("onvif direct, checking " + device.DeviceURI.ToString());
                            var t = Task.Run(() => { 

                                    // The probe result is stored as an isonvif property on the
                                    // copy, so the result travels with the task.
                                    CaptureDevice device2 = new CaptureDevice();
                                    device2.DeviceURI = device.DeviceURI;
                                    device2.Properties.Set("isonvif", new ONVIF().IsONVIF(device2));
                                    return device2;
                                });
                            task.Add(t);
                        }
                        count++;
                    }
                    
                }
                if (task.Count > 0)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("tasks waiting {0}", task.Count));
                     _none_waiting_count = 0;
                    // Blocks this timer thread until every probe task has finished.
                    Task.WaitAll(task.ToArray());

                    foreach (Task<CaptureDevice> t in task)
                    {
                        // The reported devices are the task copies, so the queued device's
                        // properties other than its URI are not carried over.
                        if (t.Result.Properties.Get<bool>("isonvif", false))
                        {
                            device = t.Result;
                            System.Diagnostics.Debug.WriteLine("onvif direct, isonvif " + device.DeviceURI.ToString());
                            device.Standard = DeviceStandard.ONVIF;

                            if (GetMACAddress && IPAddress.TryParse(device.DeviceURI.Host, out ip))
                            {
                                device.Properties.Set(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.MAC_ADDRESS,
                                                                ValriRen.Utilities.Networking.GetMacAddress(ip).ToString());
                            }
                            var evnt = new DeviceDiscoveredEventArgs();
                            evnt.Device = device;
                            OnDeviceDiscovered(evnt);
                        }
                    }

                    task.Clear();

                    
                }
                else
                {
                    _none_waiting_count++;
                    System.Diagnostics.Debug.WriteLine(string.Format("onvif direct, nothing waiting {0}", _none_waiting_count));
                    lock (_sync_completed)
                    {
                        if (_none_waiting_count >= 30 && _completed_count == _pings.Count && !_completed)
                        {
                            _completed = true;
                            OnDeviceDiscoveryCompleted(new EventArgs());
                            
                        }
                    }
                }

               
         
                _is_busy = 0;
            }
        }
        

    }
}
