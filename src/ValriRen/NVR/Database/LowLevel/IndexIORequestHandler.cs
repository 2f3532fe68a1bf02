/*
 * Runs a queue of index and datapath requests on a timer thread. Callers enqueue with AddRequest,
 * and every 5 ms the timer callback takes up to 15 queued requests from the front and dispatches
 * each by its action to IndexIO, SystemTableCache or the private helpers. Results go back through
 * each request's completed event and, for waiting callers, its stop-waiting signal. Adding and
 * deleting data files splits index bookkeeping here from subscribers to CreateDataFile and
 * DeleteDataFile, which report through Success. Datapaths are tracked by last access time and an
 * explicitly closed list, which _IsAvailable consults, and dormant paths are closed after each
 * batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using ValriRen.Utilities.StringManipulation;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database.LowLevel
{
    public class IndexIORequestHandler : LoggingBase
    {
        /// <summary>
        /// Carries the inputs for a space reservation; each instance gets its own new GUID as
        /// SpaceReservationKey.
        /// </summary>
        public class FreeSpaceRequestParams
        {
            public string DataPath { get; set; }
            public string DataFileName { get; set; }
            public Int64 SpaceToReserve { get; set; }
            public int PlaceholderCountToDelete { get; set; }

            public string SpaceReservationKey { get; set; }
            public FreeSpaceRequestParams()
            {
                this.DataFileName = string.Empty;
                // The parameterless form starts with SpaceToReserve at -1 and an empty file name.
                this.SpaceToReserve = -1;
                this.SpaceReservationKey = Guid.NewGuid().ToString();
            }

            public FreeSpaceRequestParams(string datapath, string datafilename, Int64 spacetoreserve)
            {
                this.DataPath = datapath;
                this.DataFileName = datafilename;
                this.SpaceToReserve = spacetoreserve;
                this.SpaceReservationKey = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Success starts false; for AddDataFile a subscriber must set it to true, or
        /// _EndAddDataFile is skipped and the request fails.
        /// </summary>
        public class FileIODataFileEventArgs : EventArgs
        {
            public string DataPath { get; set; }
            public IndexIO.DatafileInfo DataFileInformation { get; set; }
            public bool Success { get; set; }
            public FileIODataFileEventArgs(string datapath, IndexIO.DatafileInfo datafile_info)
            {
                DataPath = datapath;
                DataFileInformation = datafile_info;
                Success = false;
            }
        }

        /// <summary>
        /// Raised on the timer thread during AddDataFile after _BeginAddDataFile succeeds; with no
        /// subscriber the begin result stands and the index entry is still written.
        /// </summary>
        public event EventHandler<FileIODataFileEventArgs> CreateDataFile;
        /// <summary>
        /// Raised on the timer thread after the index entry is removed; with no subscriber the
        /// request still ends successful, and only the message and log record it.
        /// </summary>
        public event EventHandler<FileIODataFileEventArgs> DeleteDataFile;

        /// <summary>
        /// Fires _t_cb every _request_process_interval ms; overlapping ticks are skipped by the
        /// _is_busy guard.
        /// </summary>
        private System.Threading.Timer _t;
        /// <summary>
        /// Pending requests in processing order, index 0 first; every access goes through _sync.
        /// </summary>
        private List<IndexIORequest> _request_queue = new List<IndexIORequest>();
        /// <summary>
        /// Last time each datapath was named by a request; entries older than _dbopen_timeout are
        /// closed by CloseDormantDataPaths.
        /// </summary>
        private Dictionary<string, DateTime> _datapath_lastaccess = new Dictionary<string, DateTime>();
        /// <summary>
        /// Datapaths closed by request; _IsAvailable fails for them until _SetAvailable removes
        /// them.
        /// </summary>
        private List<string> _datapath_explicitly_closed = new List<string>();
        private IndexIO _indexio;
        private Constants _constants = new Constants();
        /// <summary>
        /// Timer due time and period, in milliseconds.
        /// </summary>
        private int _request_process_interval = 5;
        /// <summary>
        /// Idle time in milliseconds (120000, two minutes) after which a datapath's connection is
        /// closed.
        /// </summary>
        private int _dbopen_timeout = 120000;

        /// <summary>
        /// Queue length sampled at the start of the latest batch, before its requests are removed;
        /// returned by the QueueCount action.
        /// </summary>
        private int _queue_count = 0;
        /// <summary>
        /// 0 when idle, 1 while a batch runs; set with Interlocked.CompareExchange and cleared in
        /// the finally block.
        /// </summary>
        private int _is_busy = 0;

        private object _sync = new object();
        /// <summary>
        /// Creates the IndexIO for this database id and starts the timer at once, so requests can
        /// be queued right after construction.
        /// </summary>
        public IndexIORequestHandler(string database_id)
        {
            _indexio = new IndexIO();
            _indexio.DatabaseIdentification = database_id;
            _t = new System.Threading.Timer(new System.Threading.TimerCallback(_t_cb));
            _t.Change(_request_process_interval, _request_process_interval);
        }

        public void AddRequest(IndexIORequest request)
        {
            lock (_sync)
            {
                this._WriteToLog(LogActivityType.DebugData, "Request Queued, " + DateTime.Now.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + " " + request.Action.ToString());

                // High goes to the front, so a later High request runs before an earlier one;
                // Elevated goes to the front only when more than 10 wait (with 11 queued it goes
                // to index 0, with 10 to the tail); Normal and any other value go to the tail.
                switch (request.Priority)
                {
                    case RequestPriority.High:
                        this._request_queue.Insert(0, request);
                        break;
                    case RequestPriority.Normal:
                        this._request_queue.Add(request);
                        break;
                    case RequestPriority.Elevated:
                        if (this._request_queue.Count > 10)
                            this._request_queue.Insert(0, request);
                        else
                            this._request_queue.Add(request);
                        break;
                    default:
                        this._request_queue.Add(request);
                        break;
                }
            }
        }

        private void _t_cb(object state)
        {
            // Only one tick processes at a time; a tick arriving while a batch runs returns
            // without doing anything.
            if (Interlocked.CompareExchange(ref this._is_busy, 1, 0) == 0)
            {
                try
                {
                List<IndexIORequest> l_requests = new List<IndexIORequest>();
                int l_count;
                // Only queue access is under _sync; the requests themselves run outside the lock,
                // so AddRequest is not blocked by their IO.
                lock (_sync)
                {
                    _queue_count = _request_queue.Count;
                    l_count = _queue_count;
                    // Caps a batch at 15: with 40 queued, requests 0 to 14 run now and the rest
                    // wait for later ticks.
                    if (l_count > 15)
                        l_count = 15;

                    for (int i = 0; i < l_count; i++)
                        l_requests.Add(_request_queue[i]);
                    // Removes the batch only after copying it, since removing while indexing the
                    // list would shift positions.
                    foreach (IndexIORequest r in l_requests)
                        _request_queue.Remove(r);
                }
                for (int i = 0; i < l_requests.Count; i++)
                {
                    IOResult l_result = new IOResult();

                    // Every request with a datapath refreshes its access time, including close
                    // requests, whose close then drops the entry again.
                    if (string.IsNullOrEmpty(l_requests[i].DataPath) == false)
                        _datapath_lastaccess[l_requests[i].DataPath] = DateTime.Now;
                    switch (l_requests[i].Action)
                    {
                        case RequestAction.AddDataFile:
                            // AddDataFile runs the whole sequence in one request: space check,
                            // then the CreateDataFile subscriber, then the index entry, each step
                            // only if the one before succeeded.
                            IndexIO.DatafileInfo l_add_info = (IndexIO.DatafileInfo)l_requests[i].State;
                            l_result = _BeginAddDataFile(l_requests[i].DataPath, l_add_info);
                            _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.AddDataFile, _BeginAddDataFile result: " + l_result.ToString());
                            if (l_result.IsSuccess == true)
                            {
                                if (CreateDataFile != null)
                                {
                                    FileIODataFileEventArgs l_args = new FileIODataFileEventArgs(l_requests[i].DataPath, l_add_info);
                                    CreateDataFile(this, l_args);
                                    // The subscriber's Success replaces the begin result, so a
                                    // subscriber that leaves it false stops the add.
                                    l_result.Set(l_args.Success);
                                }
                            }
                            _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.AddDataFile, CreateDataFile event result: " + l_result.ToString());
                            if (l_result.IsSuccess == true)
                            {
                                l_result = _EndAddDataFile(l_requests[i].DataPath, l_add_info);
                                _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.AddDataFile, _EndAddDataFile result: " + l_result.ToString());
                            }
                            break;
                        case RequestAction.BeginAddDataFile:
                            l_result = _BeginAddDataFile(l_requests[i].DataPath, (IndexIO.DatafileInfo)l_requests[i].State);
                            _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.BeginAddDataFile, _BeginAddDataFile result: " + l_result.ToString());
                            break;
                        case RequestAction.EndAddDataFile:
                            l_result = _EndAddDataFile(l_requests[i].DataPath, (IndexIO.DatafileInfo)l_requests[i].State);
                            _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.EndAddDataFile, _EndAddDataFile result: " + l_result.ToString());
                            break;
                        case RequestAction.CloseDataPath:
                            // Marks the path explicitly closed, so later requests for it fail
                            // _IsAvailable until OpenDataPath or CreateDataPath clears the mark.
                            this.CloseDataPathConnection(l_requests[i].DataPath, true);
                            _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.CloseDataPath, Explicitly Closing datapath: " + l_requests[i].DataPath);
                            break;
                        case RequestAction.OpenDataPath:
                            // Clears any explicit close and reports success without further
                            // checks.
                            this._SetAvailable(l_requests[i].DataPath);
                            l_result.Result = IOResult.DatabaseResult.Success;
                            _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.OpenDataPath, Explicitly Opening datapath: " + l_requests[i].DataPath);
                            break;
                        case RequestAction.CreateDataPath:
                            if (string.IsNullOrEmpty(l_requests[i].DataPath) == false)
                            {
                                // Builds a new system table in the datapath, stamped with this
                                // handler's database id.
                                l_result.Set(SystemTableCache.CreateNew(l_requests[i].DataPath, _indexio.DatabaseIdentification));
                                _WriteToLog(LogActivityType.DebugData, "_t_cb", "Creating system table in datapath : " + l_requests[i].DataPath + ", result: " + l_result.ToString());
                                if (l_result.IsSuccess == true)
                                {
                                    // A null State counts as new; a State of false creates the
                                    // table but leaves any explicit close on the path in place.
                                    bool l_is_new = true;
                                    if (l_requests[i].State != null)
                                        l_is_new = (bool)l_requests[i].State;
                                    if (l_is_new == true)
                                        this._SetAvailable(l_requests[i].DataPath);
                                }
                            }
                            break;
                        case RequestAction.DeleteDataPath:
                            // Deleting a datapath here only closes it explicitly and reports
                            // success; no files are removed in this method.
                            this.CloseDataPathConnection(l_requests[i].DataPath, true);
                            l_result.Result = IOResult.DatabaseResult.Success;
                            break;
                        // State must be an int[]; an empty array gives success with an empty list.
                        // A lookup error or an id with no record stops the loop and fails the
                        // request, wherever the id stands. sentinela_empty records whether the last
                        // lookup returned no record.
                        case RequestAction.FindDataFile:
                            bool sentinela_empty = false;
                            l_result = this._IsAvailable(l_requests[i].DataPath);
                            if (l_result.IsSuccess == true)
                            {
                                int[] ids = (int[])l_requests[i].State;
                                List<IndexIO.DatafileInfo> l_fileinfos = new List<IndexIO.DatafileInfo>();
                                for (int f = 0; f < ids.Length; f++)
                                {
                                    IndexIO.DatafileInfo l_info = null;
                                    l_result.Set(_indexio.GetDataFile(l_requests[i].DataPath, ids[f], out l_info));
                                    sentinela_empty = l_info == null;
                                    if (l_result.IsSuccess == true)
                                        l_result.Set((l_info != null));
                                    if (l_result.IsSuccess == true)
                                        l_fileinfos.Add(l_info);
                                    else
                                        break;
                                }
                                // The list goes out under the DATA property only on full success,
                                // in the same order as the ids.
                                if (l_result.IsSuccess == true)
                                    l_result.Properties.Set(this._constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, l_fileinfos);
                            }
                            if (l_result.IsSuccess == false)
                            {
                                WriteToDebugErrorLog("RequestAction.FindDataFile", "datafileinfo null :" + sentinela_empty.ToString());
                            }
                            break;
                        case RequestAction.DeleteDataFile:
                            // If the datapath is unavailable, l_result stays the fresh IOResult
                            // and nothing is deleted.
                            if (this._IsAvailable(l_requests[i].DataPath).IsSuccess == true)
                            {
                                IndexIO.DatafileInfo l_info = null;
                                int file_id_to_delete = 0;
                                // A DatafileInfo State is used as given and skips the lookup, so
                                // size_deleted is not set on this path; any other State is cast to
                                // an int record id.
                                if (l_requests[i].State is IndexIO.DatafileInfo)
                                {
                                    l_info = (IndexIO.DatafileInfo)l_requests[i].State;
                                    file_id_to_delete = l_info.DBRecordID;
                                    l_result.Result = IOResult.DatabaseResult.Success;
                                    _WriteToLog(LogActivityType.DebugData, "RequestAction.DeleteDataFile", "IndexIO.DatafileInfo id : " + file_id_to_delete.ToString());
                                }
                                else
                                {
                                    file_id_to_delete = (int)l_requests[i].State;
                                    _WriteToLog(LogActivityType.DebugData, "RequestAction.DeleteDataFile", "Getting index info for : " + file_id_to_delete.ToString());
                                    l_result.Set(_indexio.GetDataFile(l_requests[i].DataPath, file_id_to_delete, out l_info));
                                    if (l_result.IsSuccess == true)
                                    {
                                        l_result.Set((l_info != null));
                                        if (l_result.IsSuccess == false)
                                        {
                                            l_result.Message = "Failed to find datafileinfo, datafile id : " + file_id_to_delete + ", datapath : " + l_requests[i].DataPath;
                                            _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", l_result.Message);
                                        }
                                    }
                                    else
                                    {
                                        l_result.Message = "Failed to find file to delete, datafile id : " + file_id_to_delete + ", datapath : " + l_requests[i].DataPath;
                                        _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", l_result.Message);
                                    }
                                    // Reports the looked-up size under size_deleted so callers can
                                    // see how much space the delete frees.
                                    if (l_result.IsSuccess == true)
                                        l_result.Properties.Set("size_deleted", l_info.FileSize);
                                }
                                if (l_result.IsSuccess == true)
                                {
                                    // The index entry is removed before the subscriber is asked to
                                    // delete the file.
                                    l_result.Set(_indexio.DeleteDataFileEntry(l_requests[i].DataPath, file_id_to_delete));
                                    if (l_result.IsSuccess == true)
                                    {
                                        if (this.DeleteDataFile != null)
                                        {
                                            FileIODataFileEventArgs l_args = new FileIODataFileEventArgs(l_requests[i].DataPath, l_info);
                                            DeleteDataFile(this, l_args);
                                            l_result.Set(l_args.Success);
                                            if (l_result.IsSuccess == true)
                                            {
                                                _WriteToLog(LogActivityType.DebugData, "RequestAction.DeleteDataFile", "Datapath : " + l_requests[i].DataPath + ", Deleted datafile : " + l_info.Datafilename);
                                            }
                                            else
                                            {
                                                _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", "File delete failed, Datapath : " + l_requests[i].DataPath + ", Deleted datafile : " + l_info.Datafilename);
                                            }
                                            l_result.Set(true); // deleting corrupt database files can fail due to file locking, so success is reported regardless
                                        }
                                        else
                                        {
                                            l_result.Message = "Nothing subscribed to  EventHandler<FileIODataFileEventArgs> DeleteDataFile";
                                            _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", l_result.Message);
                                        }
                                    }
                                    else
                                    {
                                        _WriteToLog(LogActivityType.Error, "RequestAction.DeleteDataFile", "Failed to delete datafile, id : " + file_id_to_delete.ToString() +
                                            ", datapath : " + l_requests[i].DataPath + ", message : " + l_result.Message);
                                    }
                                }
                                if (l_result.IsSuccess == true)
                                {
                                    // Used space drops by the record's FileSize only when the
                                    // delete as a whole ended successful.
                                    SystemTableCache.UsedSpaceDecrease(l_requests[i].DataPath, l_info.FileSize);
                                }
                            }
                            break;
                        case RequestAction.QueueCount:
                            l_result.Result = IOResult.DatabaseResult.Success;
                            // The count was sampled at the start of this batch, so it includes the
                            // requests taken in it.
                            l_result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, _queue_count);
                            break;
                        case RequestAction.FreeSpaceCheck:
                            // Pre-sets -1, so an unavailable datapath reports -1 and l_result
                            // stays as created.
                            l_result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, (long)-1);
                            if (this._IsAvailable(l_requests[i].DataPath).IsSuccess == true)
                            {
                                // Passes 0 as the size needed; SystemTableCache returns -1 when
                                // the system table cannot be read.
                                l_result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, SystemTableCache.CheckFreeSpace(l_requests[i].DataPath, 0));
                                // Success means only that the value is not -1: a returned 0 gives
                                // 0 != -1, so the check still succeeds and callers must read the
                                // DATA value to see that there is no room.
                                l_result.Set((l_result.Properties.Get<long>(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, -1) == -1 ? 0 : 1) == 1 ? true : false);
                            }
                            break;
                        case RequestAction.OnlineStatus:
                            // Success mirrors _IsAvailable, which also logs a failed check.
                            l_result.Set(_IsAvailable(l_requests[i].DataPath).IsSuccess);
                            break;
                        case RequestAction.DataFileSystemInfo:
                            l_result = _IsAvailable(l_requests[i].DataPath);
                            if (l_result.IsSuccess == true)
                            {
                                // The GetCopy result goes under DATA; success requires it to be
                                // non-null.
                                IndexIO.SystemTable l_table = SystemTableCache.GetCopy(l_requests[i].DataPath);
                                l_result.Set(l_table != null);
                                l_result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, l_table);
                            }
                            break;
                        case RequestAction.GetDataFileList:
                            // This and the following State type checks leave l_result as the fresh
                            // IOResult when State has another type, so the request completes
                            // without running the call.
                            if (l_requests[i].State is DatafileTypes[])
                            {
                                // Passes the IndexIO result through unchanged, with its own
                                // properties.
                                l_result = this._indexio.GetDataFile(l_requests[i].DataPath, (DatafileTypes[])l_requests[i].State);
                            }
                            break;
                        case RequestAction.DateExistsInDB:
                            if (l_requests[i].State is DateTime)
                            {
                                l_result.Set(this._indexio.FindDateExists(l_requests[i].DataPath, (DateTime)l_requests[i].State));
                            }
                            break;
                        case RequestAction.GetDataFileListFromLegacyIndex:
                            if (l_requests[i].State is DatafileTypes[])
                            {
                                l_result = this._indexio.GetDataFileInfoFromLegacyIndex(l_requests[i].DataPath, (DatafileTypes[])l_requests[i].State);
                            }
                            break;
                        case RequestAction.SetDatapathMaximumSize:
                            if (l_requests[i].State is Int64)
                            {
                                l_result.Set(SystemTableCache.SetMaximumSize(l_requests[i].DataPath, (Int64)l_requests[i].State));
                            }
                            break;
                        case RequestAction.IncreaseDatapathMaximumSize:
                            if (l_requests[i].State is Int64)
                            {
                                l_result.Set(SystemTableCache.IncreaseMaximumSize(l_requests[i].DataPath, (Int64)l_requests[i].State));
                            }
                            break;
                        case RequestAction.GetDataFileByNameFromLegacyIndex:
                            if (l_requests[i].State is string)
                            {
                                l_result = this._indexio.GetDataFileByNameFromLegacyIndex(l_requests[i].DataPath, (string)l_requests[i].State);
                            }
                            break;
                        case RequestAction.GetDataPathIndexFile:
                            // If the datapath is unavailable, the DATA property is not set at all.
                            byte[] l_data = new byte[0];
                            if (_IsAvailable(l_requests[i].DataPath).IsSuccess == true)
                            {
                                // Reading closes the datapath's connection first; a read failure
                                // still reports success, with an empty byte array.
                                l_data = _GetIndexFileBytes(l_requests[i].DataPath);
                                l_result.Result = IOResult.DatabaseResult.Success;
                                l_result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, l_data);
                            }
                            break;
                        case RequestAction.UpdateDataFileSystemInfoProperties:
                            if (l_requests[i].State is BasicPropertyBag)
                            {
                                l_result = _UpdateSystemTableProperties(l_requests[i].DataPath, (BasicPropertyBag)l_requests[i].State);
                            }
                            break;
                        case RequestAction.UpdateDataPathIndexFileDatapathID:
                            if (l_requests[i].State is int)
                            {
                                l_result = _UpdateDatapathID(l_requests[i].DataPath, (int)l_requests[i].State);
                            }
                            break;
                        case RequestAction.UpdateDatabaseID:
                            // Stamps the datapath's system table with this handler's database id.
                            l_result = _UpdateDatabaseID(l_requests[i].DataPath);
                            break;
                        case RequestAction.ForceReloadSystemTable:
                            l_result.Set(true);
                            _WriteToLog(LogActivityType.Information, "_t_cb", "RequestAction.ForceReloadSystemTable,  result: " + l_result.ToString() + " , " + l_requests[i].DataPath);
                            break;
                        case RequestAction.UpgradeLegacyDatafile:
                            // Renames a legacy file to its V2 name if it exists; the index entry
                            // is not changed here.
                            l_result.Set(_UpgradeLegacyDatafile(l_requests[i].DataPath, (IndexIO.DatafileInfo)l_requests[i].State));
                            _WriteToLog(LogActivityType.DebugData, "_t_cb", "RequestAction.UpgradeLegacyDatafile, _UpgradeLegacyDatafile result: " + l_result.ToString());
                            break;
                        case RequestAction.TEST:
                            break;
                    }

                    // FireCompletedEvt
                    if ((l_requests[i].IsRequestCompletedListening() == true))
                    {
                        // DataFileInformation is set only when State is a DatafileInfo; for id,
                        // array or other State types it is null.
                        IndexIORequest.RequestCompletedEventArgs evt_args = new IndexIORequest.RequestCompletedEventArgs();
                        evt_args.Result = l_result;
                        evt_args.DataPath = l_requests[i].DataPath;
                        evt_args.DataFileInformation = l_requests[i].State as IndexIO.DatafileInfo;
                        l_requests[i].DoRequestCompleted(evt_args);
                    }
                    // Waiting callers get the same IOResult that the completed event carried.
                    if (l_requests[i].WillWaitForResult == true)
                        l_requests[i].SignalStopWaiting(l_result);
                }
                // Dormant paths are checked once per batch, after all its requests; an empty queue
                // still runs this check each tick.
                CloseDormantDataPaths();
                }
                catch (Exception ex)
                {
                    // An exception ends the batch: requests after the failing one are already off
                    // the queue and get neither a completed event nor a signal.
                    _WriteToLog(LogActivityType.Error, "_t_cb", "Request failed : " + ex.Message);
                }
                finally
                {
                    // Cleared in finally so the next tick can run even after an exception.
                    this._is_busy = 0;
                }
            }
        }

        /// <summary>
        /// Sets the datapath's ID in its system table; on failure the message names the datapath.
        /// </summary>
        private IOResult _UpdateDatapathID(string datapath, int id)
        {
            IOResult l_result = new IOResult();
            l_result.Set(SystemTableCache.ChangeDatapathID(datapath, id));
            if (l_result.IsSuccess == false)
                l_result.Message = "Failed to change datapath id for " + datapath;
            return l_result;
        }

        private IOResult _UpdateDatabaseID(string datapath)
        {
            IOResult l_result = new IOResult();
            l_result.Set(SystemTableCache.ChangeDatabaseID(datapath, this._indexio.DatabaseIdentification));
            if (l_result.IsSuccess == false)
                l_result.Message = "Failed to change database id for " + datapath;
            return l_result;
        }

        /// <summary>
        /// Merges the given properties into the cached system table once the datapath is available;
        /// the IOResult from _IsAvailable is reused, and on failure its message is replaced by a
        /// shorter one.
        /// </summary>
        private IOResult _UpdateSystemTableProperties(string datapath, BasicPropertyBag properties)
        {
            IOResult l_result = new IOResult();
            l_result = _IsAvailable(datapath);
            if (l_result.IsSuccess == true)
            {
                SystemTableCache.SetProperties(datapath, properties);
                l_result.Set(true);
            }
            else
            {
                l_result.Message = "Datapath " + datapath + " not available";
            }
            return l_result;
        }

        /// <summary>
        /// Returns the whole index database file as bytes, or an empty array after a short read or
        /// any exception.
        /// </summary>
        private byte[] _GetIndexFileBytes(string datapath)
        {
            byte[] l_data = new byte[0];
            // Closes the connection and unloads the cached table before opening the file; this
            // close is not explicit, so _IsAvailable still passes for the path.
            CloseDataPathConnection(datapath, false);
            try
            {
                // Opened for ReadWrite; a missing file throws and ends in the catch with an empty
                // array.
                using (FileStream f = new FileStream(_indexio.GetDatapathIndexDBFileNamePath(datapath), FileMode.Open, FileAccess.ReadWrite))
                {
                    BinaryReader r = new BinaryReader(f);
                    l_data = new byte[f.Length];
                    int rd = r.Read(l_data, 0, l_data.Length);
                    // A single Read may return fewer bytes than asked; then nothing partial is
                    // returned.
                    if (rd != l_data.Length)
                    {
                        l_data = new byte[0];
                        _WriteToLog(LogActivityType.Error, "_GetIndexFileBytes, Read less than file length");
                    }
                    r.Close();
                    f.Close();
                }
            }
            catch (Exception ex) 
            {
                _WriteToLog(LogActivityType.Error, "_GetIndexFileBytes, Failed : " + ex.Message);
            }

            return l_data;
        }

        /// <summary>
        /// First half of adding a data file: checks the datapath and, for non-static files, that
        /// the size fits, without writing anything. The info is attached under DATA whatever the
        /// outcome.
        /// </summary>
        private IOResult _BeginAddDataFile(string datapath, IndexIO.DatafileInfo datafile_info)
        {
            IOResult l_result = new IOResult();
            l_result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, datafile_info);
            if (this._IsAvailable(datapath).IsSuccess == true)
            {
                // IMAGE_STATIC files skip the size and space checks and succeed whenever the
                // datapath is available.
                if (datafile_info.FileType != DatafileTypes.IMAGE_STATIC)
                {
                    FileSystemIO l_fs = new FileSystemIO();
                    // A FileSize of 0 is taken as unknown and filled from the file on disk; the
                    // value is written back into the caller's info.
                    if (datafile_info.FileSize == 0)
                    {
                        datafile_info.FileSize = l_fs.GetFileSize(datafile_info.Datafilename);
                    }
                    if (datafile_info.FileSize > 0)
                    {
                        // With the needed size passed in, a positive value means it fits, 0 means
                        // too little space, and -1 or any other negative means the system table
                        // could not be read.
                        Int64 available_spaceInDB = SystemTableCache.CheckFreeSpace(datapath, datafile_info.FileSize);
                        string available_space = available_spaceInDB == -1 ? "System Table Error" : available_spaceInDB.FileSizeToString();
                        _WriteToLog(LogActivityType.DebugData, "_BeginAddDataFile", "Datapath : " + datapath + ", size needed : " + datafile_info.FileSize.FileSizeToString() + ", db free space " + available_spaceInDB.FileSizeToString() + ",  free space available on disk : " + available_space);
                        if (available_spaceInDB > 0)
                        {
                            l_result.Result = IOResult.DatabaseResult.Success;
                        }
                        else if (available_spaceInDB == 0)
                        {
                            _WriteToLog(LogActivityType.Error, "_BeginAddDataFile", "Not Enough Free Space");
                            l_result.Result = IOResult.DatabaseResult.InsufficientSpace;
                            l_result.Message = "Insufficient Space";
                        }
                        else
                        {
                            _WriteToLog(LogActivityType.Error, "_BeginAddDataFile", "Failed to get data folder space information");
                            l_result.Result = IOResult.DatabaseResult.Error;
                            l_result.Message = "Error retreiving system table information";
                        }
                    }
                    else
                    {
                        // A size still 0 (or negative) fails, marked with the zerolength property
                        // so callers can tell it from a space failure.
                        l_result.Set(false);
                        l_result.Properties.Set("zerolength", (bool)true);
                        l_result.Message = "Cannot add zero length file, " + datafile_info.Datafilename;
                        _WriteToLog(LogActivityType.Error, "_BeginAddDataFile", l_result.Message);
                    }
                }
                else
                {
                    l_result.Result = IOResult.DatabaseResult.Success;
                }
            }
            else
            {
                l_result.Result = IOResult.DatabaseResult.Error;
                l_result.Message = "Datapath Not Available";
            }
            if (l_result.IsSuccess == false)
            {
                _WriteToLog(LogActivityType.Error, l_result.Message);
            }
            return l_result;
        }

        /// <summary>
        /// Second half of adding: records the file in the index and raises used space. It starts as
        /// success, so an unavailable datapath returns success with nothing recorded.
        /// </summary>
        private IOResult _EndAddDataFile(string datapath, IndexIO.DatafileInfo datafile_info)
        {
            IOResult l_result = new IOResult();
            l_result.Result = IOResult.DatabaseResult.Success;
            if (this._IsAvailable(datapath).IsSuccess == true)
            {
                V2DataFileFormat l_format = new V2DataFileFormat();
                // A name already in V2 format carries its record id; -1 marks that there is none.
                int id = l_format.ParseID(datafile_info.Datafilename);
                if (id == -1) // file not named in format
                {
                    // Only names outside the format get a new index row; formatted names reuse
                    // their parsed id and add no row here.
                    l_result.Set(_indexio.Add(datapath, datafile_info));
                }
                else // include id number in entry
                {
                    datafile_info.DBRecordID = id;
                    l_result.Set(true);
                }
                if (l_result.IsSuccess == true)
                {
                    if (id == -1) // file not named in format
                    {
                        int lastid;
                        // The new row's id comes from the auto-increment counter; if that lookup
                        // fails, DBRecordID keeps its earlier value.
                        if (_indexio.GetLastAutoIncrementedIDValue(datapath, out lastid) == true)
                        {
                            datafile_info.DBRecordID = lastid;
                        }
                    }

                    // Static images are not counted toward used space, matching their skipped
                    // space check in _BeginAddDataFile.
                    if (datafile_info.FileType != DatafileTypes.IMAGE_STATIC)
                    {
                        SystemTableCache.UsedSpaceIncrease(datapath, datafile_info.FileSize);
                    }
                    BasicPropertyBag l_props = new BasicPropertyBag();
                    // Stamps the system table with the local time of this write.
                    l_props.Set("lastwrite", DateTime.Now);
                    SystemTableCache.SetProperties(datapath, l_props);
                    l_result.Set(true);
                }
                else
                {
                    l_result.Message = "Error updating index file.";
                }
            }
            return l_result;
        }

        /// <summary>
        /// Renames a legacy data file in the datapath to its V2 name. A missing file, or one whose
        /// existence check throws, counts as success; only a failed move returns false.
        /// </summary>
        private bool _UpgradeLegacyDatafile(string datapath, IndexIO.DatafileInfo datafile_info)
        {
            bool l_result = false;
            bool l_legacy_exists = false;
            try
            {
                l_legacy_exists = File.Exists(Path.Combine(datapath, datafile_info.Datafilename));
            }
            catch (Exception)
            {
            }
            if (l_legacy_exists == true)
            {
                V2DataFileFormat l_format = new V2DataFileFormat();
                string l_new_datafilename = l_format.CreateDatafilename(datafile_info);
                string l_old_datafilename = datafile_info.Datafilename;
                try
                {
                    File.Move(Path.Combine(datapath, l_old_datafilename), Path.Combine(datapath, l_new_datafilename));
                }
                catch (Exception)
                {
                    l_new_datafilename = string.Empty;
                }

                l_result = !string.IsNullOrEmpty(l_new_datafilename);
            }
            else
            {
                l_result = true;
            }
            return l_result;
        }

        /// <summary>
        /// Clears an explicit close; paths that were never closed are left as they are.
        /// </summary>
        private void _SetAvailable(string datapath)
        {
            this._WriteToLog(LogActivityType.DebugData, "_SetAvailable, Setting as available, datapath : " + datapath);
            if (_datapath_explicitly_closed.Contains(datapath))
                _datapath_explicitly_closed.Remove(datapath);
        }

        /// <summary>
        /// A datapath is available when its name is non-empty, it is not explicitly closed and
        /// IndexIO reports that it exists; each failure sets its own message and is logged.
        /// </summary>
        private IOResult _IsAvailable(string datapath)
        {
            IOResult l_result = new IOResult();
            l_result.Set(string.IsNullOrEmpty(datapath) == false);
            if (l_result.IsSuccess == true)
            {
                if (_datapath_explicitly_closed.Contains(datapath) == true)
                {
                    l_result.Set(false);
                    l_result.Message = "Datapath Explicitly Closed.";
                }
                if (l_result.IsSuccess == true)
                {
                    l_result.Set(_indexio.Exists(datapath));
                    if (l_result.IsSuccess == false)
                    {
                        l_result.Message = "Datapath Not Found.";
                    }
                }
            }
            else
            {
                l_result.Message = "No Datapath Defined";
            }
            if (l_result.IsSuccess == false)
            {
                _WriteToLog(LogActivityType.Error, "Datapath Not Available, Datapath : " + datapath + ", " + l_result.Message);
            }
            return l_result;
        }

        /// <summary>
        /// Closes, without marking them explicitly closed, datapaths idle for more than
        /// _dbopen_timeout; keys are gathered first because closing removes them from the
        /// dictionary being enumerated. A path last used 121000 ms ago is closed; one used 119000
        /// ms ago is kept.
        /// </summary>
        private void CloseDormantDataPaths()
        {
            List<string> l_to_close = new List<string>();
            foreach (string key in _datapath_lastaccess.Keys)
            {
                if (DateTime.Now.Subtract(_datapath_lastaccess[key]).TotalMilliseconds > _dbopen_timeout)
                {
                    this._WriteToLog(LogActivityType.DebugData, "IndexIORequestHandler, CloseDormantDataPaths, " + key + ", timed out");
                    l_to_close.Add(key);
                }
            }
            for (int i = 0; i < l_to_close.Count; i++)
            {
                CloseDataPathConnection(l_to_close[i], false);
            }
        }

        /// <summary>
        /// Drops the path's access time, unloads its cached system table and closes its IndexIO
        /// connection; with explicit_close it also joins the closed list, which the dormant close
        /// does not touch.
        /// </summary>
        private void CloseDataPathConnection(string datapath, bool explicit_close)
        {
            if (explicit_close == true)
            {
                if (this._datapath_explicitly_closed.Contains(datapath) == false)
                    this._datapath_explicitly_closed.Add(datapath);
            }
            if (_datapath_lastaccess.ContainsKey(datapath))
                _datapath_lastaccess.Remove(datapath);
            SystemTableCache.Unload(datapath);
            _indexio.CloseConnection(datapath);
        }
    }
}
