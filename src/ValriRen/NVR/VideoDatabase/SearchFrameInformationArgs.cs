/*
 * Carries what a frame search hands around: a camera number, a Networking.SearchImage, the frame's
 * position, per-minute position details and a data file name.
 */
using ValriRen.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
    public class SearchFrameInformationArgs
    {
        public int CameraNumber { get; set; }
        public Networking.SearchImage ImageData { get; set; }
        public int CurrentFramePosition { get; set; }
        public MinutePositionInformation MinutePositionInfo { get; set; }
        public string DataFilename { get; set; }

        public SearchFrameInformationArgs()
        {
            // A camera number of -1 marks that no camera has been set; both constructors start
            // with it.
            this.CameraNumber = -1;
        }

        public SearchFrameInformationArgs(Networking.SearchImage image_data)
        {
            this.CameraNumber = -1;
            this.ImageData = image_data;

        }
    }
    
}
