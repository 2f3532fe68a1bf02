namespace ValriRen.Utilities.File
{
    using System;

    /// <summary>
    /// Event arguments detailing progress of copy
    /// </summary>
    public class CopyProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Percentage complete
        /// </summary>
        public int Percentage { get; set; }

        /// <summary>
        /// File size in bytes
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Bytes copied
        /// </summary>
        public long BytesCopied { get; set; }

        /// <summary>
        /// Buffer that has been read
        /// </summary>
        public byte[] Buffer { get; set; }

        /// <summary>
        /// Boolean indicating whether to cancel the operation
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Cancel starts false; a progress handler sets it to true to ask the copy to stop.
        /// </summary>
        public CopyProgressEventArgs()
        {
            this.Cancel = false;
        }
    }
}
