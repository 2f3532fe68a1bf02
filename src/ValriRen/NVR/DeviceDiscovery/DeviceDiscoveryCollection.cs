/*
 * Runs several discovery tools as one and merges their results into a single stream of events. Add
 * copies the collection's TimeOut, MaximumResults and CheckForWebserver to each tool and
 * subscribes to its events. Each DeviceDiscovered report is checked under _sync and passed on only
 * if its URI is not already known, except that an ONVIF report replaces an earlier non-ONVIF
 * device on the same host. A tool that completes is removed from the list, and the collection
 * raises its own completion once the list is empty. After Start, a one-second timer polls
 * CancelRequest until TimeOut has passed.
 */
using ValriRen.NVR.DeviceDiscovery;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// Discovery tools
    /// </summary>
    public class DeviceDiscoveryCollection : DeviceDiscoveryBase
    {
        /// <summary>
        /// Tools that are still running; the completion handler removes each one as it finishes.
        /// </summary>
        List<DeviceDiscoveryBase> _discovery_implementations = new List<DeviceDiscoveryBase>();

        //cancel event
        public event EventHandler<CancelEventArgs> CancelRequest;

        Timer _t_checkforcancel;
        DateTime _start = default(DateTime);

        /// <summary>
        /// Guard flag, 0 when idle and 1 inside the timer callback, so a slow callback is not
        /// re-entered by the next tick.
        /// </summary>
        int _is_busy = 0;

        public DeviceDiscoveryCollection()
        {
      
        }

        /// <summary>
        /// Adds more discovery tools
        /// </summary>
        /// <param name="discovery_implementation"></param>
        public void Add(DeviceDiscoveryBase discovery_implementation)
        {
            // Settings are copied only at Add time, so later changes to the collection's settings
            // do not reach tools already added.
            discovery_implementation.TimeOut = this.TimeOut;
            discovery_implementation.MaximumResults = this.MaximumResults;
            discovery_implementation.CheckForWebserver = this.CheckForWebserver;

            // Adding the same instance twice re-copies the settings but does not add it or its
            // handlers again; removing the handlers before adding them keeps each handler attached
            // once.
            if (!_discovery_implementations.Contains(discovery_implementation))
            {
                discovery_implementation.DeviceDiscovered -= discovery_implementation_DeviceDiscovered;
                discovery_implementation.DeviceDiscoveryCompleted -= discovery_implementation_DeviceDiscoveryCompleted;

                discovery_implementation.DeviceDiscovered += discovery_implementation_DeviceDiscovered;
                discovery_implementation.DeviceDiscoveryCompleted += discovery_implementation_DeviceDiscoveryCompleted;

                _discovery_implementations.Add(discovery_implementation);
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Discovery tool added : " + discovery_implementation.GetType().Name);
            }
        }

        public override void Stop()
        {
            lock (_sync)
            {
                // The loop ends only because each tool's Stop raises DeviceDiscoveryCompleted,
                // whose handler removes that tool from the list; that handler takes _sync again,
                // which a C# lock allows on the same thread.
                while (_discovery_implementations.Count > 0)
                {
                    _discovery_implementations[_discovery_implementations.Count - 1].Stop();
                }
            }
        }

        public override bool Start()
        {
            // Nothing is started when the base refuses to start.
            bool result = base.Start();

            if (result)
            {
                // clear the collection first
                DiscoveredDevices.Clear();

                foreach (DeviceDiscoveryBase d in _discovery_implementations)
                {
                    result = d.Start();
                }

                // The loop above overwrites result, so it holds only the last tool's answer; that
                // answer is used only when there is exactly one tool, and with zero or two or more
                // tools Start reports true.
                result = _discovery_implementations.Count == 1 ? result : true;

                _t_checkforcancel = new Timer(_t_checkforcancel_cb);
                // The first check runs one second after Start, then once every second.
                _t_checkforcancel.Change(1000, 1000);

                // Start time read by the timer callback to decide when polling ends.
                _start = DateTime.Now;
            }

            return result;
        }

        void _t_checkforcancel_cb(object state)
        {
            // CompareExchange sets the flag to 1 only if it was 0 and returns the old value, so a
            // tick that finds 1 skips its work.
            if (0 == Interlocked.CompareExchange(ref _is_busy, 1, 0))
            {
                if (CancelRequest != null)
                {
                    CancelEventArgs e = new CancelEventArgs();
                    CancelRequest(this, e);

                    if (e.Cancel)
                    {
                        // Change(-1, -1) disables the timer before stopping all tools.
                        _t_checkforcancel.Change(-1, -1);
                        Stop();
                    }
                }

                // Once TimeOut has passed since Start, polling for cancellation ends; the tools
                // themselves are not stopped here.
                if (DateTime.Now.Subtract(_start) > TimeOut)
                {
                    _t_checkforcancel.Change(-1, -1);
                }
                _is_busy = 0;
            }
        }

        private void discovery_implementation_DeviceDiscoveryCompleted(object sender, EventArgs e)
        {
            lock (_sync)
            {
                // Assumes the sender is one of the tools added to this collection.
                _discovery_implementations.Remove((DeviceDiscoveryBase)sender);

                _WriteToLog(LoggingBase.LogActivityType.DebugData, "discovery_implementation_DeviceDiscoveryCompleted", sender.ToString());

                // Completion is raised once, when the last running tool has finished.
                if (_discovery_implementations.Count == 0)
                {
                    base.OnDeviceDiscoveryCompleted(e);
                    _WriteToLog(LoggingBase.LogActivityType.Information, "All discovery tools completed");
                }
            }
        }

        private void discovery_implementation_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            bool new_discovery = false;

            lock (_sync)
            {
                // if any device is detected by both NetworkAdater and ONVIF, the ONVIF one
                // should take affect instead of NetworkAdapter causing two identified device.
                if (IsDeviceAlreadyFound(e.Device.DeviceURI) && e.Device.Standard == DeviceStandard.ONVIF) {
                    // The earlier device is looked up by host only, so an ONVIF report replaces a
                    // non-ONVIF device found on the same host.
                    if (GetDiscoveredDevice(e.Device.DeviceURI.Host) != null && GetDiscoveredDevice(e.Device.DeviceURI.Host).Standard != DeviceStandard.ONVIF)
                    {
                        System.Diagnostics.Debug.WriteLine("device already found : " + e.Device.DeviceURI.ToString());
                        _WriteToLog(LoggingBase.LogActivityType.DebugData, "ONVIF discovered host matches other discovered host, ONVIF takes precedent, so removing other host : " + e.Device.DeviceURI.Host);
                        RemoveDevice(e.Device.DeviceURI);
                    }
                }
                // Rechecked after the possible removal, so an ONVIF report that replaced a device
                // counts as new and any other repeat is dropped.
                new_discovery = !IsDeviceAlreadyFound(e.Device.DeviceURI);
            }
            
            if (new_discovery)
            {
                // Raised outside the lock, so subscribers do not run while _sync is held.
                base.OnDeviceDiscovered(e);
            }
        }
    }
}
