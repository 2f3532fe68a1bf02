/*
 * Holds the settings for one bookmark adornment: which camera and image-layout options are
 * allowed, which viewing actions are offered, the allowed time range and the default output
 * folder. The constructor sets a default for every setting, and SetAdorment applies the
 * image-layout setting to a VideoBookmark.
 */
using System;

namespace ValriRen.NVR.Bookmarks.Adorners
{
    public class BookmarkAdorner
    {
        public virtual string HandlerType { get; set; }

        public virtual bool AllowMultipleCameras { get; set; }

        public virtual bool AllowImageLayoutChange { get; set; }

        /// <summary>
        /// Indicates that this adorner should be used as the default for all bookmark formats this particular adorner handles.
        /// </summary>
        public virtual bool IsDefault { get; set; }

        public virtual bool ExportsMultipleFiles { get; set; }

        public virtual string Description { get; set; }

        public virtual bool AllowViewWithGarvoDor { get; set; }

        public virtual bool AllowViewWithDefaultPlayer { get; set; }

        public virtual bool AllowViewContainingFolder { get; set; }

        /// <summary>
        /// Together with MaximumAllowableTime this gives the allowed time range, which defaults to
        /// one second up to 3650 days.
        /// </summary>
        public virtual System.TimeSpan MinimumAllowableTime { get; set; }

        public virtual System.TimeSpan MaximumAllowableTime { get; set; }

        public virtual String DefaultOutputFolder { get; set; }

        public BookmarkAdorner()
        {
            HandlerType = "<not set>";
            AllowMultipleCameras = false;
            AllowImageLayoutChange = true;
            IsDefault = false;
            ExportsMultipleFiles = false;
            AllowViewWithGarvoDor = true;
            AllowViewWithDefaultPlayer = true;
            AllowViewContainingFolder = true;
            MinimumAllowableTime = new TimeSpan(0, 0, 1);
            // The four-argument TimeSpan constructor reads days, hours, minutes and seconds, so
            // this is 3650 whole days.
            MaximumAllowableTime = new TimeSpan(3650, 0, 0, 0);
            DefaultOutputFolder = ValriRen.NVR.Utilities.General.GetServerMyDocumentsFolder();
        }

        /// <summary>
        /// This can only turn a bookmark's custom image layout off when layout changes are
        /// disallowed; it never turns it on.
        /// </summary>
        public virtual void SetAdorment(ValriRen.NVR.VideoDatabase.VideoBookmark bookmark)
        {
            if(!AllowImageLayoutChange)
            {
                bookmark.UseCustomImageLayout = false; 
            }
        }
    }
}
