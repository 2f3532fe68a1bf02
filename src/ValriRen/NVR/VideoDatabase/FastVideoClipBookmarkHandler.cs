using System;

using StringManipulation = ValriRen.Utilities.StringManipulation;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// This class is used to backup videos from the database, creating a clip for a given segment. NO RE-ENCODING. Will be extremely fast
    /// </summary>
    public class FastVideoClipBookmarkHandler : LoggingBase, Bookmarks.IBookmarkExportHandler
    {
        /// <summary>
        /// Object used to locate the correct instance of the database manager
        /// </summary>
        public Database.IORequestGroup IOGroup { get; set; }

        /// <summary>
        /// The VideoBookmark
        /// </summary>
        VideoBookmark _bookmark = null;

        /// <summary>
        /// The progress object that has been sent by the client
        /// </summary>
        Networking.BookmarkProgress _progress = null;

        /// <summary>
        /// Returns true if the backup is currently running, false otherwise
        /// </summary>
        bool _busy = false;

        /// <summary>
        /// Used to cancel the exporting.
        /// </summary>
        bool _cancel = false;

        /// <summary>
        /// Adorner class, used to get additional object information
        /// </summary>
        public Bookmarks.Adorners.BookmarkAdorner Adorner { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FastVideoClipBookmarkHandler()
        {
            Adorner = new Bookmarks.Adorners.FastVideoClipBookmarkAdorner();
        }

        /// <summary>
        /// Starts the bookmark 
        /// </summary>
        /// <param name="bookmark">VideoBookmark</param>
        public void Start(VideoBookmark bookmark, Networking.BookmarkProgress progress)
        {
            if (IOGroup != null)
            {
                // Handler types are compared without regard to case. A bookmark meant for another
                // handler is ignored, with no status message and no log entry.
                if (bookmark.GetHandlerType().ToLower() == this.Adorner.HandlerType.ToLower())
                {
                    if (!_busy)
                    {
                        _bookmark = bookmark;
                        _progress = progress;
                        _busy = true;
                        _progress.IsCompleted = false;
                        _progress.IsBusy = true;
                        // get additional info
                        if (_bookmark.GetImageLayoutParameters() == null)
                        {
                            //create it
                            _bookmark.SetImageLayoutParameters(new Utilities.ImageLayoutParameters());
                        }

                        // The output path has to be settled before the extractor starts, because
                        // the completion handler reads the finished file's size from
                        // OutputFilename.
                        _GetOutputFilename(_bookmark);

                        // Clears any Stop request left over from an earlier job, so it cannot
                        // cancel this one.
                        _cancel = false;
                        var extractor = new VideoDatabaseFastClipExtractor(bookmark.ID, IOGroup);
                        // Subscribe before Start so that no progress event is missed, even if the
                        // extractor reports during Start.
                        extractor.VideoDatabaseFastClipExtractorProgress += extractor_VideoDatabaseFastClipExtractorProgress;
                        extractor.Start(bookmark);

                    }
                    else
                    {
                        progress.StatusMessage = "Another bookmark is in progress";
                        _WriteToLog(LogActivityType.Error, "Attempt to start a job while another has not completed.");
                    }
                }
            }
            else
            {

                _WriteToLog(LogActivityType.Error, "Database.IORequestGroup is null.");
            }

        }

        /// <summary>
        /// Progress from the video database clip extractor
        /// </summary>
        /// <param name="sender"> VideoDatabaseFastClipExtractor</param>
        /// <param name="e">Extraction progress args</param>
        void extractor_VideoDatabaseFastClipExtractorProgress(object sender, VideoDatabaseBackup.DatabaseBackupProgressEventArgs e)
        {
            if (_progress != null)
            {
                
                    _progress.Progress = e.Progress;
                    _progress.StatusMessage = e.Message;

                    // Busy flags are only cleared on a completed event. IsCompleted is set only on
                    // success, so a failed job ends with IsCompleted false and IsBusy false.
                    if (e.Completed)
                    {
                        //each clip is sent in a separate bookmark, so we can say that is true straing away
                        if (e.Success)
                        {
                            _progress.IsCompleted = true; //only clears it once, then it will be cleared by the client
                            _WriteToLog(LogActivityType.Error, "Bookark with id : " + _bookmark.ID + " completed successfully.");
                            try
                            {
                                // The size is stored as formatted text under the "size" property.
                                // If the file is missing or unreadable, the exception is swallowed
                                // and the property keeps its earlier value.
                                long size = new System.IO.FileInfo(_bookmark.OutputFilename).Length;
                                _bookmark.Properties.Set("size", StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(new System.IO.FileInfo(_bookmark.OutputFilename).Length));
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            _WriteToLog(LogActivityType.Error, "Bookark with id : " + _bookmark.ID + " failed with error: " + e.Message);
                        }

                        _progress.IsBusy = false;
                        _busy = false;
                    }
                }
                else
                {
                    //use the extractor id
                    _WriteToLog(LogActivityType.Error, "Bookmark with id : " + ((VideoDatabaseFastClipExtractor)sender).ID + " missing from list, cannot update its progress.");
                    _busy = false;
                }
            
            // Cancellation is cooperative. The flag goes back to the extractor through the event
            // args, so Stop only takes effect at the extractor's next progress report.
            e.Cancel = _cancel;

        }


        /// <summary>
        /// Generates the correct output filename. 
        /// </summary>
        /// <param name="bookmark"></param>
        void _GetOutputFilename(VideoBookmark bookmark)
        {
            // A blank name falls back to the bookmark's default name. Any folder part the client
            // sent is then dropped and only the file name is kept. For example, with PrivateView
            // false, "D:\any\clip.avi" becomes DefaultOutputFolder\clip.avi.
            if (string.IsNullOrWhiteSpace(bookmark.OutputFilename))
            {
                bookmark.OutputFilename = bookmark.GetDefaulVideoFileName();
            }
            if (!bookmark.PrivateView)
            {
                bookmark.OutputFilename = System.IO.Path.Combine(Adorner.DefaultOutputFolder, System.IO.Path.GetFileName(bookmark.OutputFilename));
            }
            else
            {
                string folder = Utilities.General.GetServerPrivateClipsFolder();
                // If the folder cannot be created, the error is logged and the path is still built
                // inside that folder.
                try
                {
                    //try to create it, if it exists, nothing changes
                    if (!System.IO.Directory.Exists(folder))
                    {
                        System.IO.Directory.CreateDirectory(folder);
                    }
                }
                catch (Exception ex) { _WriteToLog(LogActivityType.Error, ex.Message); } //permission error?
                bookmark.OutputFilename = System.IO.Path.Combine(folder, System.IO.Path.GetFileName(bookmark.OutputFilename));
            }
        }

        /// <summary>
        /// Stops (if exists) the job with the given id. 
        /// </summary>
        /// <param name="bookmark_id">Bookmark_it</param>
        public void Stop(string bookmark_id)
        {
            // Only the job currently held can be stopped. Any other ID is ignored.
            if (_bookmark != null && _bookmark.ID == bookmark_id)
            {
                _cancel = true;
            }
        }

        /// <summary>
        /// Returns true if there is a bookmark exporting
        /// </summary>
        /// <returns></returns>
        public bool IsBusy()
        {
            return _busy;
        }

        /// <summary>
        /// Returns true if there is a valid saved file for the bookmark
        /// </summary>
        /// <param name="bookmark"></param>
        /// <returns></returns>
        public bool ExportedDataExists(VideoBookmark bookmark)
        {
            bool file_exists = false;
            try
            {
                // A null or empty name gives false. File system errors also give false instead of
                // throwing.
                if (!String.IsNullOrEmpty(bookmark.OutputFilename))
                {
                    file_exists = System.IO.File.Exists(bookmark.OutputFilename);
                }
            }
            catch (Exception) { }
            return file_exists;
        }
    }
}
