/*
 * Serializable capture-type settings for a virtual source whose selected media stream URI holds a
 * command. ParseCommandUri reads the assigned device's stream URI, and ParseCropCommand turns it
 * into key/value pairs. GetCaptureEngine makes a VirtualCapture engine. The defaults are the
 * VIRTUAL type name and 30 FPS.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.FFMPEG;
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class VirtualCaptureType : ICaptureType
    {
        CaptureDevice _capturedevice;

        //Parameters
        public CaptureTypeName Name { get; set; }

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }

        public int FPS
        {
            get; set;
        }

        public string Resolution
        {
            get { return _resolution; }
            set { _resolution = value; }
        }
        string _resolution = string.Empty;

        public VirtualCaptureType() : base()
        {
            Name = CaptureTypeName.VIRTUAL;
            FPS = 30;
        }

        //here is where the selected media stream is obtained
        public Dictionary<string,string> ParseCommandUri()
        {
            Dictionary<string, string> q_data = new Dictionary<string, string>();
            Uri u = null;
            // With no device or no selected stream, u stays null and the result is an empty
            // dictionary.
            if (_capturedevice != null) { if (_capturedevice.GetSelectedMediaStream() != null) { u = _capturedevice.GetSelectedMediaStream().MediaStream; } }

            q_data = ParseCropCommand(u);
            return q_data;
        }

        public static Dictionary<string,string> ParseCropCommand(Uri command)
        {
            Dictionary<string, string> q_data = new Dictionary<string, string>();
            if (command != null && command.Scheme.ToUpper() == CaptureTypeName.VIRTUAL.ToString())
            {
                q_data["id"] = command.Host;
                
                string query = command.Query.Replace("?", string.Empty);
                string[] q = query.Split('&');
                for (int i = 0; i < q.Length; i++)
                {
                    string[] parts = q[i].Split('=');
                    if (parts.Length != 0)
                        q_data[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
                }
            }

            return q_data;
        }

        public ImageCaptureBase GetCaptureEngine()
        {
            ImageCaptureBase ref_ = new VirtualCapture();
            return ref_;
        }
    }
}
