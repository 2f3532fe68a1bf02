/*
 * Holds the state for one exchange with an ffmpeg process: the three pipe streams, two auto-reset
 * events for signalling binary and error output, the bytes and text received, a result flag and a
 * frame counter. The constructor gives every member except the streams a non-null default, so
 * readers need no null checks before first use.
 */
using System.Threading;
using System.Windows;
using ValriRen.Utilities;


namespace ValriRen.NVR.FFMPEG
{
    public class FFMPEGAutoResetData
    {
        public string                                       DataString { get; set; }
        public bool                                         DataResult { get; set; }
        public byte[]                                       Data { get; set; }
        public System.Threading.AutoResetEvent              BinaryAutoReset { get; set; }
        public System.Threading.AutoResetEvent              ErrorAutoReset { get; set; }
        public int                                          FrameCount { get; set; }
        public System.IO.BinaryWriter                       BinaryInputStream { get; set; }
        public System.IO.BinaryReader                       BinaryOutputStream { get; set; }
        public System.IO.StreamReader                       ErrorOutputStream { get; set; }
        public string                                       FFMPEGFileName { get; set; }

        public FFMPEGAutoResetData()
        {
            _AutoResetData(string.Empty);
        }
        private void _AutoResetData(string ffmpeg_filename)
        {
            FFMPEGFileName = ffmpeg_filename;
            DataString = string.Empty;
            DataResult = false;
            Data = new byte[] { };
            // Both events start unsignalled, so the first WaitOne on either blocks until some code
            // calls Set; after releasing one waiter each returns to unsignalled by itself.
            BinaryAutoReset = new System.Threading.AutoResetEvent(false);
            ErrorAutoReset = new System.Threading.AutoResetEvent(false);

            FrameCount = 1; //for counting received frames
        }
    }
}
