/*
 * Same as its base capture type, except the engine it creates is an ImageGrabberNotifier.
 */
using ValriRen.NVR.DeviceDiscovery;
using System;

namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class ImageGrabNotifierType : ImageGrabberType
    {
        public override ImageCaptureBase GetCaptureEngine()
        {
            return new ImageGrabberNotifier();
        }
    }
}
