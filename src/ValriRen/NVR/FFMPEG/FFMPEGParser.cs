namespace ValriRen.NVR.FFMPEG
{
    public static class FFMPEGParser
    {
        /// <summary>
        /// Transmission modes of a remote H.264 source (ImageGrabberNotifier.Mode).
        /// </summary>
        public static class H264InternalOutput
        {
            /// <summary>
            /// Waits for a signal and takes one frame at a time.
            /// </summary>
            public const int SingleFrame = 0;
        }
    }
}
