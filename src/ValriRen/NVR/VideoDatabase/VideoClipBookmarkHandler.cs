using System;
using System.Linq;

using StringManipulation = ValriRen.Utilities.StringManipulation;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// This class is used to backup videos from the database
    /// </summary>
    public class VideoClipBookmarkHandler : LoggingBase, Bookmarks.IBookmarkExportHandler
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
        public VideoClipBookmarkHandler()
        {
            Adorner = new Bookmarks.Adorners.VideoClipBookmarkAdorner();
        }

        /// <summary>
        /// Starts the bookmark 
        /// </summary>
        /// <param name="bookmark">VideoBookmark</param>
        public void Start(VideoBookmark bookmark, Networking.BookmarkProgress progress)
        {
            if (IOGroup != null)
            {
                if (bookmark.GetHandlerType().ToLower() == this.Adorner.HandlerType.ToLower())
                {
                    // The busy flag is tested before the bookmark and progress fields are
                    // replaced, so a rejected call leaves the running job's references in place.
                    if (!_busy)
                    {
                        _busy = true;
                        _bookmark = bookmark;
                        _progress = progress;
                        _progress.IsBusy = true;
                        _progress.IsCompleted = false;
                        // get additional info
                        if (bookmark.GetImageLayoutParameters() == null)
                        {
                            //create it
                            bookmark.SetImageLayoutParameters(new Utilities.ImageLayoutParameters());
                        }

                        _GetOutputFilename(bookmark);

                        _cancel = false;

                        // A new extractor is created for each job. It writes to its own
                        // VideoOutputFile, which is moved to OutputFilename when the job finishes.
                        var _extractor = new VideoSectionExtractionHelper(bookmark.ID, IOGroup);
                        _extractor.ExtractionProgress += _extractor_ExtractionProgress;
                        _extractor.Start(bookmark);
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
        /// Extractor progress callback
        /// </summary>
        /// <param name="sender"> VideoSectionExtractionHelper</param>
        /// <param name="e">Extraction progress args</param>
        void _extractor_ExtractionProgress(object sender, VideoSegmentExtractor.ExtractionProgressEventArgs e)
        {
            if (_progress != null)
            {
                // On completion the client always sees 100 and "Completed", whatever percentage
                // and message the extractor last sent.
                _progress.Progress = (e.Completed) ? 100 : e.Percentage;
                _progress.StatusMessage = (e.Completed) ? "Completed" : e.Message;

                if (!String.IsNullOrEmpty(e.Message))
                {
                    // A message containing "cancelled", in any case, replaces "Completed", so the
                    // client sees why the job ended.
                    if (e.Message.ToLower().Contains("cancelled")) //set status on cancel
                    {
                        _progress.StatusMessage = e.Message;
                    }
                }

                // A failure is treated as completion. The cleanup, the logging and the busy
                // reset below then run for failed jobs as well.
                if (!e.Success)
                {
                    e.Completed = true;
                }
                if (e.Completed)
                {
                    //job has finished

                    //write the data to the target file
                    if (_bookmark != null)
                    {
                        if (!String.IsNullOrWhiteSpace(_bookmark.OutputFilename))
                        {
                            try
                            {
                                // The existing target is deleted first because File.Move throws
                                // when the destination already exists.
                                if (e.Success && System.IO.File.Exists(_bookmark.OutputFilename))
                                {
                                    System.IO.File.Delete(_bookmark.OutputFilename);
                                }
                                // The sender must be the VideoSectionExtractionHelper that raised
                                // this event, since its VideoOutputFile is the source of the move.
                                if (e.Success)
                                {
                                    System.IO.File.Move(((VideoSectionExtractionHelper)sender).VideoOutputFile, _bookmark.OutputFilename);
                                }
                                // Removes the extractor's file if it is still there after the
                                // move.
                                if (System.IO.File.Exists(((VideoSectionExtractionHelper)sender).VideoOutputFile))
                                {
                                    System.IO.File.Delete(((VideoSectionExtractionHelper)sender).VideoOutputFile);
                                }
                            }
                            catch (Exception ex) { _WriteToLog(LogActivityType.Error, ex.Message); }
                        }
                        // The move above runs only when the extraction succeeded.
                        if (e.Success)
                        {
                            _progress.IsCompleted = true; //only clears it once, then it will be cleared by the client
                            _WriteToLog(LogActivityType.Error, "Bookark with id : " + e.ID + " completed successfully." + " Filename : " + _bookmark.OutputFilename);
                            try
                            {   long size = new System.IO.FileInfo(_bookmark.OutputFilename).Length;
                              _bookmark.Properties.Set("size", StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(new System.IO.FileInfo(_bookmark.OutputFilename).Length));
                             }
                            catch (Exception) {}
                        }
                        else
                        {
                            _WriteToLog(LogActivityType.Error, "Bookark with id : " + e.ID + " failed with error:" + e.Message);
                        }
                    }
                    else
                    {
                        _WriteToLog(LogActivityType.Error, "Bookmark with id : " + e.ID + " missing from list, cannot update its progress.");
                    }
                    _busy = false;
                    _progress.IsBusy = false;
                }
            }
            else
            {
                _WriteToLog(LogActivityType.Error, "Progress with id : " + e.ID + " missing from list, cannot update bookmark.");
                _busy = false;
                _progress.IsBusy = false;
            }

            // Cancel is pushed to the extractor on the first progress event after Stop. The busy
            // flags are cleared at once, without waiting for a completed event.
            if (_cancel)
            {
                ((VideoSectionExtractionHelper)sender).Cancel();
                _busy = false;
                _progress.IsBusy = false;
            }
        }


        /// <summary>
        /// Settles OutputFilename before extraction. A blank name takes the default name, and only
        /// the file name is kept, placed in either the default folder or the server's private clips
        /// folder. A folder that cannot be created is logged and used anyway.
        /// </summary>
        void _GetOutputFilename(VideoBookmark bookmark)
        {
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
            // Sets a flag only. The running extractor is cancelled from the progress handler on
            // its next event.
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
