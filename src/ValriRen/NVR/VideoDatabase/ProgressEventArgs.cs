/*
 * One progress report: a message, a percentage, and a count out of a total.
 */
using System;

namespace ValriRen.NVR.Utilities
{
    public class ProgressEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int Percentage { get; set; }
        public int Count { get; set; }
        public int Total { get; set; }
    }
}
