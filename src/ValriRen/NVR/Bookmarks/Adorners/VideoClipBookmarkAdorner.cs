/*
 * Adorns bookmarks for user-customizable clips. Only HandlerType is fixed here, and the other
 * adorner properties keep their base behavior. SetAdorment calls the base first, then sets flags
 * for single-camera clips that can be viewed every listed way and downloaded.
 */
using System.Windows;
using System.Windows.Controls;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.Bookmarks.Adorners
{
    public class VideoClipBookmarkAdorner : BookmarkAdorner
    {
        /// <summary>
        /// The getter always returns the fixed string; a value assigned through the setter goes to
        /// the base property instead.
        /// </summary>
        public override string HandlerType
        {
            get
            {
                var handler_type = "customizable clip";
                return handler_type;
            }
            set
            {
                base.HandlerType = value;
            }
        }
        /// <summary>
        /// Writes the same flags as FastVideoClipBookmarkAdorner. The two classes differ in the
        /// properties they override and in the fast clip's constructor settings.
        /// </summary>
        public override void SetAdorment(VideoBookmark bookmark)
        {
            base.SetAdorment(bookmark);

            var constants = new Constants();

            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_STARTMESSAGE, constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_GETCLIP);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_CANCELMESSAGE, constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_CANCEL);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_MULTIPLE_CAMERAS, false);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_SGPLAYER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_DEFAULTPLAYER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_CONTAININGFOLDER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.CAN_BE_DOWNLOADED, true);

        }
    }
}
