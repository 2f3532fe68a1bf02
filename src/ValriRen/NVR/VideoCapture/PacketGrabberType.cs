/*
 * Serializable capture-type settings for a remote packet source. It stores the name, frame rate
 * and resolution, keeps the device passed to AssignDevice, and builds a PacketGrabber engine.
 * GetUri reads the device's selected media stream, so AssignDevice must run first.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.FFMPEG;
using System;

namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class PacketGrabberType : ICaptureType
    {
        
        CaptureDevice _capturedevice;

        public CaptureTypeName Name { get; set; }
        public int FPS { get; set; }
        public string Resolution { get; set; }
        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }

        public PacketGrabberType()
        {
            Name = CaptureTypeName.REMOTE;
        }

        //here is where the selected media stream is obtained
        public Uri GetUri()
        {
            Uri u = _capturedevice.GetSelectedMediaStream().MediaStream;
            return u;
        }

        /// <summary>
        /// Virtual so that subclasses can return another engine.
        /// </summary>
        public virtual ImageCaptureBase GetCaptureEngine()
        {
            ImageCaptureBase ref_ = new PacketGrabber();
            return ref_;
        }
    }
}
