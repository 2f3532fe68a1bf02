/*
 * Plain data holder that pairs a sample bitmap with its ID, name, description and selection flags,
 * with no behaviour of its own.
 */
using System.Windows.Media.Imaging;
using ValriRen.Utilities.UI;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public class SampleImageDisplay
    {
        public int ID { get; set; }
        public BitmapSource SampleImage { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public bool MultiSelect { get; set; }
    }
}
