/*
 * Packet-grabber capture type whose engine is an ImageGrabberNotifier in SingleFrame H264 output
 * mode instead of a PacketGrabber.
 */
namespace ValriRen.NVR.VideoCapture
{
    public class PacketGrabNotifierType : PacketGrabberType
    {
        public override ImageCaptureBase GetCaptureEngine()
        {
            ImageCaptureBase ref_ = new ImageGrabberNotifier();
           ((ImageGrabberNotifier)ref_).Mode = ValriRen.NVR.FFMPEG.FFMPEGParser.H264InternalOutput.SingleFrame;
            return ref_;
        }
    }
}
