/*
 * Finds NVR devices by listening for UDP announcements for a fixed time. Start subscribes to the
 * broadcast client, starts it and arms a one-shot timer. Each announcement is deserialized into a
 * CaptureDevice, re-addressed to the sender and reported unless already found. A running flag,
 * guarded by a lock, is shared by the timer callback, Stop and IsDiscovering; clearing it also
 * stops the client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using static ValriRen.NVR.DeviceDiscovery.UDPBroadcast;
namespace ValriRen.NVR.DeviceDiscovery
{
    public class NVRDiscovery : DeviceDiscoveryBase
    {
        private Timer _t_timerout;
        private Object _sync_timeout = new Object();
        private bool _is_running = false;
        private UPDBroadcastClient _client = new UPDBroadcastClient();
        /// <summary>
        /// The UDP client, for its ports and broadcast addresses.
        /// </summary>
        public UPDBroadcastClient Client { get { return _client; } }
        public NVRDiscovery()
        {
        }
        public override bool Start()
        {
            bool result = base.Start();
            if (result)
            {
                _SetIsRunning(true);
                // The handler is removed before it is added, so calling Start again does not
                // attach it twice and report each device twice.
                _client.AnnounceDataReceived -= _client_AnnounceDataReceived;
                _client.AnnounceDataReceived += _client_AnnounceDataReceived;
                // The running flag is already set before the client starts, so the result returned
                // here is the client's start result, not the base's.
                result = _client.Start();
                if (_t_timerout != null)
                {
                    _t_timerout.Dispose();
                }
                // A period of -1 makes the timer fire once, after TimeOut. Any earlier timer is
                // disposed first, so only the newest run can time out.
                _t_timerout = new Timer(_t_timeout_cb, null, (long)TimeOut.TotalMilliseconds, -1);
            }

            return result;
        }

        private void _client_AnnounceDataReceived(object sender, UDPDataReceivedEventArgs e)
        {
            ValriRen.Utilities.XML.Binary.Serialize ser = new ValriRen.Utilities.XML.Binary.Serialize();
            object obj_inbound = ser.FromArray(e.ReceiveData);

            if (obj_inbound != null)
            {
                CaptureDevice device = (CaptureDevice)obj_inbound;
                DeviceDiscoveredEventArgs args = new DeviceDiscoveredEventArgs();
                args.Device = device;
                // The advertised port is kept, but the host becomes the address the packet came
                // from and the scheme becomes http.
                args.Device.DeviceURI = new UriBuilder("http", e.EndPoint.Address.ToString(), device.DeviceURI.Port).Uri;
                if (!IsDeviceAlreadyFound(device.DeviceURI))
                {
                    base.OnDeviceDiscovered(args);
                }
            }
        }

        private void _t_timeout_cb(object state)
        {
            // Completion is raised only if the run is still active. After Stop, or a second
            // firing, nothing is raised.
            if (_GetIsRunning())
            {
                _SetIsRunning(false);

                // if we are here, we have timed out
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Device Discovery Timed Out, " + TimeOut.ToString());
                base.OnDeviceDiscoveryCompleted(new EventArgs());
            }
        }
        public bool IsDiscovering()
        {
            return _GetIsRunning();
        }
        public override void Stop()
        {
            _SetIsRunning(false); // Stop everything!
            base.Stop();
        }

        private void _SetIsRunning(bool enable)
        {
            lock (_sync_timeout)
            {
                _is_running = enable;
                // Clearing the flag stops the UDP client inside the lock, so no state is seen
                // where the flag is off but the client is still running.
                if(!_is_running)
                {
                    _client.Stop();
                }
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
    }
}
