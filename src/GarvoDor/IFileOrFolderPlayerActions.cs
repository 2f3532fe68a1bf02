/*
 * Declares the bookmark, extended-data, minute-image and clip-extraction calls a file or folder
 * player offers. DatabaseFolderPlayerUIHelper implements it together with
 * IFolderPlayerUIHelperActions.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.VideoDatabase;

namespace GarvoDor
{
    /// <summary>
    /// What MainWindow asks of a file or folder player beyond IPlayerUIHelper.
    /// </summary>
    public interface IFileOrFolderPlayerActions
    {
        void ExtractClip(System.Windows.Window owner_window, VideoBookmark bookmark);
        /// <summary>
        /// Returns every extended-data entry as text.
        /// </summary>
        Dictionary<string, string> GetExtendedData();
        string GetExtendedData(string key);
        void SetExtendedData(string key, string data);
        bool GotLastMinuteImage();
        void GetMinuteImage(int cameraid, DateTime time, int position);
        LocalSearchFilePlayer.InFileBookmark GetBookmarkFromCurrentPotition();
        List<LocalSearchFilePlayer.InFileBookmark> GetBookmarks();
        /// <summary>
        /// Returns whether the list was stored.
        /// </summary>
        bool SaveBookmarks(List<LocalSearchFilePlayer.InFileBookmark> bookmarks);
    }
}
