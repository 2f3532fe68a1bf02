/*
 * Carries one image as event data: a key, the image bytes, the time it was received and a property
 * bag of flags. Its methods classify the image by reading that bag: video loss, connection status
 * markers, highlighted motion, a virtual channel and its source id, the resolution, and whether it
 * should be processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoCapture
{
    public class ImageData : EventArgs
    {
        public int ImageKey { get; set; }
        public MemoryStream Data { get; set; }
        public DateTime TimeReceived { get; set; }
        public BasicPropertyBag Properties { get; set; }
        private Constants _constants = new Constants();

        public ImageData()
        {
            // -1 marks an image that has no key assigned yet.
            ImageKey = -1;
            Properties = new BasicPropertyBag();
        }

        /// <summary>
        /// Checks six markers in turn and stops at the first one present. The image counts as
        /// captured only when none is: no video-loss flag, a connectionstate that is neither the
        /// video-loss constant nor "disconnected", and no "connecting", "disconnected" or
        /// "highlightedmotion" entry.
        /// </summary>
        public bool IsCapturedImage()
        {
            bool capturedimage = false;
            capturedimage = Properties.Get<bool>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS, false);
            if (!capturedimage)
            {
                // The video-loss constant is used both as a property name and as a possible
                // connectionstate value.
                capturedimage = Properties.Get<string>("connectionstate", string.Empty) == _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS;
            }
            if (!capturedimage)
            {
                capturedimage = Properties.Get<string>("connectionstate", string.Empty) == "disconnected";
            }
            if (!capturedimage)
            {
                capturedimage = Properties.Exists("connecting");
            }

            if (!capturedimage)
            {
                capturedimage = Properties.Exists("disconnected");
            }

            if (!capturedimage)
            {
                capturedimage = Properties.Exists("highlightedmotion");
            }

            return !capturedimage;
        }

        public bool IsVideoLoss()
        {
            bool videoloss = Properties.Get<bool>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS, false) || Properties.Get<string>("connectionstate", string.Empty) == _constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.VIDEOLOSS;

            return videoloss;
        }

        public bool IsHighlightedMotionImage()
        {
            bool highlightedmotionimage = Properties.Exists("highlightedmotion");
            return highlightedmotionimage;
        }

        public bool IsVirtualChannel()
        {
            bool virtualchannel = Properties.Exists("virtual");
            return virtualchannel;
        }

        /// <summary>
        /// Returns a value only when "virtual" holds a map whose "id" parses as an integer: {"id":
        /// "7"} gives 7, while a missing, empty or non-numeric id gives null.
        /// </summary>
        public Nullable<int> GetVirtualSourceID()
        {
            Nullable<int> sourceid = null;
            if (IsVirtualChannel())
            {
                Dictionary<string, string> vmap = Properties.Get<Dictionary<string, string>>("virtual", new Dictionary<string, string>());
                if (vmap.ContainsKey("id") && !string.IsNullOrEmpty(vmap["id"]))
                {
                    int id = 0;
                    if (int.TryParse(vmap["id"], out id))
                    {
                        sourceid = id;
                    }
                }
            }
            return sourceid;

        }

        public Size GetResolution()
        {
            // The decoded resolution wins; the source resolution is read only when the decoded one
            // is blank.
            string res = Properties.Get<string>("resolution_decoded", string.Empty);
            if (string.IsNullOrWhiteSpace(res))
            {
                res = Properties.Get<string>("resolution_source", string.Empty);
            }
            Size fsize;
            // The returned Size is whatever TryParseResolution put in its out parameter, whether
            // or not parsing succeeded.
            bool success = General.TryParseResolution(res, out fsize);
            return fsize;
        }

        public bool ProcessImage()
        {
            // A missing "execute" entry counts as true, so an image is processed unless the flag
            // is set to false.
            bool process = Properties.Get<bool>("execute", true);
            return process;
        }

    }
}
