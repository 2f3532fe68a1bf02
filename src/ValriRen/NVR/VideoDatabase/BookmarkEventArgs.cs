/*
 * Event data that carries one VideoBookmark to event handlers.
 */
using System;

namespace ValriRen.NVR.VideoDatabase
{
    public class BookmarkEventArgs : EventArgs
    {
        public VideoBookmark Bookmark { get; set; }

    }
}
