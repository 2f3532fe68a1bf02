/*
 * Describes one stream of a capture device: its URL, scheme, encoding and optional resolution,
 * plus a short ID. CaptureType picks the capture implementation from Scheme the first time it is
 * read and keeps it, so Scheme should be set before that first read. ParseScheme turns a scheme
 * name into a DeviceScheme value without changing the object.
 */
using ValriRen.NVR.VideoCapture;
using System;
using System.Drawing;
using System.Text;

namespace ValriRen.NVR.DeviceDiscovery
{
    [Serializable()]
    public class DeviceMediaStream
    {
        public DeviceMediaStream()
        {
            // The first five hex digits of a new GUID string, so IDs are short and random rather
            // than unique by construction.
            ID = System.Guid.NewGuid().ToString().Substring(0,5);
            Scheme = DeviceScheme.Unknown;
            Encoding = string.Empty;
            Resolution = null;

        }

        /// <summary>
        /// ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Scheme
        /// </summary>
        public DeviceScheme Scheme { get; set; }
        /// <summary>
        /// URL
        /// </summary>
        public Uri MediaStream { get; set; }
        /// <summary>
        /// (Mpeg4 or H264)
        /// </summary>
        public string Encoding { get; set; }
        /// <summary>
        /// RESOLUTION (WxH)
        /// </summary>
        public Size? Resolution { get; set; }
       
        ICaptureType _CaptureType;
        /// <summary>
        /// ICaptureWriter
        /// </summary>
        public ICaptureType CaptureType
        {
            get {
                // Created from Scheme on the first read and cached; changing Scheme afterwards
                // does not replace it. RTSP and HTTP both use FFMPEGCaptureType, and Unknown
                // leaves it null, so every later read retries the choice.
                if (_CaptureType == null)
                {
                    switch (Scheme)
                    {
                        case DeviceScheme.RTSP:
                            _CaptureType = new FFMPEGCaptureType();
                            break;
                        case DeviceScheme.HTTP:
                            _CaptureType = new FFMPEGCaptureType();
                            break;
                        case DeviceScheme.SNAPSHOT:
                            _CaptureType = new FrameGrabberType();
                            break;
                        case DeviceScheme.VIRTUAL:
                            _CaptureType = new VirtualCaptureType();
                            break;
                        case DeviceScheme.NVR:
                            _CaptureType = new ImageGrabberType();
                            break;
                    }
                }
                return _CaptureType;
            }
            // Assigning a value overrides the scheme-based choice; assigning null brings the lazy
            // choice back on the next read.
            set { _CaptureType = value; }
        }

        /// <summary>
        /// Display string of URL
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Requires MediaStream to be set; when it is null, this call throws.
            return MediaStream.ToString();
        }

        /// <summary>
        /// Compares the trimmed, lower-cased name, so " RTSP " gives RTSP; null, whitespace or an
        /// unknown name gives Unknown.
        /// </summary>
        public DeviceScheme ParseScheme(string scheme) {
            DeviceScheme result = DeviceScheme.Unknown;

            if (!string.IsNullOrWhiteSpace(scheme))
            {
                if (scheme.Trim().ToLower() == "rtsp") {
                    result = DeviceScheme.RTSP;
                }
                if (scheme.Trim().ToLower() == "http")
                {
                    result = DeviceScheme.HTTP;
                }
                if (scheme.Trim().ToLower() == "virtual")
                {
                    result = DeviceScheme.VIRTUAL;
                }
                if (scheme.Trim().ToLower() == "nvr")
                {
                    result = DeviceScheme.NVR;
                }
                if (scheme.Trim().ToLower() == "snapshot")
                {
                    result = DeviceScheme.SNAPSHOT;
                }
            }

            return result;
        }
    }
}
