/*
 * Holds a frame count and a current position within one minute.
 */
namespace ValriRen.NVR.VideoDatabase
{
    public class MinutePositionInformation
    {
        public int TotalFrames { get; set; }
        public int CurrentPosition { get; set; }
    }
}
