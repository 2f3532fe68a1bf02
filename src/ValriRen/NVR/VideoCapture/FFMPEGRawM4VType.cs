/*
 * Describes a capture where MPEG-4 video is written into ffmpeg's standard input and images come
 * back on its standard output, with a new StreamCaptureRawM4V as the engine. The command line
 * depends only on FPS, which defaults to 2.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.VideoCapture;
using System;
using System.Windows;


namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class FFMPEGRawM4VType : ICaptureType
    {
        public CaptureTypeName Name { get; set; }
        private CaptureDevice _capturedevice = null;

        public int FPS { get; set; }
        public string Resolution { get; set; }

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }


        public FFMPEGRawM4VType()
        {
            Name = CaptureTypeName.FFMPEG;
            FPS = 2;

        }

        public string GetCommandLine()
        {
            // With FPS 2 the same rate is set on both sides: "-r 2" before the piped input and "-r
            // 2" again for the output.
            string line = " -r " + FPS.ToString() + " -vcodec mpeg4 -i pipe: -qmin 1 -qmax 1 -r " + FPS.ToString() + " -f image2pipe -";
            return line;
        }

        public ImageCaptureBase GetCaptureEngine()
        {
            ImageCaptureBase _capture_engine = new StreamCaptureRawM4V();
            return _capture_engine;
        }
    }
}
