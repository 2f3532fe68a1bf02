using System.Windows.Media.Imaging;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// A sample image of a remote NVR camera: a SampleImageDisplay that also carries the remote
    /// camera number. Listed in combo boxes by its Name.
    /// </summary>
    public class SampleImageSource : SampleImageDisplay
    {
        public int CameraNumber { get; set; }

        public SampleImageSource(BitmapSource sample_image)
        {
            SampleImage = sample_image;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
