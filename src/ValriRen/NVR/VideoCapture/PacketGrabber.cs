/*
 * Rebuilds a video stream from raw packets pulled off a remote NVR and decodes it through a
 * private StreamCaptureRawM4V. Start runs synchronously, checks the WCF connection and starts two
 * 1 ms timers. One timer pulls packets with GetNextFrame and feeds them to the decoder; the other
 * takes decoded images from it and queues them. A change of TransmitResolution restarts the
 * decoder and refetches the stream header, so the header reaches the new decoder ahead of the
 * packets.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class PacketGrabber : ImageCaptureBase
    {

        private WCFClientHelper<IDataRequest> _client = new WCFClientHelper<IDataRequest>();
        private int _is_busy = 0;
        private int _is_busy2 = 0;
        private Timer _t_packetget;
        private Timer _t2_imageget;

        private StreamCaptureRawM4V _capture;

        /// <summary>
        /// Packets waiting for the decoder, header first; emptied at the end of every packet tick.
        /// </summary>
        private List<byte[]> _queue = new List<byte[]>();
        private bool _first_connect = true;
        /// <summary>
        /// -2 before the first fetch and after a failed one, 0 right after a header fetch,
        /// otherwise the id from the last frame.
        /// </summary>
        private int _last_packet_id = -2;
        private int _TransmitResolution = 0;
        private object _sync_transmit_resolution = new object();
        /// <summary>
        /// Resolution used for the current header; a mismatch with TransmitResolution forces a
        /// restart.
        /// </summary>
        private int _last_transmit_resolution = 0;
        
        public int TransmitResolution
        {
            get
            {
                int res = 0;

                lock (_sync_transmit_resolution)
                {
                    res = _TransmitResolution;
                }

                return res;
            }

            set
            {
                lock (_sync_transmit_resolution)
                {
                    _TransmitResolution = value;
                }
            }
        }


        public WCFClientHelper<IDataRequest> Client { get; set; }


        public override bool Start()
        {
            // Images from the decoder are queued one by one rather than only kept as the latest.
            AlwaysGetlastImageAdded = false;

            bool _is_ok = base.Start();

            if (Client != null)
            {
                CapturedData _data = new CapturedData();

                _data.Data = null;

                _data.Properties.Set("connecting", "Connecting To " + _GetConnectionMessage());

                Enqueue(_data);

                _first_connect = true;

                _client = Client;

                if (_t_packetget == null)
                {
                    _t_packetget = new Timer(new TimerCallback(_t_cb), null, Timeout.Infinite, Timeout.Infinite);
                    _t2_imageget = new Timer(new TimerCallback(_t2_cb), null, Timeout.Infinite, Timeout.Infinite);
                }
                
                // If not connected, the timers never start and Start returns false; when
                // connected, the result is the decoder's start result, but both timers start
                // either way.
                _is_ok = _client.IsConnected();

                if (_is_ok)
                {
                    _is_ok = _InitMP4Decoder();

                    _t_packetget.Change(1000, 1);

                    _t2_imageget.Change(1000, 1);
                }
                    
            }

            return _is_ok;
        }

        /// <summary>
        /// Creates and starts a new decoder whose CaptureDevice has one stream at the loopback
        /// address of type FFMPEGRawM4VType; packets reach it through StreamBuildVOPAdd.
        /// </summary>
        private bool _InitMP4Decoder()
        {
            _capture = new StreamCaptureRawM4V();

            CaptureDevice _cam = new CaptureDevice();

            DeviceMediaStream _dms = new DeviceMediaStream();

            _dms.MediaStream = new Uri("http://127.0.0.1");

            _dms.CaptureType = new FFMPEGRawM4VType();

            _cam.MediaStreams.Add(_dms);

            _capture.Device = _cam;

            _capture.InitialReconnectTimeoutSeconds = 31000000;

            _capture.ReconnectTimeoutSeconds = 31000000;

            bool _is_ok = _capture.Start();

            return _is_ok;
        }

        private void _t_cb(object state)
        {
            // Skips the tick while the previous one is still running; the flag is reset with a
            // plain write afterwards.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                _GrabPackets();

                _is_busy = 0;
            }
        }

        private void _t2_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy2, 1, 0) == 0)
            {
                _GetImage();

                _is_busy2 = 0;
            }
        }

        private void _GrabPackets()
        {
            FrameData _fd = null;

            byte[] _header = new byte[0];

            try
            {
                // The resolution value is passed as the camera number argument to GetHeader and as
                // the second argument to GetNextFrame.
                int _camnum = TransmitResolution;

                // A resolution change since the last header is treated like a first connect.
                if (!_first_connect)
                    _first_connect = !(_last_transmit_resolution == _camnum);

                // Restart path: the decoder is replaced (the one built in Start is also replaced
                // on the first tick), pending packets are dropped, the header is fetched and the
                // packet id is reset to 0.
                if (_first_connect)
                {
                    if (_capture != null)
                        _capture.Stop();

                    _InitMP4Decoder();
                    
                    _queue.Clear();

                    _header = _client.TheService.GetHeader(Device.ID, _camnum);

                    _first_connect = false;

                    _last_packet_id = 0;

                    _last_transmit_resolution = _camnum;
                }

                // First argument 0 here; the returned packet id becomes the starting point for the
                // next call.
                _fd = _client.TheService.GetNextFrame(0, _camnum, Device.ID, _last_packet_id);
                
                _last_packet_id = _fd.PacketID;

            }
            catch (Exception _e)
            {
                // On any failure the connection is checked again and the packet id is set to -2;
                // the header is not refetched unless the resolution changes.
                Debug.WriteLine(_e.Message);

                _client.IsConnected();

                _last_packet_id = -2;

                _fd = new FrameData();
            }

            // The header goes into the queue before the frame's packets so the decoder receives it
            // first.
            if (_header.Length > 0)
            {
                _queue.Add(_header);
            }

            if (_fd.Data.Count > 0)
            {
                _queue.AddRange(_fd.Data);
            }
            
            if (_queue.Count > 0)
            {
                for (int _i = 0; _i < _queue.Count; _i++)
                {
                    Debug.WriteLine("Packet length : " + _queue[_i].Length.ToString());

                    _capture.StreamBuildVOPAdd(_queue[_i]);
                }

                _queue.Clear();
            }
        }

        private bool _GetImage()
        {
            bool _is_ok = false;

            // Takes whatever the decoder has produced; null, or null Data, means nothing new this
            // tick.
            ImageData _idata = _capture.GetImageThreadSafe();

            _is_ok = _idata != null && _idata.Data != null;

            if (_is_ok)
            {
                CapturedData _data = new CapturedData();

                _data.Data = _idata.Data;

                // Decoder properties are copied onto the queued item.
                _data.Properties.Add(_idata.Properties);

                if (AlwaysGetlastImageAdded)
                {
                    LastAddedCapturedData = _data;
                }
                else
                {
                    Enqueue(_data);

                    Dequeue(300);
                }
            }
            else
            {
                Debug.WriteLine("packet grabber _getImage:nothing");
            }

            return _is_ok;
        }

        /// <summary>
        /// Stops the base engine and the decoder before halting both timers; the busy flags are
        /// left as they are.
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            if (_capture != null)
                _capture.Stop();

            if (_t_packetget != null)
                _t_packetget.Change(-1, -1);

            if (_t2_imageget != null)
                _t2_imageget.Change(-1, -1);
        }
    }
}
