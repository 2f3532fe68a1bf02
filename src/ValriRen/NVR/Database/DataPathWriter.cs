/*
 * Drives datapath and data-file work by queuing requests on the index request handler given to the
 * constructor, either blocking on WaitForResult with a timeout or queuing and returning at once.
 * Create and ExpandDataPath check the space first, then start a background thread that queues the
 * create or quota requests and finally sets the datapath build state to "complete"; the caller
 * gets Success as soon as that thread starts, not when the work ends. Adding a data file runs in
 * two stages: a BeginAddDataFile request whose completion starts a copy thread, which then waits
 * on an EndAddDataFile request and reports either by signalling _add_autoreset (AddDataFile) or by
 * raising AddCompleted (BeginAddDataFile). The wait handle and _add_result are single fields
 * shared by every add call, while _sync_cancel guards the cancel flag and the last placeholder
 * result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Database.LowLevel;

using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database
{
    // The data path writer...
    public class DataPathWriter : DataPathBase
    {
        /// <summary>
        /// Selects the "creating" or "expanding" build-state label in the progress properties and
        /// error log of _CreatePlaceHolder.
        /// </summary>
        private enum CreateAction { Create, Expand }
        /// <summary>
        /// Packs the three arguments into the single object that Thread.Start can pass;
        /// _CreateDataPathAsync and _ExpandDataPathAsync cast it back.
        /// </summary>
        private class DataPathAsyncArgs
        {
            public string DataPath { get; set; }
            public int DatafileCount { get; set; }
            public Int64 SpaceToUse { get; set; }
            public DataPathAsyncArgs(string datapath, int datafilecount, long space_to_use) { DataPath = datapath; DatafileCount = datafilecount; SpaceToUse = space_to_use; }
        }
        /// <summary>
        /// Event data for AddCompleted. Filename is the source file that was copied from, not the
        /// new name inside the datapath.
        /// </summary>
        public class AddCompletedEventArgs : System.EventArgs {
            public string Filename { get; set; }
            public IOResult Result { get; set; }
            /// <summary>
            /// Result, Message and the property bag are copied into a new IOResult.
            /// </summary>
            public AddCompletedEventArgs(string filename, IOResult result) { Filename = filename; Result = new IOResult(result.Result, result.Message); Result.Properties.Add(result.Properties); }
        }

        /// <summary>
        /// Raised only when no AddDataFile call is waiting, from _SetAutoResetResult on whichever
        /// thread finishes the add: the request completion callback on failure, or the copy thread
        /// otherwise.
        /// </summary>
        public event EventHandler<AddCompletedEventArgs> AddCompleted;

        /// <summary>
        /// Started when a create or expand begins, and read by _CreatePlaceHolder for the rate and
        /// ETA; Start is never paired with Reset, so elapsed time keeps adding up across runs on
        /// the same instance.
        /// </summary>
        Stopwatch _sw_createexpand = new Stopwatch();
        /// <summary>
        /// Set by Cancel, cleared on entry to Create, and read only through _GetCancel under
        /// _sync_cancel.
        /// </summary>
        bool _cancel_createexpand = false;
        /// <summary>
        /// Lock object for _cancel_createexpand and for the locked reads and writes of
        /// _last_create_result.
        /// </summary>
        object _sync_cancel = new object();
        /// <summary>
        /// Holds a new event while an AddDataFile call is waiting and null for BeginAddDataFile;
        /// _SetAutoResetResult picks signal or event from its value.
        /// </summary>
        AutoResetEvent _add_autoreset = null;



        /// <summary>
        /// Set to true when a create or expand starts, then replaced by the outcome of each
        /// EndAddDataFile for a placeholder; _CreatePlaceHolder stops creating files once it is
        /// false.
        /// </summary>
        bool _last_create_result = false;
        /// <summary>
        /// Exposes the same configured minimum that Create and ExpandDataPath compare the requested
        /// space against.
        /// </summary>
        public int MinimumStorageSoace {
            get{
                var minimum_free_space = _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE;
                return minimum_free_space;
            }
        }

        // class constructor.
        public DataPathWriter(LowLevel.IndexIORequestHandler index_io_request) : base(index_io_request) { }

        // create datapath with a percentage of current available space on the drive, space_to_use = percentage * total
        public IOResult Create(string path, int percentage_to_use, out string data_pathname) { 
            // The percentage is turned into bytes by _filesystem_io, and from there the call
            // follows the same path as an explicit byte count.
            Int64 space_to_use = _filesystem_io.CalculateSpaceToUse(path, percentage_to_use);
            IOResult result = Create(path, space_to_use, out data_pathname);

            return result;
        }

        // create datapath with an explicit amount of space to use on the drive.
        public IOResult Create(string path, Int64 space_to_use, out string data_pathname) {
            // Clears any earlier Cancel so that it cannot stop this new run; ExpandDataPath does
            // not clear it.
            _cancel_createexpand = false;
            IOResult result = new IOResult();
            data_pathname = string.Empty;
            
            // The requested amount, not the drive's free space, is tested here, and a value equal
            // to the minimum passes.
            bool free_space_ok = (space_to_use >= _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE);
            if (free_space_ok == true) {
                int count    = 0;
                // The out parameter gets the new name before any work is done; an empty name means
                // no datapath could be named and nothing is started.
                data_pathname = _filesystem_io.GetNextDataPathName(path);
                if (string.IsNullOrEmpty(data_pathname) == false) {
                    DataPathAsyncArgs dp = new DataPathAsyncArgs(data_pathname, count, space_to_use);
                    // One new thread runs each create. The Success set below only means the thread
                    // started; the outcome of the creation is not returned to this caller.
                    System.Threading.Thread th = new Thread(_CreateDataPathAsync);
                    th.Start(dp);
                    result.Result = IOResult.DatabaseResult.Success;
                } else {
                    this._WriteToLog(LoggingBase.LogActivityType.Error, "CreateDataPathAsync, Failed to create datapath, Datapath Name : " + data_pathname);
                    result.Result   = IOResult.DatabaseResult.Error;
                    result.Message  = "Failed To Create Datapath.";
                }
            } else {
                // Both logged values are byte counts, and the message built below formats the same
                // two numbers as readable sizes.
                this._WriteToLog(LoggingBase.LogActivityType.Error, "CreateDataPathAsync, Not Enought Free Space, Min : " + _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE.ToString() + ", Available : " + space_to_use.ToString());
                result.Result  = IOResult.DatabaseResult.InsufficientSpace;
                result.Message = "Insufficient Free Space. Minimum Required : " + ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(_constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE) + ", Available : " + ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(space_to_use);
            }

            return result;
        }

        private void _CreateDataPathAsync(object state) {
            DataPathAsyncArgs args = (DataPathAsyncArgs)state;
            IOResult result = _CreateDataPath(args.DataPath, args.DatafileCount, args.SpaceToUse);
        }

        /// <summary>
        /// Runs on the background thread. It waits for CreateDataPath at Elevated priority; only
        /// after that succeeds does it start the stopwatch and queue the quota request and the
        /// "complete" build state, neither of which is awaited. The returned result is dropped by
        /// _CreateDataPathAsync.
        /// </summary>
        private IOResult _CreateDataPath(string data_pathname, int data_files, Int64 space_to_use) {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "_CreateDataPath, Pathname : " + data_pathname);

            //  create the datapath.
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest(LowLevel.RequestAction.CreateDataPath, LowLevel.RequestPriority.Elevated, data_pathname);
            // Only this request is awaited, bounded by RequestTimeout; the later requests in this
            // method are queued and left to run.
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);
            IOResult result = request.WaitForResult(this.RequestTimeout);

            // set the maximum size of the new datapath.
            if (result.IsSuccess == true) {
                // Starting the clock and arming _last_create_result here lets placeholder creation
                // measure its rate and proceed from the first file on.
                _sw_createexpand.Start();
                _last_create_result = true;

                // set the max size of the datapath
                request = new LowLevel.IndexIORequest();
                request.DataPath = data_pathname;
                request.Action   = RequestAction.SetDatapathMaximumSize;
                // State carries the quota in bytes as a boxed Int64.
                request.State    = space_to_use;
                _index_io_request.AddRequest(request);

                // Result stays Success whatever happens to the quota request, because that request
                // is not waited on.
                result.Set(true);
            } else  {
                _WriteToLog(LoggingBase.LogActivityType.Error,  "_CreateDataPath, Failed to generate next data path name.");
            }

            // update the file system into the datapath system file if the datapath created (set) datapath build state to complete.
            if (result.IsSuccess == true) {
                // Written only when the datapath was created, so a failed create leaves the build
                // state unchanged.
                BasicPropertyBag properties = new BasicPropertyBag();
                properties.Set("buildstate", "complete");
                request = new LowLevel.IndexIORequest();
                request.DataPath = data_pathname;
                request.Action = LowLevel.RequestAction.UpdateDataFileSystemInfoProperties;
                request.State  = properties;
                _index_io_request.AddRequest(request);
            }

            return result;
        }

        /// <summary>
        /// Creates one empty placeholder file, number count of total_data_files, registers it with
        /// Begin and End add requests, and publishes progress. It first checks that the previous
        /// placeholder's End request did not fail and that no cancel is pending.
        /// </summary>
        private IOResult _CreatePlaceHolder(CreateAction action, string data_pathname, int count, int total_data_files) {
            IOResult result = new IOResult();
            LowLevel.IndexIORequest request = null;

            bool last_result = false;
            // The completion callback writes this field from another thread, so it is read under
            // the same lock.
            lock (_sync_cancel) {
                last_result = _last_create_result;
            }

            result.Set(last_result);

            if (result.IsSuccess == true) {
                // A pending cancel turns the result into Error and adds a "cancel" property, so
                // the caller can tell a cancel from a failure.
                result.Set(_GetCancel() == false);
                if (result.IsSuccess == false) {
                    result.Properties.Set("cancel", true);
                }
            }
                

            // create placeholder. 
            if (result.IsSuccess == true) {
                LowLevel.IndexIO.DatafileInfo data_file_information = new LowLevel.IndexIO.DatafileInfo();
                data_file_information.FileType      = DatafileTypes.Placeholder;
                data_file_information.Codec         = 0;
                // Adding count milliseconds gives each placeholder its own time; count 5 gives
                // 1900-01-01 00:00:01.005, and EndTime below is the same value.
                data_file_information.StartTime    = new DateTime(1900, 1, 1, 0, 0, 1).AddMilliseconds(count);
                data_file_information.FileSize      = _constants.DATABASE.DATA_FILESIZE;
                data_file_information.FrameSize     = "NA";
                data_file_information.TotalFrames   = 0;
                data_file_information.EndTime       = new DateTime(1900, 1, 1, 0, 0, 1).AddMilliseconds(count);
                
                // The name comes from the file-system helper using the filled-in info; the empty
                // file is then created at the datapath plus that name.
                string filename = _filesystem_io.GetNextDataFileName(data_pathname, data_file_information);
                data_file_information.Datafilename = filename;
                string absfilename = Path.Combine(data_pathname, filename);
                result.Set(_filesystem_io.CreateEmptyDataFile(absfilename));
                if (result.IsSuccess == false) {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "CreateDataPath, Failed to create data file #:" + (count + 1).ToString() + ", name :" + filename);
                } else {
                    // Begin and End are queued back to back without waiting. Only End has a
                    // completion handler, and its result is checked by the next call, so a failure
                    // stops the following placeholder rather than this one.
                    request = new LowLevel.IndexIORequest();
                    request.DataPath = data_pathname;
                    request.Action = LowLevel.RequestAction.BeginAddDataFile;
                    request.State = data_file_information;
                    _index_io_request.AddRequest(request);

                    request = new LowLevel.IndexIORequest();
                    request.DataPath = data_pathname;
                    request.Action = LowLevel.RequestAction.EndAddDataFile;
                    request.State = data_file_information;
                    request.RequestCompleted += _request_CreateRequestCompleted;
                    _index_io_request.AddRequest(request);

                    // Rate uses the 1-based file count. For example, count 9 after 5 s gives 10/5
                    // = 2 files per second, and with 100 total the ETA is (100-9)/2 = 45.5,
                    // truncated to 45 s.
                    double elapsed = _sw_createexpand.Elapsed.TotalSeconds;
                    double rate = (double)(count + 1) / elapsed;
                    int eta = (int)((double)(total_data_files - count) / (float)rate);

                    // This progress bag goes into the datapath's system-file properties; count is
                    // 1-based and the times are formatted from whole seconds.
                    BasicPropertyBag properties = new BasicPropertyBag();
                    properties.Set("buildstate", action == CreateAction.Create ? "creating" : "expanding");
                    properties.Set("count", count + 1);
                    properties.Set("total", total_data_files);
                    properties.Set("Files/Second", (int)rate);
                    properties.Set("Time Elapsed", ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString((int)elapsed));
                    properties.Set("Time Left", ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString(eta));
                    properties.Set("Total Estimated Time", ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString((int)elapsed + eta));
                    properties.Set("datapath", data_pathname);
                    request = new LowLevel.IndexIORequest();
                    request.DataPath = data_pathname;
                    request.Action = LowLevel.RequestAction.UpdateDataFileSystemInfoProperties;
                    request.State = properties;
                    _index_io_request.AddRequest(request);
                }
            } else {
                // Reached when the previous End request failed or a cancel is pending.
                _WriteToLog(LoggingBase.LogActivityType.Error, "_CreateDataPath, Error " + (action == CreateAction.Create ? "creating" : "expanding") + " datapath : " + data_pathname);
            }

            return result;
        }

        /// <summary>
        /// Runs when a placeholder's EndAddDataFile completes, on whatever thread raises
        /// RequestCompleted, and stores the outcome under the lock for the next _CreatePlaceHolder
        /// call.
        /// </summary>
        private void _request_CreateRequestCompleted(object sender, IndexIORequest.RequestCompletedEventArgs e) {
            this._WriteToLog(LoggingBase.LogActivityType.DebugData, "request_CreateRequestCompleted, Last Record Added : " + e.DataFileInformation.DBRecordID + ", result : " + e.Result.IsSuccess.ToString());
            lock (_sync_cancel) {
                _last_create_result = e.Result.IsSuccess;
            }
        }

        // delete a datapath and close all open files within it.
        public IOResult DeleteDataPath(string data_pathname) {
            // The datapath is closed before its folder is deleted. The close result is then
            // overwritten by the delete result, so a failed close followed by a successful delete
            // still returns Success.
            IOResult result = CloseDataPath(data_pathname);
            result.Set(_filesystem_io.DeleteFolder(data_pathname));

            // Logged after the delete whatever its outcome.
            this._WriteToLog(LoggingBase.LogActivityType.Information, "DeleteDataPath, Deleting datapath : " + data_pathname);
            return result;
        }

        // close the datapath and index file.
        public IOResult CloseDataPath(string data_pathname) {
            // Sent at High priority and awaited for RequestTimeout, as are the open and ID
            // requests below.
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.Action   = RequestAction.CloseDataPath;
            request.Priority = RequestPriority.High;
            request.DataPath = data_pathname;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);
            IOResult result = request.WaitForResult(this.RequestTimeout);
            this._WriteToLog(LoggingBase.LogActivityType.Information, "CloseDataPath, closing datapath : " + data_pathname);
            return result;
        }

        /// <summary>
        /// Asks the handler to open the datapath and waits for RequestTimeout; the log line is
        /// written whatever the result.
        /// </summary>
        public IOResult OpenDataPath(string data_pathname) {
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.Action   = RequestAction.OpenDataPath;
            request.Priority = RequestPriority.High;
            request.DataPath = data_pathname;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);
            IOResult result = request.WaitForResult(this.RequestTimeout);
            this._WriteToLog(LoggingBase.LogActivityType.Information, "OpenDataPath, Opening datapath : " + data_pathname);
            return result;
        }

        // update the datapath's id (this is the id from database entry)
        public IOResult SetDatapathID(string data_pathname, int id) {
            // The id is passed as State to be written into the datapath's index file; a failure is
            // logged at Information level, not Error.
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.Action   = RequestAction.UpdateDataPathIndexFileDatapathID;
            request.Priority = RequestPriority.High;
            request.DataPath = data_pathname;
            request.State    = id;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);
            IOResult result = request.WaitForResult(this.RequestTimeout);

            this._WriteToLog(LoggingBase.LogActivityType.Information, "SetDataPathID", "Datapath : " + data_pathname + ", id : " + id.ToString() + ", result : " + result.IsSuccess.ToString());
            if (result.IsSuccess == false) {
                this._WriteToLog(LoggingBase.LogActivityType.Information, "SetDataPathID", "Error : " + result.Message);
            }

            return result;
        }

        public IOResult UpdateDatabaseID(string data_pathname) {
            // Only the datapath is sent with this request and no id is passed; the result is
            // returned without any logging.
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.Action = RequestAction.UpdateDatabaseID;
            request.Priority = RequestPriority.High;
            request.DataPath = data_pathname;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);
            IOResult result = request.WaitForResult(this.RequestTimeout);

            return result;
        }

        public IOResult UpgradeDataFileFromLegacy(string data_pathname, DatafileInfo dfileinfo) {
            // Unlike its neighbours, this request runs at Normal priority; the DatafileInfo to
            // upgrade travels as State.
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.Action = RequestAction.UpgradeLegacyDatafile;
            request.Priority = RequestPriority.Normal;
            request.DataPath = data_pathname;
            request.State    = dfileinfo;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);
            IOResult result = request.WaitForResult(this.RequestTimeout);

            this._WriteToLog(LoggingBase.LogActivityType.DebugData, "UpgradeDataFileFromLegacy", "Datapath : " + data_pathname + ", id : " + dfileinfo.ToString() + ", result : " + result.IsSuccess.ToString());
            if (result.IsSuccess == false) {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "UpgradeDataFileFromLegacy", "Error : " + result.Message);
            }

            return result;
        }

        // cancel outstanding create/expand operations.
        public void Cancel() {
            // Sets only the flag. Of the work in this class, only _CreatePlaceHolder reads it, so
            // a quota request already queued is not withdrawn.
            lock (_sync_cancel) {
                _cancel_createexpand = true;
            }
        }

        /// <summary>
        /// Reads the flag under _sync_cancel so a Cancel from another thread is seen.
        /// </summary>
        private bool _GetCancel() {
            bool cancel = false;
            lock (_sync_cancel) {
              cancel = _cancel_createexpand;
            }

            return cancel;
        }


        // expand the current datapath's maximum size by the specified amount, this looks for free space and set the quota.
        public IOResult ExpandDataPath(string datapath, Int64 space_to_add) {
            // Runs in the same steps as Create, but it tests the drive's real free space and does
            // not clear the cancel flag.
            IOResult result = new IOResult();

            Int64 free_space       = _filesystem_io.GetFreeSpace(datapath);
            // Free space must stay strictly above the added amount, so free 500 GB with 500 GB
            // requested gives 0 > 0 = false and InsufficientSpace. The amount must also be at
            // least the configured minimum.
            bool  space_is_ok      = (((free_space - space_to_add) > 0) && (space_to_add >= _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE));
            if (space_is_ok == true) {
                int count = 0;
                DataPathAsyncArgs dp = new DataPathAsyncArgs(datapath, count, space_to_add);
                // As in Create, Success means only that the thread was started.
                System.Threading.Thread th = new Thread(_ExpandDataPathAsync);
                th.Start(dp);
                result.Result = IOResult.DatabaseResult.Success;
            } else {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "ExpandDataPath, Not Enought Free Space, Min : " + _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE.ToString() + ", Available : " + free_space.ToString());
                result.Result = IOResult.DatabaseResult.InsufficientSpace;
                result.Message = "Not Enought Free Space, Min : " + _constants.DATABASE.DATAPATH_MINIMUM_FREE_SPACE.ToString() + ", Available : " + free_space.ToString();
            }

            return result;
        }

        private void _ExpandDataPathAsync(object state) {
            DataPathAsyncArgs args = (DataPathAsyncArgs)state;
            IOResult result        = _ExpandDataPath(args.DataPath, args.DatafileCount, args.SpaceToUse);
        }

        /// <summary>
        /// On the background thread, this queues IncreaseDatapathMaximumSize with the byte amount
        /// and then the "complete" build state, without waiting on either. It therefore returns
        /// Success unconditionally.
        /// </summary>
        private IOResult _ExpandDataPath(string data_pathname, int data_files, Int64 space_to_use) {
            IOResult result = new IOResult();
            BasicPropertyBag properties = new BasicPropertyBag();

            _WriteToLog(LoggingBase.LogActivityType.Information, "_ExpandDataPath, Pathname : " + data_pathname);

            // Starting the stopwatch and arming _last_create_result here mirrors the setup in
            // _CreateDataPath before any placeholder work.
            _sw_createexpand.Start();
            _last_create_result = true;

            // Increase the quota in the datapath. 
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.DataPath = data_pathname;
            request.Action = RequestAction.IncreaseDatapathMaximumSize;
            request.State = space_to_use;
            _index_io_request.AddRequest(request);

            result.Set(true);

            if (result.Properties.Exists("cancel") == true) {
                result.Message = "User cancelled expansion of datapath.";
                _WriteToLog(LoggingBase.LogActivityType.Information, "_ExpandDataPath, User cancelled expansion of datapath : " + data_pathname);
            }
            // update the file system into the datapath system file if the datapath created (set) datapath build state to complete.
            properties = new BasicPropertyBag();
            properties.Set("buildstate", "complete");
            request = new LowLevel.IndexIORequest();
            request.DataPath = data_pathname;
            request.Action = LowLevel.RequestAction.UpdateDataFileSystemInfoProperties;
            request.State = properties;
            _index_io_request.AddRequest(request);

            return result;
        }

        /// <summary>
        /// Returns at once; the outcome arrives later through AddCompleted, with the source
        /// filename.
        /// </summary>
        public void BeginAddDataFile(string data_pathname, LowLevel.IndexIO.DatafileInfo dfileinfo) {
            _BeginAddDataFile(data_pathname, dfileinfo, false);
        }

        /// <summary>
        /// Blocks for up to 120 s until the Begin, copy and End stages finish.
        /// </summary>
        public IOResult  AddDataFile(string data_pathname, LowLevel.IndexIO.DatafileInfo dfileinfo) {
            IOResult result = _BeginAddDataFile(data_pathname, dfileinfo, true);

            return result;
        }

        /// <summary>
        /// Each call replaces the shared _add_autoreset, so _SetAutoResetResult reports through
        /// whatever value the field holds when an add finishes.
        /// </summary>
        public IOResult _BeginAddDataFile(string data_pathname, LowLevel.IndexIO.DatafileInfo dfileinfo, bool wait) {
            IOResult result = new IOResult();
            _add_autoreset = wait == true ? new AutoResetEvent(false) : null;

            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.DataPath = data_pathname;
            request.Action = RequestAction.BeginAddDataFile;
            request.State = dfileinfo;
            // This completion handler starts the copy stage on success and reports the failure
            // otherwise.
            request.RequestCompleted += _BeginAddADataFile_Request_RequestCompleted;
            _index_io_request.AddRequest(request);

            if (wait == true) {
                // The 120 s covers the Begin request, the copy and the End request, which may
                // itself wait up to 60 s. The stored result is copied into a new IOResult.
                if (_add_autoreset.WaitOne(new TimeSpan(0, 0, 120)) == true) {
                    result = new IOResult(_add_result.Result, _add_result.Message);
                    result.Properties.Add(_add_result.Properties);
                } else {
                    // On a timeout the result is Error with copyerror "timeout"; the add may still
                    // finish later and signal an event that nobody waits on.
                    result.Result  = IOResult.DatabaseResult.Error;
                    result.Message = "File copy timed out for " + dfileinfo.Datafilename;
                    result.Properties.Set("copyerror", "timeout");
                    WriteToDebugErrorLog("_BeginAddDataFile", "CopyError, " + result.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Result of the most recently finished add, written just before the event is signalled and
        /// read by the waiting caller.
        /// </summary>
        IOResult _add_result = new IOResult();
        /// <summary>
        /// Routes a finished add either to the waiting AddDataFile caller or to AddCompleted
        /// subscribers, decided by whether _add_autoreset is set.
        /// </summary>
        private void _SetAutoResetResult(string source_filename, IOResult result) {
            if (_add_autoreset != null) {
                _add_result = result;
                _add_autoreset.Set();
            } else {
                // The handler is copied to a local before the null check, so an unsubscribe
                // between the check and the call cannot cause a null invocation.
                EventHandler<AddCompletedEventArgs> complete = AddCompleted;
                if (complete != null) {
                    complete(this, new AddCompletedEventArgs(source_filename, result));
                }
            }
        }

        /// <summary>
        /// On success the copy runs on a new thread, so this callback returns without waiting for
        /// it. On failure the DatafileInfo is attached under the configured result-data key and
        /// reported under its original file name.
        /// </summary>
        private void _BeginAddADataFile_Request_RequestCompleted(object sender, IndexIORequest.RequestCompletedEventArgs e) {
            this._WriteToLog(LoggingBase.LogActivityType.DebugData, "BeginAddADataFile, RequestCompleted Event, Datapath: " + e.DataPath + ", datfile: " + e.DataFileInformation.Datafilename + " Result : " + e.Result.IsSuccess.ToString());

            if (e.Result.IsSuccess == true) {
                // prepare copy file, get a name that does not exist, copy, store file name in property bag. finish request.
                System.Threading.Thread th = new Thread(_CopyFileCB);
                th.Start(e);
            } else {
                e.Result.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, e.DataFileInformation);
                _SetAutoResetResult(e.DataFileInformation.Datafilename, e.Result);
            }
        }

        /// <summary>
        /// On entry, Datafilename is the source file. The destination name inside the datapath
        /// comes from GetNextDataFileName, and the copy is attempted with CopyFile first and then,
        /// if that fails, with CopyWithSourceError.
        /// </summary>
        private void _CopyFileCB(object state) {
            IndexIORequest.RequestCompletedEventArgs args = (IndexIORequest.RequestCompletedEventArgs)state;
            string filename = _filesystem_io.GetNextDataFileName(args.DataPath, args.DataFileInformation);
            string dest_pathname = Path.Combine(args.DataPath, filename);
            FileSystemIO fsio = new FileSystemIO();

            args.Result.Set(fsio.CopyFile(args.DataFileInformation.Datafilename, dest_pathname, true));

            string source_filename = string.Empty;
            if (args.Result.IsSuccess == false) {
                string copy_error = string.Empty;
                // The second attempt returns a code: 0 means success, 2 is recorded as a
                // "datapath" copy error, and any other value as "source", with the error text as
                // the message.
                int code = fsio.CopyWithSourceError(args.DataFileInformation.Datafilename, dest_pathname, true, out copy_error);

                args.Result.Set(code == 0);
                
                if (args.Result.IsSuccess == false) {
                    args.Result.Properties.Set("copyerror", code == 2 ? "datapath" : "source");
                    args.Result.Message = copy_error;
                }
            }

            // Captured before Datafilename is renamed below, so the report names the file copied
            // from.
            source_filename = args.DataFileInformation.Datafilename;

            if (args.Result.IsSuccess == true) {
                // Before EndAddDataFile, the info switches to the new name inside the datapath.
                args.DataFileInformation.Datafilename = filename;
                LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
                request.DataPath = args.DataPath;
                request.Action = RequestAction.EndAddDataFile;
                request.State = args.DataFileInformation;
                request.WillWaitForResult = true;
                _index_io_request.AddRequest(request);

                // Waits a fixed 60 s. If EndAddDataFile fails, Result is set to failure and no
                // "datafile" property is added.
                IOResult result = request.WaitForResult(60000);

                if (result.IsSuccess == true) {
                    args.Result.Properties.Set("datafile", filename);
                } else {
                    args.Result.Set(false);
                    args.Result.Message = result.Message;
                }
            } else {
                // Logged only when the copy failed; EndAddDataFile is not sent in that case.
                _WriteToLog(LoggingBase.LogActivityType.Error, "BeginAddADataFile, RequestCompleted Event, Copy failed, source : " + args.DataFileInformation.Datafilename + ", destination : " + dest_pathname);
            }

            // Reached on every path, so every add that got this far reports exactly once, whether
            // it succeeded or failed.
            _SetAutoResetResult(source_filename, args.Result);
        }

        /// <summary>
        /// Deletes the data file with the given id from the datapath. With wait false, the request
        /// is only queued and the returned result is NotSet.
        /// </summary>
        public IOResult DeleteDataFile(string datapath, int id, bool wait) {
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.DataPath = datapath;
            request.Action   = RequestAction.DeleteDataFile;
            request.State    = id;
            // Without wait the request is only queued and the result stays NotSet.
            request.WillWaitForResult = wait;
            _index_io_request.AddRequest(request);

            IOResult result = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
            if (wait == true) {
                result = request.WaitForResult(this.RequestTimeout);
            }

            // IsSuccessOrNotSet keeps the no-wait case, which stays NotSet, out of the error log.
            if (result.IsSuccessOrNotSet == false) {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "DeleteDataFile", "Failed to delete data id : " + id.ToString() + ", from datapath : " + datapath + ", message : " + result.Message);
            }

            return result;
        }

        /// <summary>
        /// Waits a fixed 4000 ms instead of RequestTimeout; a failure is logged with the handler's
        /// message.
        /// </summary>
        public IOResult UpdateSystemTableUnchecked(string data_pathname, LowLevel.IndexIO.SystemTable system_table) {
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.DataPath = data_pathname;
            request.Action   = RequestAction.UpdateSystemTableUnchecked;
            request.State    = system_table;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);

            IOResult result = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
            result = request.WaitForResult(4000);

            if (result.IsSuccess == false) {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "UpdateSystemTableUnchecked", "datapath : " + data_pathname + ", message : " + result.Message);
            }

            return result;
        }

        /// <summary>
        /// Also uses a fixed 4000 ms wait; the failure log carries no message text.
        /// </summary>
        public IOResult ForceReloadSystemTable(string data_pathname) {
            LowLevel.IndexIORequest request = new LowLevel.IndexIORequest();
            request.DataPath = data_pathname;
            request.Action = RequestAction.ForceReloadSystemTable;
            request.WillWaitForResult = true;
            _index_io_request.AddRequest(request);

            IOResult result = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
            result = request.WaitForResult(4000);

            if (result.IsSuccess == false) {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "ForceReloadSystemTable", "datapath : " + data_pathname + ", Failed");
            }

            return result;
        }
    }
}
