/*
 * Pairs a frame's bytes with a property bag; the bag starts empty, while Data stays null until
 * assigned.
 */
using ValriRen.NVR.Utilities;
using System.IO;

namespace ValriRen.NVR.VideoCapture
{
    public class CapturedData
    {
        public MemoryStream Data { get; set; }

        public BasicPropertyBag Properties { get; set; }

        public CapturedData()
        {
            Properties = new BasicPropertyBag();
        }
    }
}
