/*
 * Asks servers to announce themselves and passes their replies on. Start first listens on
 * AnnouncePort, then sends a begin-broadcast signal to SignalPort on each broadcast address, taken
 * from BroadcastIPAddresses or from the host's own broadcast addresses. Each packet the listener
 * receives that is not a begin signal is raised through AnnounceDataReceived. The listener is kept
 * in _udp_receiveannounce so Stop can end it.
 */
using ValriRen.NVR.DeviceDiscovery;
using System;
using System.Collections.Generic;
using System.Net;

namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// This class sends a signal to tell the Server to respond to the client.
    /// </summary>
    public class UPDBroadcastClient : UDPBroadcastClientServerBase
    {
        List<UDPBroadcast> _udp_receiveannounce = new List<UDPBroadcast>();
        List<UDPBroadcast> _udp_signal = new List<UDPBroadcast>();

        bool _is_running = false;
        object _sync = new object();

        List<IPAddress> _broadcast_ips = new List<IPAddress>();

        public UPDBroadcastClient()
        {
      
        }

        /// <summary>
        /// Only packets that are not begin signals reach subscribers; begin signals are dropped.
        /// </summary>
        void _udp_UDPDataReceived(object sender, UDPBroadcast.UDPDataReceivedEventArgs e)
        {
            lock (_udp_receiveannounce)
            {
                bool is_start_signal = ((UDPBroadcast)sender).IsBeginBroadcastSignal(e.ReceiveData);

                if (!is_start_signal)
                {
                    if (AnnounceDataReceived != null)
                    {
                        AnnounceDataReceived(this, e);
                    }
                }
            }
        }

        public event EventHandler<UDPBroadcast.UDPDataReceivedEventArgs> AnnounceDataReceived;

        public bool Start()
        {
            // Stops listeners from any earlier run first; the lists themselves are not cleared.
            Stop();

            _broadcast_ips.Clear();
            _broadcast_ips = BroadcastIPAddresses != null ? new List<IPAddress>(BroadcastIPAddresses) : UDPBroadcast.GetHostBroadcastIPAddresses();

            // Set before listening is tried, so the flag is true even when listening fails.
            _SetIsRunning(true);

            bool result = false;
            bool send_result = false;

            UDPBroadcast udpreceiveannounce = new UDPBroadcast();
            udpreceiveannounce.UDPDataReceived += _udp_UDPDataReceived;
            udpreceiveannounce.Port = AnnouncePort;
            result = udpreceiveannounce.BeginListenAsync();
            // When listening fails, no signal is sent and Start returns false.
            send_result = result;

            if (send_result)
            {
                _udp_receiveannounce.Add(udpreceiveannounce);
                foreach (IPAddress ip in _broadcast_ips)
                {
                    UDPBroadcast sendsignal = new UDPBroadcast();
                    sendsignal.BroadcastIPAddress = ip;
                    sendsignal.Port = SignalPort;
                    // The signal bytes come from the listener, while a separate sender per address
                    // sends them.
                    result = sendsignal.SendBroadcast(udpreceiveannounce.CreateBeginBroadcastSignal());
                    _udp_signal.Add(sendsignal);

                    // send_result is already true inside this branch, so it stays true; Start
                    // returns true whenever listening began, even if every send fails.
                    send_result = !send_result ? result : send_result;
                }
            }

            return send_result;
        }

        /// <summary>
        /// - Is Running
        /// </summary>
        public bool IsRunning()
        {
            bool result = false;

            lock (_sync)
            {
                result = _is_running;
            }

            return result;
        }

        void _SetIsRunning(bool running)
        {
            lock(_sync)
            {
                _is_running = running;
            }
        }

        public void Stop()
        {
            foreach (UDPBroadcast u in _udp_receiveannounce)
            {
                u.StopListen();

                // Cleared only inside the loop, so with no listener in the list the flag keeps its
                // value, for example true after a Start whose listen failed.
                _SetIsRunning(false);
            }
        }
    }
}
