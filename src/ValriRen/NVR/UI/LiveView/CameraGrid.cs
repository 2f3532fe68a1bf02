using System;

namespace ValriRen.NVR.UI.LiveView
{
    public class CameraGrid
    {
        // Zero-based camera and grid position of the selected image.
        public class ImageSelectedEventArgs : EventArgs
        {
            public int Camera { get; set; }
            public int Position { get; set; }
            public string CameraName { get; set; }
        }
    }
}
