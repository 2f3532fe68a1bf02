/*
 * Waits for a begin-broadcast signal on SignalPort and then repeatedly sends a message to
 * AnnouncePort on each broadcast address, until BroadcastDuration has passed or StopBroadcasting
 * is called. Start creates one sender per address, taken from BroadcastIPAddresses or from the
 * host's own broadcast addresses, plus one listener. The listener's handler starts a shared timer
 * that ticks every BroadcastInterval milliseconds. Each tick asks GetMessageToBroadcast for the
 * payload and sends nothing when the payload is null or empty. The running and broadcasting flags
 * are read and written under _sync.
 */
using ValriRen.NVR.DeviceDiscovery;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// This class broadcasts a message until stopped or reaches the duration timeout
    /// </summary>
    public class UDPBroadcastServer : UDPBroadcastClientServerBase
    {
        bool _is_running = false;
        bool _is_broadcasting = false;
        object _sync = new object();

        /// <summary>
        /// Listeners on the signal port; Stop calls StopListen on each one.
        /// </summary>
        List<UDPBroadcast> _udp_listen = new List<UDPBroadcast>();
        /// <summary>
        /// One sender per broadcast address, rebuilt by each Start that runs.
        /// </summary>
        List<UDPBroadcast> _udp_announce = new List<UDPBroadcast>();

        /// <summary>
        /// Both interval and duration are in milliseconds.
        /// </summary>
        private int _BroadcastInterval = 5000;
        private int _BroadcastDuration = 60000; // 1 minute

        Timer _t;

        /// <summary>
        /// Ticks since broadcasting began; multiplied by the interval, it estimates the elapsed
        /// time.
        /// </summary>
        long _broadcast_count = 0;

        /// <summary>
        /// Guard flag, 1 while a tick is running, so overlapping timer ticks skip their work.
        /// </summary>
        int _is_busy = 0;

        List<IPAddress> _broadcast_ips = new List<IPAddress>();
        string _remote_ip_of_signal = string.Empty;

        public UDPBroadcastServer()
        {
      
        }

        public int BroadcastInterval
        {
            get { return _BroadcastInterval; }
            set { _BroadcastInterval = value; }
        }

        public int BroadcastDuration
        {
            get { return _BroadcastDuration; }
            set { _BroadcastDuration = value; }
        }

        public event EventHandler<MessageToBroadcastEventArgs> GetMessageToBroadcast;
        public class MessageToBroadcastEventArgs : EventArgs
        {
            public byte[] Message { get; set; }
        }

        public bool Start()
        {
            // When already running, Start returns true without rebuilding senders or listeners.
            bool result = IsRunning();

            if (!result)
            {
                if (_t == null)
                {
                    // Created without a schedule, so the timer does not fire until
                    // _StartBroadcasting sets one.
                    _t = new Timer(_t_cb);
                }

                _broadcast_ips.Clear();
                _udp_announce.Clear();
                _broadcast_ips = BroadcastIPAddresses != null ? new List<IPAddress>(BroadcastIPAddresses) : UDPBroadcast.GetHostBroadcastIPAddresses();

                foreach (IPAddress ip in _broadcast_ips)
                {
                    UDPBroadcast u = new UDPBroadcast();
                    u.BroadcastIPAddress = ip;
                    _udp_announce.Add(u);
                }

                UDPBroadcast udp = new UDPBroadcast();
                udp.Port = SignalPort;
                udp.UDPDataReceived += _udp_UDPDataReceived;
                
                // The running flag follows the listener's result; when listening fails, Start
                // returns false but the listener is still kept in the list.
                result = udp.BeginListenAsync();
                _SetIsRunning(result);
                _udp_listen.Add(udp);
            }

            return result;
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            // Broadcasting is stopped before the listeners are closed.
            StopBroadcasting();
            _SetIsRunning(false);

            foreach (UDPBroadcast u in _udp_listen)
            {
                u.StopListen();
            }
        }

        void _udp_UDPDataReceived(object sender, UDPBroadcast.UDPDataReceivedEventArgs e)
        {
            lock (_udp_listen)
            {
                // The receiving listener decides whether the packet is a begin signal; a signal
                // that arrives while already broadcasting is ignored.
                bool is_start_signal = ((UDPBroadcast)sender).IsBeginBroadcastSignal(e.ReceiveData);
                if (is_start_signal && !IsBroadcasting())
                {
                    _StartBroadcasting();
                }
            }
        }

        private void _StartBroadcasting()
        {
            if (!IsBroadcasting())
            {
                _SetIsBroadcasting(true);
                _broadcast_count = 0;
                // Due time 0 sends the first message at once, then again every interval.
                _t.Change(0, _BroadcastInterval);
            }
        }

        private void _t_cb(object state)
        {
            if (0 == Interlocked.CompareExchange(ref _is_busy, 1, 0)) //check if broadcast not busy
            {
                // Counted before sending, so the first tick counts as 1.
                Interlocked.Increment(ref _broadcast_count);

                MessageToBroadcastEventArgs messageArgs = new MessageToBroadcastEventArgs();
                if (GetMessageToBroadcast != null)
                {
                    GetMessageToBroadcast(this, messageArgs);
                }

                if (messageArgs.Message != null && messageArgs.Message.Length > 0)
                {
                    foreach (UDPBroadcast u in _udp_announce)
                    {
                        // The announce port is applied on each tick, so a changed AnnouncePort
                        // takes effect without a restart.
                        u.Port = AnnouncePort;
                        u.SendBroadcast(messageArgs.Message);
                    }
                }

                //if duration has passed then stop broadcasting
                if (Interlocked.Read(ref _broadcast_count) * _BroadcastInterval > _BroadcastDuration )
                {
                    // With interval 5000 and duration 60000, tick 12 gives 60000, which is not
                    // greater, and tick 13 gives 65000, so 13 messages go out over 60 seconds.
                    StopBroadcasting();
                }
                // Clears the guard so the next tick can run.
                _is_busy = 0;
            }
        }

        public void StopBroadcasting()
        {
            if (IsBroadcasting())
            {
                if (_t != null)
                {
                    // Change(-1, -1) disables the timer; it is kept so a later signal can restart
                    // it.
                    _t.Change(-1, -1);
                }
                Interlocked.Exchange(ref _broadcast_count, 0);
                _SetIsBroadcasting(false);
            }
        }


        void _SetIsRunning(bool running)
        {
            lock(_sync)
            {
                _is_running = running;
            }
        }

        /// <summary>
        /// IsRunning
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

        void _SetIsBroadcasting(bool broadcasting)
        {
            lock (_sync)
            {
                _is_broadcasting = broadcasting;
            }
        }

        /// <summary>
        /// IsBroadcasting
        /// </summary>
        public bool IsBroadcasting()
        {
            bool result = false;

            lock (_sync)
            {
                result = _is_broadcasting;
            }

            return result;
        }
    }
}
