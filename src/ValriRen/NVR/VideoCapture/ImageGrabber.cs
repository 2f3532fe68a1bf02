/*
 * Pulls still frames for one camera from a remote NVR over a WCF client and feeds them into the
 * capture queue inherited from ImageCaptureBase. Start hands off to _Start on a new thread. _Start
 * fills in client and timing settings from the selected media stream, queues a connecting
 * placeholder and runs _InitConnection under the FIFOLock. On success a timer calls _t_cb
 * repeatedly; each tick takes the lock and runs _GrabImage, which asks the server for the frame
 * after the last packet id and queues it. Stop blocks further ticks through the _is_busy flag and
 * halts the timer.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageGrabber : ImageCaptureBase
    {

        private WCFClientHelper<IDataRequest> _client = new WCFClientHelper<IDataRequest>();
        /// <summary>
        /// Tick guard: 0 means idle, 1 means a tick is running, 2 means stopped; a tick runs only
        /// after a 0-to-1 swap.
        /// </summary>
        private int _is_busy = 0;
        private Timer _t;
        /// <summary>
        /// Packet id returned with the previous frame and sent back on the next request; -1 before
        /// any frame has arrived.
        /// </summary>
        private int _last_packet_id = -1;
        private int _TransmitResolution = 0;
        private object _sync_transmit_resolution = new object();
        /// <summary>
        /// -1 means no remote id is known yet; _InitConnection then resolves it from the camera
        /// number, and frame requests fall back to Device.ID meanwhile.
        /// </summary>
        private int _RemoteDeviceID = -1;
        /// <summary>
        /// Serialises connection setup and frame grabs; it can be replaced through SyncObject so
        /// several grabbers share one lock and its SharedState cache.
        /// </summary>
        private FIFOLock _SyncObject = new FIFOLock();
        private bool _ParseMetaData = false;

        public int RemoteDeviceID
        {
            get
            {
                int _rid = _RemoteDeviceID;

                return _rid;
            }
            set
            {
                _RemoteDeviceID = value;
            }
        }

        public FIFOLock SyncObject
        {
            get
            {
                FIFOLock _so = _SyncObject;

                return _so;
            }
            set
            {
                _SyncObject = value;
            }
        }

        /// <summary>
        /// Resolution to transmit to NVR. 
        /// </summary>
        /// <returns>The resolution.</returns>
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

        public bool ParseMetaData
        {
            get
            {
                bool _pmd = _ParseMetaData;

                return _pmd;
            }
            set
            {
                _ParseMetaData = value;
            }
        }


        /// <summary>
        /// Returns true at once without waiting; the real start-up happens on the new thread, so a
        /// failed connection is not reported by this return value.
        /// </summary>
        public override bool Start()
        {

            Thread _trd = new Thread(
                new ParameterizedThreadStart(_Start)
            );

            _trd.Start();

            bool _is_ok = true;

            return _is_ok;
        }

        public void _Start(object state)
        {
            bool _is_ok = base.Start();

            // Timer period in milliseconds. 1 is kept unless the stream's FPS is between 1 and 29;
            // for example, FPS 8 gives Math.Round(1000/8) = 125 and FPS 3 gives 333.
            int _image_player_fps = 1;

            //if client is null, check xml prop values which were not available at time of class init
            if (Client == null)
            {
                // Everything here is read from the ImageGrabberType settings of the selected
                // stream; any other capture type makes these casts throw.
                DeviceMediaStream _media_stream = Device.GetSelectedMediaStream();

                Client = ((ImageGrabberType)_media_stream.CaptureType).Client;

                InitialReconnectTimeoutSeconds = ((ImageGrabberType)_media_stream.CaptureType).InitialReconnectTimeoutSeconds;

                ReconnectTimeoutSeconds = ((ImageGrabberType)_media_stream.CaptureType).ReconnectTimeoutSeconds;

                _TransmitResolution = ((ImageGrabberType)_media_stream.CaptureType).TransmitResolution;

                _RemoteDeviceID = ((ImageGrabberType)_media_stream.CaptureType).RemoteDeviceID;

                int _fps = ((ImageGrabberType)_media_stream.CaptureType).FPS;

                if (_fps > 0 && _fps < 30)
                    _image_player_fps = Convert.ToInt32(
                        Math.Round(
                            1000f / _fps
                        )
                    );
            }

            // If no client could be found nothing starts: no placeholder is queued and no timer
            // runs.
            if (Client != null)
            {
                CapturedData _data = new CapturedData();

                _data.Data = null;

                _UpdateConnectingMessage(_data);

                // This null-Data item is queued ahead of any real frame, carrying whatever
                // _UpdateConnectingMessage set on it.
                Enqueue(_data);

                _client = Client;

                // The timer is created idle, with Infinite due time and period, and is reused
                // across restarts; it only starts ticking once the connection succeeds.
                if (_t == null)
                {
                    _t = new Timer(new TimerCallback(_t_cb), null, Timeout.Infinite, Timeout.Infinite);
                }

                _is_ok = _InitConnection();

                if (_is_ok)
                {
                    // Clears the stopped state 2 that an earlier Stop may have left, otherwise
                    // every tick's CompareExchange would fail and skip.
                    _is_busy = 0;

                    // First tick after one second, then every _image_player_fps milliseconds;
                    // skipped if a stop was requested while connecting.
                    if (!ExternalStopCalled())
                        _t.Change(1000, _image_player_fps);
                }
            }
        }

        /// <summary>
        /// Checks the client connection and login, then, if no remote device id is set, finds the
        /// remote device whose camera number matches the configured one. Returns true only when the
        /// whole chain succeeds. Most failure paths leave a message in _last_error, which is logged
        /// at the end.
        /// </summary>
        private bool _InitConnection()
        {
            bool _is_ok = false;

            try
            {
                _SyncObject.Enter();

                _is_ok = _client.IsConnected();

                if (_is_ok)
                {
                    // The security callback performs the login; without one the attempt counts as
                    // missing login information.
                    _is_ok = _client.ServiceMessageSecurityExceptionCallBack != null;

                    if (_is_ok)
                    {
                        ServiceResult _sr = _client.ServiceMessageSecurityExceptionCallBack(_client);

                        _is_ok = _sr.IsSuccess;

                        // Only AccessDenied, RequestFailure and RequestSuccess are handled here;
                        // any other result keeps IsSuccess as the outcome and leaves _last_error
                        // unchanged.
                        if (_sr.Result == ServiceResultType.AccessDenied)
                        {
                            _WriteToLog(
                                LoggingBase.LogActivityType.Information,
                                "Start",
                                "Login Error " + _client.IPAddress + ":" + _client.Port.ToString()
                            );

                            _last_error = "Invalid Login";
                        }
                        else if (_sr.Result == ServiceResultType.RequestFailure)
                        {
                            _WriteToLog(
                                LoggingBase.LogActivityType.Information,
                                "Start",
                                "Connection Failed " + _client.IPAddress + ":" + _client.Port.ToString()
                            );

                            _last_error = "Connection Failed";
                        }
                        else if (_sr.Result == ServiceResultType.RequestSuccess)
                        {
                            // A preset remote device id skips the lookup, so the login result
                            // alone decides success.
                            if (_RemoteDeviceID == -1)
                            {
                                DeviceMediaStream _media_stream = Device.GetSelectedMediaStream();

                                int _remote_camera_no = ((ImageGrabberType)_media_stream.CaptureType).RemoteCameraNumber;

                                if (_remote_camera_no > -1)
                                {
                                    byte[] _devices=new byte[0];
                                    // The cache key is the client's IP address and port run
                                    // together, followed by "devices". Grabbers that share a
                                    // FIFOLock and talk to the same NVR therefore load the device
                                    // list once.
                                    string _chk_key = _client.IPAddress + _client.Port.ToString() + "devices";

                                    if (!_SyncObject.SharedState.Exists(_chk_key))
                                    {
                                        ServiceResult<byte[]> _sr1 = Client.CallProcedure<byte[]>(o => o.LoadDevices());

                                        // A failed or empty reply counts as no cameras and is not
                                        // cached, so the next connection attempt asks the server
                                        // again.
                                        _is_ok = _sr1.IsSuccess && _sr1.ResultData.Length > 0;

                                        if (_is_ok)
                                        {
                                            _devices = _sr1.ResultData;

                                            _SyncObject.SharedState.Set(_chk_key, _devices);
                                        }
                                    }
                                    else
                                    {
                                        // Reads the list another grabber stored; the empty default
                                        // only applies if the entry is absent.
                                        _devices = _SyncObject.SharedState.Get<byte[]>(_chk_key, new byte[0]);

                                        _is_ok = _devices.Length > 0;
                                    }
                                    

                                    if (_is_ok)
                                    {
                                        Constants _constants = new Constants();

                                        ValriRen.Utilities.XML.Binary.Serialize _bser = new ValriRen.Utilities.XML.Binary.Serialize();

                                        // The bytes must hold a binary-serialised
                                        // List<CaptureDevice>; the direct cast throws otherwise.
                                        List<CaptureDevice> _capture_device_list = (List<CaptureDevice>)_bser.FromArray(_devices);

                                        int _device_id = -1;

                                        // Takes the first device that is ACTIVE and has the wanted
                                        // CAMERA_NUMBER. For example, when looking for camera 3
                                        // among {ID 7: inactive, camera 3} and {ID 9: active,
                                        // camera 3}, this picks 9.
                                        foreach (CaptureDevice _cap_dev in _capture_device_list)
                                        {
                                            if (
                                                _cap_dev.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false) &&
                                                _cap_dev.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1) == _remote_camera_no
                                            )
                                            {
                                                _device_id = _cap_dev.ID;

                                                break;
                                            }
                                        }

                                        if (_device_id == -1)
                                        {
                                            _is_ok = false;

                                            _last_error = "Camera #" + _remote_camera_no.ToString() + " Not Active";
                                        }
                                        else
                                        {
                                            // Stored so later reconnects skip the lookup and frame
                                            // requests target this id.
                                            _RemoteDeviceID = _device_id;

                                            _last_error = "Connected Successfully";
                                        }
                                    }
                                    else
                                    {
                                        _is_ok = false;

                                        _last_error = "No Cameras Available";
                                    }

                                    
                                }
                                else
                                {
                                    _is_ok = false;

                                    _last_error = "Camera # Missing";
                                }
                            }
                        }
                    }
                    else
                    {
                        _last_error = "Login Information Missing";

                        _is_ok = false;
                    }
                }
                else
                {
                    _last_error = "Connection Failed";

                    _is_ok = false;
                }
            }
            catch (Exception _ex)
            {
                _is_ok = false;

                _WriteToLog(
                    LoggingBase.LogActivityType.DebugData,
                    "Start",
                    "Failed to connect to NVR, " + _client.ErrorMessage + ", " + _ex.Message
                );

                _last_error = "Connection Failed";
            }
            finally
            {
                _SyncObject.Exit();
            }

            // Logged on every attempt; where a branch sets no message, _last_error may still hold
            // text from an earlier attempt.
            _WriteToLog(
                LoggingBase.LogActivityType.DebugData, 
                "Start", 
                "NVR Connection result : " + _last_error
            );

            return _is_ok;
        }

        /// <summary>
        /// Timer callback; the CompareExchange lets only one tick run at a time and none after
        /// Stop, since Stop leaves the flag at 2.
        /// </summary>
        private void _t_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                if (!ExternalStopCalled())
                {
                    try
                    {
                        _SyncObject.Enter();

                        _GrabImage();
                    }
                    finally
                    {
                        _SyncObject.Exit();
                    }

                }
                else
                {
                    // Once an external stop has been requested, the tick stops the base engine
                    // instead of grabbing.
                    base.Stop();
                }

                // Resets to 0 only if the flag is still 1, so a Stop that set 2 during the grab is
                // not undone.
                System.Threading.Interlocked.CompareExchange(ref _is_busy, 0, 1);
            }
        }

        /// <summary>
        /// Requests the frame after _last_packet_id for the remote device, or for Device.ID when
        /// none was resolved. The first argument is fixed at 1 and TransmitResolution is the
        /// second. The first image of the reply is queued.
        /// </summary>
        private void _GrabImage()
        {

            FrameData _fd = null;

            ServiceResult<FrameData> _sr = _client.CallProcedure<FrameData>(o => o.GetNextFrame(1, _TransmitResolution, (_RemoteDeviceID == -1 ? Device.ID : _RemoteDeviceID), _last_packet_id));

            if (_sr.IsSuccess)
            {
                _fd = _sr.ResultData;

                // Only a successful reply advances the packet id; after a failure the same id is
                // requested again on the next tick.
                _last_packet_id = _fd.PacketID;
            }

            // A failed call leaves a fresh FrameData, so what follows depends on its default Data
            // and VideoLoss values.
            if (_fd == null)
            {
                _fd = new FrameData();
            }


            //video loss


            if (_fd.Data.Count == 0 && _fd.VideoLoss)
            {
                // Video loss with no image gets a generated 320x240 blue picture with white "Video
                // Loss" text, and the frame size is set to match so the reported resolution reads
                // 320x240.
                _fd.Data.Add(
                    General.CreateImage(
                        new Size(320, 240),
                        System.Drawing.Color.Blue,
                        System.Drawing.Color.White,
                        "Video Loss"
                    )
                );

                _fd.Width = 320;

                _fd.Height = 240;
            }

            if (_fd.Data.Count > 0)
            {
                CapturedData _data = new CapturedData();

                // Only the first buffer in Data is used; any further buffers are not queued.
                _data.Data = new MemoryStream(_fd.Data[0]);

                _data.Properties.Set(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, _fd.Data[0].Length);

                // Resolution text is width, "x", height, so 640 and 480 give "640x480"; decoded
                // and source resolution are set to the same value because the bytes are passed on
                // as received.
                SourceResolution = _fd.Width.ToString() + "x" + _fd.Height.ToString();

                DecodedResolution = SourceResolution;

                Enqueue(_data);

                Dequeue(300);
            }
        }

        /// <summary>
        /// Sets the flag to 2 first so a waiting tick cannot start a grab, then halts the timer (-1
        /// equals Timeout.Infinite) before stopping the base engine.
        /// </summary>
        public override void Stop()
        {
            System.Threading.Interlocked.Exchange(ref _is_busy, 2);

            if (_t != null)
            {
                _t.Change(-1, -1);
            }

            base.Stop();
        }
    }
}
