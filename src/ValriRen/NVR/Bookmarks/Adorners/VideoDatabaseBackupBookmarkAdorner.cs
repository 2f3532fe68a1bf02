/*
 * Adorns bookmarks that back up the video database across several cameras. Its fixed getters allow
 * multiple cameras, forbid image layout changes and require at least fifteen minutes, and the
 * constructor marks the handler as exporting multiple files. SetAdorment writes a start label
 * instead of a get-clip label. It allows only the ALLOW_VIEW_SGPLAYER view, turning off the
 * default player, the containing folder and downloading.
 */
using System;
using System.Windows;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.Bookmarks.Adorners
{
    public class VideoDatabaseBackupBookmarkAdorner : BookmarkAdorner
    {
        public override string HandlerType
        {
            get
            {
                var handler_type = "backup";
                return handler_type;
            }
            set
            {
                base.HandlerType = value;
            }
        }

        public override bool AllowImageLayoutChange
        {
            get
            {
                var allow = false;
                return allow;
            }
            set
            {
                base.AllowImageLayoutChange = value;
            }
        }

        public override bool AllowMultipleCameras
        {
            get
            {
                var allow = true;
                return allow;
            }
            set
            {
                base.AllowMultipleCameras = value;
            }
        }

        public override TimeSpan MinimumAllowableTime
        {
            get
            {
                // new TimeSpan(0, 15, 0) is fifteen minutes, against one minute for the fast clip.
                var time = new TimeSpan(0, 15, 0);
                return time;
            }
            set
            {
                base.MinimumAllowableTime = value;
            }
        }

        public VideoDatabaseBackupBookmarkAdorner() :
            base()

        {
            // Sets the base flag directly, because this class does not override
            // ExportsMultipleFiles.
            base.ExportsMultipleFiles = true;
        }

        /// <summary>
        /// The base runs first. The ALLOW_MULTIPLE_CAMERAS flag written here agrees with the
        /// AllowMultipleCameras getter above.
        /// </summary>
        public override void SetAdorment(VideoBookmark bookmark)
        {
            base.SetAdorment(bookmark);

            var constants = new Constants();

            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_STARTMESSAGE, constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_START);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.BUTTON_ACTION_KEY_CANCELMESSAGE, constants.BOOKMARKING.INTERFACE.DISPLAYTEXT_CANCEL);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_MULTIPLE_CAMERAS, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_SGPLAYER, true);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_DEFAULTPLAYER, false);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.ALLOW_VIEW_CONTAININGFOLDER, false);
            bookmark.Properties.Set(constants.BOOKMARKING.INTERFACE.CAN_BE_DOWNLOADED, false);




        }
    }
}
