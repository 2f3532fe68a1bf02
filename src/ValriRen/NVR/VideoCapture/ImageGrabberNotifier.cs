/*
 * Drives one camera feed from a remote NVR indirectly. Each timer tick queues a "signalimagegrab"
 * request carrying the WCF client, the target device and a connection id, then asks
 * ImageGrabFilterLoopback for any frame stored under that same id. _Start runs on a new thread,
 * loads settings from the selected ImageGrabberType stream, queues a connecting placeholder and
 * calls _InitConnection under the FIFOLock before the timer begins. The connection id from
 * _BuildConnectionId ties the grab requests, the frame lookup and the final stop message together.
 * Stop queues a request flagged stop before halting the timer.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageGrabberNotifier : ImageCaptureBase
    {

        private WCFClientHelper<IDataRequest> _client = new WCFClientHelper<IDataRequest>();
        /// <summary>
        /// 0 means idle, 1 means a tick is running, 2 means stopped; ticks run only after a 0-to-1
        /// swap.
        /// </summary>
        private int _is_busy = 0;
        private Timer _t;
        private int _last_packet_id = -1;
        private int _TransmitResolution = 0;
        private object _sync_transmit_resolution = new object();
        /// <summary>
        /// -1 until resolved; while it is -1, requests and the connection id use Device.ID instead.
        /// </summary>
        private int _RemoteDeviceID = -1;
        private FIFOLock _SyncObject = new FIFOLock();
        /// <summary>
        /// Copied into each grab request under "mode"; no other code in this class reads it.
        /// </summary>
        private int _Mode = 1;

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

        /// <summary>
        /// Source of frames looked up by connection id; while it is null, ticks still send requests
        /// but queue no images.
        /// </summary>
        public ImageGrabFilter ImageGrabFilterLoopback { get; set; }

        /// <summary>
        /// Replaceable so several grabbers share one lock and the SharedState device-list cache.
        /// </summary>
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

        /// <summary>
        /// Gets or sets the mode of transission from remote device.
        /// 0 -> Wait for signal
        /// 1 -> Contiuous
        /// </summary>
        public int Mode
        {
            get
            {
                int _m = _Mode;

                return _m;
            }
            set
            {
                _Mode = value;
            }
        }

        public WCFClientHelper<IDataRequest> Client { get; set; }

        public override bool Start()
        {

            Thread _trd = new Thread(
                new ParameterizedThreadStart(_Start)
            );

            _trd.Start();

            bool _is_ok = true;

            return _is_ok;
        }

        /// <summary>
        /// Background start-up: reads settings when no client was given, connects, and only then
        /// starts the timer.
        /// </summary>
        public void _Start(object state)
        {
            bool _is_ok = base.Start();

            // Timer period in milliseconds: 1 unless FPS is between 1 and 29, when it is
            // Math.Round(1000/FPS), so FPS 10 gives 100.
            int _image_player_fps = 1;

            //if client is null, check xml prop values which were not available at time of class init
            if (Client == null)
            {
                // All settings come from the selected stream's ImageGrabberType; any other capture
                // type makes these casts throw.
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
                            1000f/ _fps
                        )
                    );
            }

            // Without a client nothing is queued and the timer never starts.
            if (Client != null)
            {
                CapturedData _data = new CapturedData();

                _data.Data = null;

                // This null-Data item enters the queue before any request, carrying whatever
                // _UpdateConnectingMessage set on it.
                _UpdateConnectingMessage(_data);

                Enqueue(_data);

                _client = Client;

                // Created idle and reused if Start runs again.
                if (_t == null)
                {
                    _t = new Timer(new TimerCallback(_t_cb), null, Timeout.Infinite, Timeout.Infinite);
                }

                _is_ok = _InitConnection();

                if (_is_ok)
                {
                    // Clears a 2 left by an earlier Stop so ticks can run again.
                    _is_busy = 0;

                    // First tick after one second, then every _image_player_fps milliseconds,
                    // unless a stop was requested while connecting.
                    if (!ExternalStopCalled())
                        _t.Change(1000, _image_player_fps);
                }
            }
        }

        /// <summary>
        /// Checks the connection, logs in through the security callback, then looks up the remote
        /// device by camera number when no id is set. The found id is written straight into
        /// _RemoteDeviceID, so the check after the loop passes once a match is made. A successful
        /// lookup leaves _last_error unchanged.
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
                    // A missing security callback counts as missing login information.
                    _is_ok = _client.ServiceMessageSecurityExceptionCallBack != null;

                    if (_is_ok)
                    {
                        ServiceResult _sr = _client.ServiceMessageSecurityExceptionCallBack(_client);

                        _is_ok = _sr.IsSuccess;

                        // Result values other than the three handled below keep IsSuccess as the
                        // outcome and set no message.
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
                            // With a remote id already set, the lookup is skipped and the login
                            // result decides.
                            if (_RemoteDeviceID == -1)
                            {
                                DeviceMediaStream _media_stream = Device.GetSelectedMediaStream();

                                int _remote_camera_no = ((ImageGrabberType)_media_stream.CaptureType).RemoteCameraNumber;

                                if (_remote_camera_no > -1)
                                {
                                    byte[] _devices = new byte[0];
                                    // The key is the IP address and port run together plus
                                    // "devices". It is shared through the FIFOLock's SharedState
                                    // so grabbers talking to one NVR fetch the list once.
                                    string _chk_key = _client.IPAddress + _client.Port.ToString() + "devices";

                                    if (!_SyncObject.SharedState.Exists(_chk_key))
                                    {
                                        ServiceResult<byte[]> _sr1 = Client.CallProcedure<byte[]>(o => o.LoadDevices());

                                        // Failed or empty replies are not cached and count as no
                                        // cameras.
                                        _is_ok = _sr1.IsSuccess && _sr1.ResultData.Length > 0;

                                        if (_is_ok)
                                        {
                                            _devices = _sr1.ResultData;

                                            _SyncObject.SharedState.Set(_chk_key, _devices);
                                        }
                                    }
                                    else
                                    {
                                        _devices = _SyncObject.SharedState.Get<byte[]>(_chk_key, new byte[0]);

                                        _is_ok = _devices.Length > 0;
                                    }

                                    
                                    if (_is_ok)
                                    {
                                        Constants _constants = new Constants();

                                        ValriRen.Utilities.XML.Binary.Serialize _bser = new ValriRen.Utilities.XML.Binary.Serialize();

                                        // The cast requires the bytes to hold a binary-serialised
                                        // List<CaptureDevice>.
                                        List<CaptureDevice> _capture_device_list = (List<CaptureDevice>)_bser.FromArray(_devices);

                                        // The first ACTIVE device whose CAMERA_NUMBER equals the
                                        // wanted number wins. For example, camera 2 among {ID 4:
                                        // active, camera 1} and {ID 6: active, camera 2} gives 6.
                                        foreach (CaptureDevice _cap_dev in _capture_device_list)
                                        {
                                            if (
                                                _cap_dev.Properties.Get<bool>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.ACTIVE, false) &&
                                                _cap_dev.Properties.Get<int>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1) == _remote_camera_no
                                            )
                                            {
                                                _RemoteDeviceID = _cap_dev.ID;

                                                break;
                                            }
                                        }

                                        // Still -1 means no active device had that camera number.
                                        if (_RemoteDeviceID == -1)
                                        {
                                            _is_ok = false;

                                            _last_error = "Camera #" + _remote_camera_no.ToString() + " Not Active";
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
                        // _is_ok is already false here from the null check above.
                        _last_error = "Login Information Missing";
                    }

                }
                else
                {
                    // _is_ok is already false here from IsConnected.
                    _last_error = "Connection Failed";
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

            // Trace line with the outcome, the endpoint and the resolved remote id, written after
            // the lock is released.
            Debug.WriteLine("connection started : " + _is_ok.ToString() + " connection " + _client.IPAddress + ":" + _client.Port.ToString() + " " + _RemoteDeviceID);

            return _is_ok;
        }

        /// <summary>
        /// Timer callback guarded so ticks never overlap and none run after Stop sets 2; the
        /// finally resets the flag even if a step throws, but only from 1 to 0.
        /// </summary>
        private void _t_cb(object state)
        {
            if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) != 0)
                return;

            try
            {
                if (!ExternalStopCalled())
                {
                    // Each tick sends one request and then polls the filter once; the two steps
                    // are linked only by sharing the connection id.
                    _SignalGrabImage();

                    _GrabWaitingImage();
                }
                else
                {
                    // After an external stop, the tick stops the base engine instead.
                    base.Stop();
                }
            }
            finally
            {
                System.Threading.Interlocked.CompareExchange(ref _is_busy, 0, 1);
            }
        }

        /// <summary>
        /// Builds the request bag with the transmit resolution, the effective device id, the client
        /// itself, the connection id and the mode. The bag is nested under "signalimagegrab" in a
        /// CapturedData whose Data is null.
        /// </summary>
        private void _SignalGrabImage()
        {
            CapturedData _data = new CapturedData();

            BasicPropertyBag _bag = new BasicPropertyBag();

            _bag.Set("transmitresolution", _TransmitResolution);

            _bag.Set("remotedeviceid", (_RemoteDeviceID == -1 ? Device.ID : _RemoteDeviceID));

            _bag.Set("connection", _client);

            _bag.Set("connectionid", _BuildConnectionId());

            _bag.Set("mode", _Mode);

            _data.Properties.Set("signalimagegrab", _bag);

            // Resolution is blanked for request items, which carry no image.
            SourceResolution = string.Empty;

            DecodedResolution = SourceResolution;

            Enqueue(_data);

            Dequeue(100);
        }

        /// <summary>
        /// Concatenates IP address, port and device id with no separators, so port 9000 and device
        /// 12 end the id with "900012". With -1 the local Device.ID is used, matching the id sent
        /// in requests.
        /// </summary>
        private string _BuildConnectionId()
        {
            string _ret_val = _client.IPAddress + _client.Port.ToString() + (_RemoteDeviceID == -1 ? Device.ID : _RemoteDeviceID);

            return _ret_val;
        }

        /// <summary>
        /// Needs the filter. When GetImageData returns true, only the first buffer of the returned
        /// FrameData is queued, with its byte length as FRAMESIZE and width, "x", height as the
        /// resolution.
        /// </summary>
        private void _GrabWaitingImage()
        {
            if (ImageGrabFilterLoopback != null)
            {
                FrameData _fd = null;

                if (ImageGrabFilterLoopback.GetImageData(_BuildConnectionId(), out _fd))
                {
                    //add it to the queue
                    CapturedData _data = new CapturedData();

                    _data.Data = new MemoryStream(_fd.Data[0]);

                    _data.Properties.Set(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FRAMESIZE, _fd.Data[0].Length);

                    SourceResolution = _fd.Width.ToString() + "x" + _fd.Height.ToString();

                    DecodedResolution = SourceResolution;

                    Enqueue(_data);

                    Dequeue(300);
                }
            }
            
        }

        /// <summary>
        /// Sets the flag to 2 first so no further tick starts. It then queues a "signalimagegrab"
        /// bag flagged stop, carrying the same connection id, device id and client as the grab
        /// requests. Finally it halts the timer (-1 is Timeout.Infinite) and the base engine.
        /// </summary>
        public override void Stop()
        {
            System.Threading.Interlocked.Exchange(ref _is_busy, 2);

            CapturedData _data = new CapturedData();

            BasicPropertyBag _bag = new BasicPropertyBag();

            _bag.Set("connectionid", _BuildConnectionId());

            _bag.Set("stop", true);

            _bag.Set("remotedeviceid", (_RemoteDeviceID == -1 ? Device.ID : _RemoteDeviceID));

            _bag.Set("connection", _client);

            _data.Properties.Set("signalimagegrab", _bag);

            SourceResolution = string.Empty;

            DecodedResolution = SourceResolution;

            Enqueue(_data);

            if (_t != null)
            {
                _t.Change(-1, -1);
            }

            base.Stop();
        }
    }
}
