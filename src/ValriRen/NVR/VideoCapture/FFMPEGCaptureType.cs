/*
 * Keeps ffmpeg input and output options as two key/value maps and turns them into an argument
 * string for the assigned device. The command reads the device's selected stream and writes images
 * to standard output. AssignDevice must run before GetCommandLine or BuildInputCommand, because
 * both read the selected media stream from that device. FPS has no field of its own and is kept in
 * the output map under "r". GetCaptureEngine hands out a new StreamCapture on each call.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.VideoCapture;
using System;
using System.Collections.Generic;
using System.Windows;

namespace ValriRen.NVR.VideoCapture
{
    [Serializable]
    public class FFMPEGCaptureType : ICaptureType
    {
        public CaptureTypeName Name { get; set; }
        private CaptureDevice _capturedevice = null;
        public Dictionary<string, string> InputModifier { get; set; }
        public Dictionary<string, string> OutputModifier { get; set; }

        /// <summary>
        /// Returns 0 when no "r" option is set; a non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        public int FPS
        {
            get
            {
                int fps = 0;
                if (OutputModifier.ContainsKey("r"))
                    fps = Convert.ToInt32(OutputModifier["r"]);

                return fps;
            }
            set
            {
                OutputModifier["r"] = value.ToString();
            }
        }

        private string _resolution = string.Empty;
        public string Resolution
        {
            get
            {
                return _resolution;
            }
            set
            {
                _resolution = value;
            }
        }

        public FFMPEGCaptureType()
        {
            Name = CaptureTypeName.FFMPEG;
            InputModifier = new Dictionary<string, string>();
            OutputModifier = new Dictionary<string, string>();
        }

        public void AssignDevice(CaptureDevice capturedevice)
        {
            _capturedevice = capturedevice;
        }

        /// <summary>
        /// This changes OutputModifier in place. It adds "an", "f" and "vsync" and adds "q:v" if
        /// missing. "output2" stays, so every call (each reconnect) uses it.
        /// </summary>
        public string GetCommandLine()
        {
            string command = string.Empty;

            DeviceMediaStream devicemediastream = _capturedevice.GetSelectedMediaStream();
            if (devicemediastream.Scheme == DeviceScheme.RTSP)
            {
            }

            // An empty value still yields the flag, written as "-an" followed by a space.
            OutputModifier["an"] = string.Empty;

            if (!OutputModifier.ContainsKey("q:v"))
                OutputModifier["q:v"] = "0";

            OutputModifier["f"] = "image2pipe";
            OutputModifier["vsync"] = "2";

            // Input options and the -i source come first, then the raw output2 text, then the
            // other output options, so the output options follow -i and apply to the output side.
            command = BuildInputCommand(command);

            if (OutputModifier.ContainsKey("output2"))
            {
                if (!string.IsNullOrEmpty(command))
                    command += " " + OutputModifier["output2"];
            }

            foreach (KeyValuePair<string, string> pair in OutputModifier)
            {
                // "output2" went in above as raw text.
                if (pair.Key == "output2")
                    continue;

                if (!string.IsNullOrEmpty(command))
                {
                    command += " ";
                }
                command += "-" + pair.Key + " " + pair.Value;
            }

            // The final "-" makes ffmpeg write to standard output, where the image2pipe images are
            // read.
            command += " -";

            return command;
        }


        #region Setup Command Line
        /// <summary>
        /// Appends each input option as "-key value", adding a space only when text is already
        /// present, then the quoted source. With InputModifier {rtsp_transport: tcp} and no prefix
        /// the result is -rtsp_transport tcp -i "&lt;stream text&gt;". With no input options the
        /// result starts with a space.
        /// </summary>
        public string BuildInputCommand(string command = "")
        {
            foreach (KeyValuePair<string, string> pair in InputModifier)
            {
                if (!string.IsNullOrEmpty(command))
                {
                    command += " ";
                }
                command += "-" + pair.Key + " " + pair.Value;
            }

            // The stream's string form is the source, and any double quote in it becomes %22 so it
            // cannot end the quoted argument early.
            command += " -i \"" + Convert.ToString(_capturedevice.GetSelectedMediaStream()).Replace("\"", "%22") + "\"";

            return command;
        }
        #endregion

        public ImageCaptureBase GetCaptureEngine()
        {
            ImageCaptureBase _capture_engine = new StreamCapture();
            return _capture_engine;
        }

    }
}
