/*
 * Produces a virtual channel that carries no image bytes: on a timer it queues items whose
 * "virtual" property holds a command dictionary parsed from the stream's URI. _Start, run on a new
 * thread, checks that the selected stream is a VirtualCaptureType, queues a waiting placeholder
 * and starts the timer.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Utilities;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class VirtualCapture : ImageCaptureBase
    {
        private Constants _constants = new Constants();
        private Timer _t;
        /// <summary>
        /// Makes the first tick after start carry the VIRTUAL_CAMERA_RESTART marker.
        /// </summary>
        private bool _restart = false;

        public override bool Start()
        {

            Thread _trd = new Thread(
                new ParameterizedThreadStart(_Start)
            );

            _trd.Start();

            return true;
        }

        private void _Start(object state)
        {
            base.Start();

            bool _valid_type = false;

            DeviceMediaStream _media_stream = Device.GetSelectedMediaStream();

            _valid_type = _media_stream != null;

            if (_valid_type)
                _valid_type = _media_stream.CaptureType is VirtualCaptureType;

            if (_valid_type)
            {
                CapturedData _data = new CapturedData();

                _data.Data = null;

                _data.Properties.Set("connecting", "Virtual Channel" + Environment.NewLine + "Waiting For Source");

                Enqueue(_data);

                double _fps_double = Convert.ToDouble(((VirtualCaptureType)_media_stream.CaptureType).FPS);

                DecodedResolution = ((VirtualCaptureType)_media_stream.CaptureType).Resolution;

                // Period in milliseconds: FPS 25 gives 40, and FPS 30 gives 1000/30 rounded to 33.
                // FPS 0 gives infinity, which Convert.ToInt32 rejects with an OverflowException.
                int _fps = Convert.ToInt32(1000 / _fps_double);

                _restart = true;

                // The parsed dictionary is the timer state, so each tick reuses and updates the
                // same instance.
                _t = new Timer(new TimerCallback(_t_cb), ((VirtualCaptureType)_media_stream.CaptureType).ParseCommandUri(), _fps, _fps);
            }
        }

        private void _t_cb(object state)
        {
            // Writes the current decoded resolution into that shared dictionary on each tick when
            // one is set.
            if (!string.IsNullOrEmpty(DecodedResolution))
                ((Dictionary<string, string>)state)[_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.RESOLUTION_VIRTUAL_DECODED] = DecodedResolution;
            
            CapturedData _data = new CapturedData();

            _data.Data = null;

            _data.Properties.Set("virtual", (Dictionary<string, string>)state);

            if (_restart)
            {
                _data.Properties.Set(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIRTUAL_CAMERA_RESTART, string.Empty);

                _restart = false;
            }

            Enqueue(_data);
        }

        public override void Stop()
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), "StreamCapture::Stop() Called");

            if (this.IsRunning())
            {
                _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), "Stopping Timer");

                // Copied to a local so the null check and Change act on the same timer.
                Timer _timer = _t;

                if (_timer != null)
                    _timer.Change(-1, -1);
            }
            else
            {
                _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), "Engine was not running.");
            }

            base.Stop();
        }
    }
}
