using System;
using System.Drawing;
using System.IO;
using ImageCaptioning = ValriRen.Utilities.UI.Graphics.ImageCaptioning;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// How exported frames are laid out: which caption items show, their look, the frame size
    /// (0x0 keeps the source size) and the JPEG quality. Stored binary-serialized in a bookmark.
    /// </summary>
    [Serializable]
    public class ImageLayoutParameters
    {
        public bool ShowCameraName { get; set; }
        public bool ShowCameraNumber { get; set; }
        public bool ShowDateTime { get; set; }
        public bool ShowNotes { get; set; }
        public bool ShowSiteName { get; set; }
        public bool Overlay { get; set; }
        public Size FrameResolution { get; set; }
        public int ImageQuality { get; set; }
        public ImageCaptioning.Parameters Caption { get; set; }

        public ImageLayoutParameters()
        {
            ShowCameraName = true;
            ShowCameraNumber = true;
            ShowDateTime = true;
            ShowNotes = true;
            ShowSiteName = true;
            Overlay = true;
            FrameResolution = new Size(0, 0);
            ImageQuality = 100;
            Caption = new ImageCaptioning.Parameters();
        }

        /// <summary>
        /// Resizes the JPEG in image_data to FrameResolution (when set), writes the captions over
        /// it or in a box beside it, and encodes it again at ImageQuality.
        /// </summary>
        public void ApplyToImage(ref byte[] image_data, string[] captions)
        {
            ValriRen.Utilities.UI.Graphics graphics = new ValriRen.Utilities.UI.Graphics();
            using (MemoryStream ms = new MemoryStream(image_data))
            using (Bitmap source = new Bitmap(ms))
            {
                Bitmap image = source;
                if (FrameResolution.Width > 0 && FrameResolution.Height > 0)
                {
                    image = graphics.ResizeImage(source, FrameResolution);
                }
                ImageCaptioning ic = new ImageCaptioning();
                ic.CaptionParameters = Caption;
                if (Overlay)
                {
                    ic.CaptionOverlay(image, captions);
                }
                else
                {
                    Bitmap appended = ic.CaptionAppend(image, captions);
                    if (!ReferenceEquals(image, source))
                    {
                        image.Dispose();
                    }
                    image = appended;
                }
                image_data = graphics.BitmapToJpegToBuffer(image, ImageQuality);
                if (!ReferenceEquals(image, source))
                {
                    image.Dispose();
                }
            }
        }
    }
}
