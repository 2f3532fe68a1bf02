/*
 * Backs up a bookmark's recordings into a folder: each camera is catalogued through
 * VideoCatalogBuilder, the data files are copied, and day tables are rebuilt for them. Start runs
 * the work on a background thread guarded by the _running flag. Progress goes out through one
 * event whose Cancel a handler can set, and the final event is marked Completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.NVR.Database;
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// Copies the data files of a bookmark's cameras and time range into a database folder
    /// (data files plus DAYTABLES), which the player opens as a database backup.
    /// </summary>
    public class VideoDatabaseBackup : LoggingBase
    {
        /// <summary>
        /// Cancel is the only field read back; _DoProgress returns it to the caller.
        /// </summary>
        public class DatabaseBackupProgressEventArgs : EventArgs
        {
            public bool Success { get; set; }
            public bool Completed { get; set; }
            public bool Cancel { get; set; }
            public int Progress { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// During Start, this is raised on the backup's background thread.
        /// </summary>
        public event EventHandler<DatabaseBackupProgressEventArgs> DatabaseBackupProgress;

        /// <summary>
        /// Used as the reference id of each catalogue builder and as the subfolder name when
        /// CreateSubfolder is set.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Left null when no iogroup is given; GetCatalog hands it to each VideoCatalogBuilder as
        /// it is.
        /// </summary>
        public IVideoDatabaseAccess DatabaseAccessMethod { get; set; }
        public bool VerifyDestinationFreeSpace { get; set; }
        public bool CreateSubfolder { get; set; }
        /// <summary>
        /// Reset to 0 at the start of each backup, then the total bytes of the catalogued data
        /// files.
        /// </summary>
        public long BackupSize { get; private set; }

        /// <summary>
        /// Read and written only under _sync.
        /// </summary>
        private bool _running = false;
        private object _sync = new object();

        public VideoDatabaseBackup(string reference_id, IORequestGroup iogroup)
        {
            ID = reference_id;
            if (iogroup != null)
            {
                DatabaseAccessMethod = new VideoDatabaseDefaultAccess(iogroup);
            }
            // VerifyDestinationFreeSpace keeps its default of false.
            CreateSubfolder = true;
        }

        public static bool GetIndexFromFile(string filename, out VideoFileFrameIndexTable index)
        {
            // Reads the frame index of a video file with VideoFileIndexer; true on success.
            return new VideoFileIndexer().ExtractIndex(filename, out index);
        }

        public bool IsRunning()
        {
            lock (_sync)
            {
                return _running;
            }
        }

        /// <summary>
        /// Catalogues every camera of the bookmark's BACKUP_CAMERAID_LIST (its CameraID when absent)
        /// from StartDate to EndDate and fills in the file paths. False when nothing is found or a
        /// progress handler cancels.
        /// </summary>
        public bool GetCatalog(VideoBookmark bookmark, out Dictionary<long, CameraRecordCatalog> catalog)
        {
            catalog = new Dictionary<long, CameraRecordCatalog>();
            bool cancelled = false;
            // When the bookmark has no camera list, only bookmark.CameraID is catalogued.
            List<int> cameras = bookmark.Properties.Get<List<int>>(new Constants().PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, new List<int>() { bookmark.CameraID });
            foreach (int camera_id in cameras)
            {
                VideoCatalogBuilder builder = new VideoCatalogBuilder(ID, null);
                builder.DatabaseAccessMethod = DatabaseAccessMethod;
                builder.StartDateMustExist = false;
                // E.g. camera 3 gives progress messages that start with "Camera 3 : ".
                builder.ProgressMessagePrefix = "Camera " + camera_id + " : ";
                builder.CatalogProgress += (s, e) =>
                {
                    // The handlers' cancel answer is written back to the builder's args, and |=
                    // keeps cancelled true once any report has cancelled.
                    e.Cancel = _DoProgress(e.Success, false, e.Percentage, e.Message);
                    cancelled |= e.Cancel;
                };
                Dictionary<long, CameraRecordCatalog> camera_catalog;
                // Short-circuit: file information is fetched only after the index succeeds, and a
                // failing camera is skipped, not fatal.
                if (builder.CreateCatalogIndex(camera_id, bookmark.StartDate, bookmark.EndDate, out camera_catalog) && builder.GetFileInformation(camera_catalog))
                {
                    foreach (var kvp in camera_catalog)
                    {
                        // Entries from later cameras replace earlier ones that have the same key.
                        catalog[kvp.Key] = kvp.Value;
                    }
                }
                if (cancelled)
                {
                    // Stops after merging the current camera's results.
                    break;
                }
            }
            // A cancel gives false even when entries were found.
            return catalog.Count > 0 && !cancelled;
        }

        /// <summary>
        /// Runs the backup on its own thread into bookmark.OutputFilename (a subfolder named by ID
        /// when CreateSubfolder); the last progress event has Completed set.
        /// </summary>
        public void Start(VideoBookmark bookmark)
        {
            // Checking and setting under one lock lets only one backup run; a second Start returns
            // without any event.
            lock (_sync)
            {
                if (_running)
                {
                    return;
                }
                _running = true;
            }
            Thread t = new Thread(() =>
            {
                bool success = false;
                string message = "Backup Failed";
                try
                {
                    success = _Backup(bookmark, out message);
                }
                catch (Exception ex)
                {
                    // The exception text becomes the final message, and success stays false.
                    message = ex.Message;
                    _WriteToLog(LogActivityType.Error, "Start", ex.Message);
                }
                // _running is cleared before the final event, so a handler of the completed event
                // can call Start again.
                lock (_sync)
                {
                    _running = false;
                }
                // Sent for every run that passed the lock, with Completed true and progress 100;
                // its Cancel answer is ignored.
                _DoProgress(success, true, 100, message);
            });
            t.IsBackground = true;
            t.Start();
        }

        private bool _Backup(VideoBookmark bookmark, out string message)
        {
            BackupSize = 0;
            Dictionary<long, CameraRecordCatalog> catalog;
            if (!GetCatalog(bookmark, out catalog))
            {
                message = "No recordings found in the time range.";
                return false;
            }

            // OutputFilename is used as a folder path.
            string destination = bookmark.OutputFilename;
            if (CreateSubfolder)
            {
                destination = Path.Combine(destination, ID);
            }
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(destination);

            // FileInfo.Length throws for a missing file, which ends the run through Start's catch.
            BackupSize = catalog.Values.Sum(c => new FileInfo(c.DataFilePath).Length);
            // Checked only when VerifyDestinationFreeSpace is set, against the drive holding the
            // full destination path.
            if (VerifyDestinationFreeSpace && new DriveInfo(Path.GetPathRoot(Path.GetFullPath(destination))).AvailableFreeSpace < BackupSize)
            {
                message = "Insufficient free space at the destination.";
                return false;
            }

            Dictionary<DateTime, DayTable> daytables = new Dictionary<DateTime, DayTable>();
            int i = 0;
            foreach (var item in catalog.Values)
            {
                // Every camera's files share one folder; a file name already present there is
                // overwritten.
                File.Copy(item.DataFilePath, Path.Combine(destination, Path.GetFileName(item.DataFilePath)), true);
                List<DayTable> slices;
                DayTable dt = new DayTable();
                // Add receives the file's camera, start, end and data id and returns day tables in
                // slices; dt itself is then appended so it is merged the same way.
                dt.Add(item.DataFileInformation.CameraNumber, item.DataFileInformation.StartTime, item.DataFileInformation.EndTime, item.DataID, out slices);
                slices.Add(dt);
                foreach (DayTable slice in slices)
                {
                    // Date is nullable; .Value throws for a slice without a date.
                    if (!daytables.ContainsKey(slice.Date.Value))
                    {
                        daytables[slice.Date.Value] = new DayTable();
                    }
                    daytables[slice.Date.Value].Add(slice);
                }
                i++;
                // Integer percentage, e.g. the 3rd of 8 files gives 37. On cancel the copied files
                // stay and no day tables are written.
                if (_DoProgress(true, false, i * 100 / catalog.Count, "Copying file " + i + " of " + catalog.Count))
                {
                    message = "Backup Cancelled";
                    return false;
                }
            }

            // Day tables are numbered 1, 2, 3 and so on in the order the dictionary enumerates
            // them.
            long daytable_id = 1;
            foreach (DayTable dt in daytables.Values)
            {
                dt.DataID = daytable_id++;
            }
            // All day tables are written together after every copy has finished.
            new DayTableFileManager(destination).SaveDayTable(daytables.Values.ToList());
            message = "Backup Completed";
            return true;
        }

        /// <summary>
        /// Returns true when a handler asks to cancel.
        /// </summary>
        private bool _DoProgress(bool success, bool completed, int progress, string message)
        {
            DatabaseBackupProgressEventArgs e = new DatabaseBackupProgressEventArgs();
            e.Success = success;
            e.Completed = completed;
            e.Progress = progress;
            e.Message = message;
            // All subscribers share one args object, so the returned Cancel is whatever the last
            // handler left in it.
            EventHandler<DatabaseBackupProgressEventArgs> handler = DatabaseBackupProgress;
            if (handler != null)
            {
                handler(this, e);
            }
            return e.Cancel;
        }
    }
}
