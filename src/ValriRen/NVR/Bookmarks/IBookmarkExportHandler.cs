using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.Bookmarks
{
    /// <summary>
    /// Declares a bookmark exporter: start it with a progress object, stop it by bookmark ID, and
    /// query whether it is busy and whether exported data exists.
    /// </summary>
    public interface IBookmarkExportHandler
    {
        Database.IORequestGroup IOGroup { get; set; }
        Adorners.BookmarkAdorner Adorner { get; set; }
        void Start(VideoBookmark bookmark, Networking.BookmarkProgress progress);
        void Stop(string bookmark_id);
        bool IsBusy();
        bool ExportedDataExists(VideoBookmark bookmark);
    }
}
