using System;
using System.IO;
using System.Collections.Generic;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// Datapath used to retrieve information from a datapath.
    /// </summary>
    public class DataPathReader : DataPathBase
    {
        public DataPathReader(LowLevel.IndexIORequestHandler index_io_request) : base(index_io_request)
        {
        }

        /// <summary>
        /// Searches for datapaths on all selected drives
        /// </summary>
        /// <param name="dir">All drives to search, or only specific drives</param>
        /// <param name="search_root_only">Search the root folder only?</param>
        /// <returns></returns>
        public IOResult SearchForDataPaths(DriveInfo[] dir, bool search_root_only)
        {
            // Starts as an error with an empty message; the outcome is set after the search from
            // how many paths were found.
            IOResult io_result = new IOResult(IOResult.DatabaseResult.Error, string.Empty);
            List<string> paths = new List<string>();

            try
            {
                // A null array throws here and is caught below, giving an empty list; an empty
                // array also ends with no paths.
                for (int x = 0; x < dir.Length; x++)
                {
                    // Drives with no root folder, of unknown type, or optical are never searched.
                    if (dir[x].DriveType != DriveType.NoRootDirectory && dir[x].DriveType != DriveType.Unknown
                        && dir[x].DriveType != DriveType.CDRom)
                    {
                        // Removable drives with no media report not ready and are skipped.
                        if (dir[x].IsReady)
                        {
                            if (search_root_only)
                            {
                                // Only the drive's root folder is checked, not subfolders.
                                paths.AddRange(_filesystem_io.FindDataPathsInRootOnly(dir[x].RootDirectory.FullName));
                            }
                            else
                            {
                                paths.AddRange(_filesystem_io.FindDataPaths(dir[x].RootDirectory.FullName));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // One exception ends the whole loop, so later drives are not searched, but paths
                // found on earlier drives are kept.
                io_result.Message = "SearchForDatapaths error, " + e.Message;
                _WriteToLog(LoggingBase.LogActivityType.Error, "SearchForDatapaths", "At least one error, maye have found some paths, " + io_result.Message);
            }

            // The list is attached even when empty or partial, so callers can always read it.
            io_result.SetDataProperty(paths);
            // Success depends only on finding at least one path, even if an error was logged
            // above.
            io_result.Set(paths.Count > 0 ? true : false);
            return io_result;
        }

        /// <summary>
        /// Returns the system table (partition info) from a datapath with id = datapath
        /// </summary>
        /// <param name="datapath">Datapath</param>
        /// <returns>Instance of a IOResult, use attached properties to retrieve the sysem table. <see cref="IOResult"/></returns>
        public IOResult GetSystemTable(string datapath)
        {
            // Every field is filled in before AddRequest, so the request is complete once it is
            // queued.
            LowLevel.IndexIORequest io_request = new LowLevel.IndexIORequest();
            io_request.Action = LowLevel.RequestAction.DataFileSystemInfo;
            io_request.DataPath = datapath;
            io_request.WillWaitForResult = true;
            // Queued as high priority, while the file lookups below use normal priority.
            io_request.Priority = LowLevel.RequestPriority.High;
            _index_io_request.AddRequest(io_request);
            // Blocks the calling thread for up to RequestTimeout milliseconds.
            IOResult result = io_request.WaitForResult(RequestTimeout);

            if (result.IsSuccess)
            {
                // Copies the system table from its own property key to the shared RESULT key, so
                // callers read it the same way as other results. The value is null if the table is
                // missing. On failure the result is returned unchanged.
                LowLevel.IndexIO.SystemTable system_table = result.Properties.Get<LowLevel.IndexIO.SystemTable>(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.SYSTEMTABLE.DATA, null);
                result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, system_table);
            }

            return result;
        }

        /// <summary>
        /// Finds a datafile
        /// </summary>
        /// <param name="datapath">Datapath id</param>
        /// <param name="recordid">Datafile id</param>
        /// <returns>Instance of a IOResult</returns>
        public IOResult FindDataFile(string datapath, int[] recordid)
        {
            LowLevel.IndexIORequest io_request = new LowLevel.IndexIORequest();
            io_request.Action = LowLevel.RequestAction.FindDataFile;
            io_request.DataPath = datapath;
            // The record id array goes to the handler through State.
            io_request.State = recordid;
            io_request.WillWaitForResult = true;
            io_request.Priority = LowLevel.RequestPriority.Normal;
            _index_io_request.AddRequest(io_request);
            IOResult result = io_request.WaitForResult(RequestTimeout);

            return result;
        }

        /// <summary>
        /// Makes a list of all datafiles, with datafile type = DatafileTypes
        /// </summary>
        /// <param name="datapath">Datapath</param>
        /// <param name="dtypes">Array of DatafileTypes</param>
        /// <returns>List of all datafiles, with type = DatafileTypes</returns>
        public IOResult GetDataFiles(string datapath, DatafileTypes[] dtypes)
        {
            LowLevel.IndexIORequest io_request = new LowLevel.IndexIORequest(LowLevel.RequestAction.GetDataFileList, LowLevel.RequestPriority.Normal, string.Empty);
            io_request.DataPath = datapath;
            // The requested datafile types go to the handler through State.
            io_request.State = dtypes;
            io_request.WillWaitForResult = true;
            _index_io_request.AddRequest(io_request);

            IOResult result = io_request.WaitForResult(RequestTimeout);
            return result;
        }

        /// <summary>
        /// Checks the database if a specific date contains any data
        /// </summary>
        /// <param name="datapath">Datapath</param>
        /// <param name="date">Date</param>
        /// <returns></returns>
        public IOResult DateExistsInDB(string datapath, DateTime date)
        {
            LowLevel.IndexIORequest io_request = new LowLevel.IndexIORequest(LowLevel.RequestAction.DateExistsInDB, LowLevel.RequestPriority.High, string.Empty);
            io_request.DataPath = datapath;
            // The date goes to the handler through State.
            io_request.State = date;
            io_request.WillWaitForResult = true;
            _index_io_request.AddRequest(io_request);

            // Waits a fixed 5000 ms no matter what RequestTimeout is set to.
            IOResult result = io_request.WaitForResult(5000);
            return result;
        }

        /// <summary>
        /// Use this function to retrieve datafiles from older versions, be version 1.0.2.4 or older
        /// </summary>
        /// <param name="datapath">Datapath</param>
        /// <param name="dtypes">Array of DatafileTypes</param>
        /// <returns></returns>
        public IOResult GetDataFilesFromLegacyIndex(string datapath, DatafileTypes[] dtypes)
        {
            LowLevel.IndexIORequest io_request = new LowLevel.IndexIORequest(LowLevel.RequestAction.GetDataFileListFromLegacyIndex, LowLevel.RequestPriority.Normal, string.Empty);
            io_request.DataPath = datapath;
            io_request.State = dtypes;
            io_request.WillWaitForResult = true;
            _index_io_request.AddRequest(io_request);

            IOResult result = io_request.WaitForResult(RequestTimeout);
            return result;
        }

        /// <summary>
        /// Returns a datafile, search by filename, from a legacy index
        /// </summary>
        /// <param name="datapath">Datapath</param>
        /// <param name="datafile_name">Datafile name</param>
        /// <returns></returns>
        public IOResult GetDataFileByNameLegacyIndex(string datapath, string datafile_name)
        {
            LowLevel.IndexIORequest io_request = new LowLevel.IndexIORequest(LowLevel.RequestAction.GetDataFileByNameFromLegacyIndex, LowLevel.RequestPriority.Normal, string.Empty);
            io_request.DataPath = datapath;
            // The file name goes to the handler through State.
            io_request.State = datafile_name;
            io_request.WillWaitForResult = true;
            _index_io_request.AddRequest(io_request);

            IOResult result = io_request.WaitForResult(RequestTimeout);
            return result;
        }
    }
}
