/*
 * Adorns bookmarks for quick single-camera clips. The overridden getters return fixed values while
 * the setters forward to the base class, so a value assigned through these properties is stored by
 * the base but not returned by these getters. The constructor marks this adorner as the default,
 * and SetAdorment lets the base adorn the bookmark before writing interface flags into the
 * bookmark's property bag.
 */
using System;
using System.Windows;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.Bookmarks.Adorners
{
    public class FastVideoClipBookmarkAdorner : BookmarkAdorner
    {
        public override string HandlerType
        {
            get
            {
                var handler_type = "fast clip";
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

        public override TimeSpan MinimumAllowableTime
        {
            get
            {
                // new TimeSpan(0, 1, 0) is one minute.
                var time = new TimeSpan(0, 1, 0);
                return time;
            }
            set
            {
                base.MinimumAllowableTime = value;
            }
        }

        public FastVideoClipBookmarkAdorner() :
            base()
        {
            // Sets a fixed description and marks this adorner as the default one.
            this.Description = "Fast Video Clip";
            this.IsDefault = true;

        }

        /// <summary>
        /// The base call comes first, so these Set calls follow anything the base writes. The flags
        /// allow a single camera, all three viewing options and downloading.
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
