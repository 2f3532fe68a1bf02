using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// keeps each cached location within the disk space and buffer size limits
    /// </summary>
    public class VideoBufferMaintainance
    {
        /// <summary>
        /// message_callback returns true to cancel; cancelling stops all remaining locations and
        /// the summary is still returned
        /// </summary>
        public string Purge(Func<string, bool> message_callback) {
            string message = string.Empty;
            List<string> paths_list = VideoBufferPathsCache.GetPaths();
            // loop each indexed location
            V2DataFileFormat nformat = new V2DataFileFormat();
            int invalid_files = 0;
            int files_deleted = 0;
            int over_space_deleted = 0;
            bool cancelled = false;

            foreach (string path_entry in paths_list) {
                // get all invalid datafiles older than an hour
                List<string> datafileslist = Directory.EnumerateFiles(path_entry).Where(f => {
                    bool found = false;
                    try {
                        // a name shorter than a full datafile name marks a partial file; files
                        // whose info cannot be read are kept
                        found = Path.GetFileName(f).Length < nformat.DataFileLength(true) && DateTime.Now.Subtract(new FileInfo(f).CreationTime).TotalMinutes > 60;
                    } catch (Exception ) {
                    }
                    return found;
                }).ToList();
                invalid_files += datafileslist.Count;
                FileSystemIO fileIO = new FileSystemIO();
                // delete all these datafiles
                foreach (var f in datafileslist) {
                    fileIO.DeleteFile(f);
                    // the callback runs after each delete, so the file that triggers the cancel is
                    // already deleted and counted
                    cancelled = message_callback("Deleted invalid file : " + f);
                    files_deleted++;
                    if (cancelled ) {
                        break;
                    }
                }
                if (cancelled) {
                    break;
                }
                // sort the datafiles by date
                int kilobyte = 1024;
                long minimum_free_disk_space = 5 * Convert.ToInt64( Math.Pow(kilobyte, 3) ); // 5GB
                long buffer_space_limit = 50 * Convert.ToInt64(Math.Pow(kilobyte, 3));// 50GB
                long purge_segment_min = 10 * Convert.ToInt64(Math.Pow(kilobyte, 3));// 10GB
                
                // listed after the invalid files are gone, and includes every file in the location
                // whatever its name
                List<FileInfo> filesbydate = new DirectoryInfo(path_entry).GetFiles().OrderBy(fi => fi.CreationTime).ToList();
               
                // get sum of all store files
                // if we exceed are purge limit then we need to do a housekeeping purge
                long datafileslengthsum = filesbydate.Sum(fi => fi.Length);
                {
                    // below 10GB in the location nothing is purged here, even if free disk space
                    // is under 5GB
                    if (datafileslengthsum > purge_segment_min) {
                        // first, determine if we are eating into our minimum disk space
                        long remaining_disk_space = fileIO.GetFreeSpace(path_entry);
                        long space_needed_to_clear = 0;
                        if (remaining_disk_space < minimum_free_disk_space) {
                            space_needed_to_clear = minimum_free_disk_space - remaining_disk_space;
                        }
                        // secondly, determine if we are eating into our buffer space limit
                        if (datafileslengthsum > buffer_space_limit) {
                            // the larger shortfall wins, e.g. 60GB stored and 2GB free needs
                            // max(3GB, 10GB) = 10GB cleared
                            if (datafileslengthsum - buffer_space_limit > space_needed_to_clear) {
                                space_needed_to_clear = datafileslengthsum - buffer_space_limit;
                            }
                        }
                        // oldest files by creation time go first; cancel is only checked at the
                        // next pass, so the current file is still deleted
                        for (int i = 0; i < filesbydate.Count && !cancelled && space_needed_to_clear > 0; i++) {
                            // a file whose name appears in the last find is never deleted here
                            if (!VideoBufferPathsCache.GetLastFind().Contains(filesbydate[i].Name)) {
                                VideoBufferPathsCache.SetLastFind( filesbydate[i].Name ); // want our local copy for finding next
                                cancelled = message_callback("Deleting overlimit file : " + filesbydate[i].FullName);
                                // the length is counted as cleared before the delete, whether or
                                // not the delete succeeds
                                space_needed_to_clear -= filesbydate[i].Length;
                                fileIO.DeleteFile(filesbydate[i].FullName);
                                over_space_deleted++;
                            }
                        }
                        if (cancelled) {
                            break;
                        }
                        // we couldnt clear a big enough space so dump like - possibly another process has last locked on to this index...
                    }
                }
            }
            message = "total invalid files :" + invalid_files
             + ", invalid files deleted :" + files_deleted
             + ", over limit files deleted :" + over_space_deleted
             + ", cancelled :" + cancelled;
            return message;
        }
    }
}
