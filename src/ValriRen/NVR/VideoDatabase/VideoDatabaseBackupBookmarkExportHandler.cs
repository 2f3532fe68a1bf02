using System;

using StringManipulation = ValriRen.Utilities.StringManipulation;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// This class is used to backup videos from the database
    /// </summary>
    public class VideoDatabaseBackupBookmarkExportHandler : LoggingBase, Bookmarks.IBookmarkExportHandler
    {
        /// <summary>
        /// Object used to locate the correct instance of the database manager
        /// </summary>
        public Database.IORequestGroup IOGroup { get; set; }

        /// <summary>
        /// A single backup object is reused for every job, so its progress event is subscribed only
        /// once.
        /// </summary>
        VideoDatabaseBackup _vdbackup = null;

        /// <summary>
        /// The VideoBookmark
        /// </summary>
        VideoBookmark _bookmark = null;

        /// <summary>
        /// The progress object that has been sent by the client
        /// </summary>
        Networking.BookmarkProgress _progress = null;
        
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
        public VideoDatabaseBackupBookmarkExportHandler()
        {
            Adorner = new Bookmarks.Adorners.VideoDatabaseBackupBookmarkAdorner();

        }

        /// <summary>
        /// Starts the bookmark 
        /// </summary>
        /// <param name="bookmark"></param>
        public void Start(VideoBookmark bookmark, Networking.BookmarkProgress progress)
        {
            if (IOGroup != null)
            {
                if (bookmark.GetHandlerType().ToLower() == this.Adorner.HandlerType.ToLower())
                {
                    // Created on the first accepted Start. Later jobs reuse this instance and its
                    // settings.
                    if (_vdbackup == null)
                    {
                         // The name given here does not identify the job, because ID is
                         // overwritten with the bookmark ID before each run.
                         _vdbackup = new VideoDatabaseBackup("notimportant", IOGroup);
                        _vdbackup.DatabaseBackupProgress += _vdbackup_DatabaseBackupProgress;
                        _vdbackup.VerifyDestinationFreeSpace = true;
                        _vdbackup.CreateSubfolder = false;//folder is already there, not need for subfolder
                    }


                    // Busy state comes from the backup object itself. IsBusy and this check both
                    // rely on IsRunning.
                    if (!_vdbackup.IsRunning())
                    {
                        _bookmark = bookmark;
                        _progress = progress;
                        _cancel = false;
                        _progress.IsCompleted = false;
                        _progress.IsBusy = true;

                        // Stop compares against this ID, so it has to match the bookmark ID for
                        // Stop to find the job.
                        _vdbackup.ID = bookmark.ID; //so we have the same ID for bookmark and backup process
                        // The destination folder must be known before Start.
                        _GetOutputFolder(bookmark);
                        _vdbackup.Start(bookmark);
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

        void _GetOutputFolder(VideoBookmark bookmark) 
        {
            // Only a blank name gets a generated folder, named "NVR DB Backup - " followed by the
            // current date and time in the file-safe formats from Constants. A name that was
            // supplied is used exactly as given.
            if (string.IsNullOrWhiteSpace(bookmark.OutputFilename))
            {
                var d = DateTime.Now.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATE_SHORT_FILESAFE_FORMATSTRING + " " + new Constants().APPLICATION.DATETIMEDISPLAY.TIME_WITH_SECONDS_FILESAFE_FORMATSTRING);
                 string name = "NVR DB Backup - " + d;
                bookmark.OutputFilename = System.IO.Path.Combine(Adorner.DefaultOutputFolder, name);
            }
        }

    

        void _vdbackup_DatabaseBackupProgress(object sender, VideoDatabaseBackup.DatabaseBackupProgressEventArgs e)
        {
            if (_progress != null)
            {
                _progress.Progress = e.Progress;
                _progress.StatusMessage = e.Message;

                if (e.Completed)
                {
                    if (e.Success)
                    {
                        _progress.IsCompleted = true; //only clears it once, then it will be cleared by the client
                    }
                        _progress.IsBusy = false;
                    // The size comes from BackupSize and is recorded on every completion, whether
                    // or not the backup succeeded.
                    _bookmark.Properties.Set("size", StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(((VideoDatabaseBackup)sender).BackupSize));

                }
            }
            else
            {
                _progress.IsBusy = false;
                _WriteToLog(LogActivityType.Error, "Bookmark with id : " + _vdbackup.ID + " missing from list, cannot update its progress.");

            }
            // Cancellation is cooperative. The flag goes back through the event args on each
            // progress report.
            e.Cancel = _cancel;

        }
       
       


        /// <summary>
        /// Stops (if exists) the job with the given id. 
        /// </summary>
        /// <param name="bookmark_id">Bookmark_it</param>
        public void Stop(string bookmark_id)
        {
            if (_vdbackup != null && _vdbackup.ID == bookmark_id)
                _cancel = true;
           

        }

        /// <summary>
        /// Returns true if there is a bookmark exporting
        /// </summary>
        /// <returns></returns>
        public bool IsBusy()
        {
            bool busy = false;
            if (_vdbackup != null)
            {
                busy =   _vdbackup.IsRunning();
            }
            return busy;
        }

        /// <summary>
        /// Returns true if there is a valid saved folder for the bookmark
        /// </summary>
        /// <param name="bookmark"></param>
        /// <returns></returns>
        public bool ExportedDataExists(VideoBookmark bookmark)
        {
            bool file_exists = false;
            try
            {
                if (!String.IsNullOrEmpty(bookmark.OutputFilename))
                {
                    // This export is a folder, not a file, so only the directory's existence is
                    // checked.
                    file_exists = System.IO.Directory.Exists(bookmark.OutputFilename);
                }
            }
            catch (Exception) { }
            return file_exists;
        }
    }
}
