/*
 * Serializable capture-type settings for a remote image-grabbing source. It holds frame rate,
 * resolution, reconnect timeouts and remote device and camera numbers, keeps the device passed to
 * AssignDevice, and produces an ImageGrabber engine. AssignDevice must be called before GetUri,
 * which reads the device's selected media stream URI.
 */
using System;
using ValriRen.NVR.Networking;
using ValriRen.WCF.Utilities;
using System.ServiceModel;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class ImageGrabberType : ICaptureType
    {
        CaptureDevice _capturedevice;

        public CaptureTypeName Name { get; set; }
        public int FPS { get; set; }
        public string Resolution { get; set; }
        public int InitialReconnectTimeoutSeconds { get; set; }
        public int ReconnectTimeoutSeconds { get; set; }
        public int TransmitResolution { get; set; }
        public int RemoteDeviceID { get; set; }
        public int RemoteCameraNumber { get; set; }
        /// <summary>
        /// The client is left out of serialization, so it is null after deserializing and has to be
        /// set again.
        /// </summary>
        [NonSerialized]
        public WCFClientHelper<IDataRequest> Client = null;

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }

        public ImageGrabberType()
        {
            Name = CaptureTypeName.REMOTE;
            InitialReconnectTimeoutSeconds = 25;
            ReconnectTimeoutSeconds = 20;
            TransmitResolution = 9;
            RemoteDeviceID = -1;
            RemoteCameraNumber = -1;
            FPS = 5;
        }

        //here is where the selected media stream is obtained
        public Uri GetUri()
        {
            Uri u = _capturedevice.GetSelectedMediaStream().MediaStream;
            return u;
        }

        /// <summary>
        /// Virtual so that subclasses can change the engine while keeping all of these settings.
        /// </summary>
        public virtual ImageCaptureBase GetCaptureEngine()
        {
            ImageCaptureBase ref_ = new ImageGrabber();
            return ref_;
        }
    }
}
