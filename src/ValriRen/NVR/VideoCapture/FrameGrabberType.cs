/*
 * Describes a capture that reads the device's selected stream URI directly, under the WEBCLIENT
 * name, with a new FrameGrabber as its engine. AssignDevice must run before GetUri, which reads
 * from that device.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.VideoCapture;
using System;
using System.Windows;

namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class FrameGrabberType : ICaptureType
    {
        public CaptureTypeName Name { get; set; }
        private CaptureDevice _capturedevice = null;

        public int FPS { get; set; }
        public string Resolution { get; set; }
        /// <summary>
        /// Both reconnect timeouts are only stored here; nothing in this class reads them.
        /// </summary>
        public int InitialReconnectTimeoutSeconds { get; set; }
        public int ReconnectTimeoutSeconds { get; set; }

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }

        public FrameGrabberType()
        {
            Name = CaptureTypeName.WEBCLIENT;
        }

        public System.Uri GetUri()
        {

            Uri uri = _capturedevice.GetSelectedMediaStream().MediaStream;
            return uri;
        }

        public ImageCaptureBase GetCaptureEngine()
        {
            ImageCaptureBase _capture_engine = new FrameGrabber();
            return _capture_engine;
        }
    }
}
