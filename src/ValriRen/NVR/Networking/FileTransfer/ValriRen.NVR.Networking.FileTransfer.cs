/*
 * Uploads a local file to a remote service in chunks, and schedules such uploads to start at set
 * times. FileUpload reads through BinaryFileTransfer and opens a remote write with the first
 * chunk. It streams later chunks with WriteFileNext, raising a progress event after each
 * successful write, then checks completeness, closes both ends and raises one completion event.
 * TransferRate turns percentage done and elapsed time into rate and time-remaining strings.
 * FileTransferManager's one-second timer calls QueueStart on each ITransfer once its start time
 * passes, and drops it once it has started and stopped transferring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Networking;
using ValriRen.WCF.Utilities;
using System.Diagnostics;
using System.Threading;
using ValriRen.Utilities;

namespace ValriRen.NVR.Networking.FileTransfer
{
    public class FileUpload : ITransfer
    {
        #region Private members
        private BinaryFileTransfer _bt = new BinaryFileTransfer();
        /// <summary>
        /// State stored by Start for a later QueueStart; null when nothing is waiting.
        /// </summary>
        private object _queued_state = null;
        /// <summary>
        /// Set before an upload begins; _DoUploadComplete clears it on every path through the
        /// upload procedure.
        /// </summary>
        private bool _upload_in_progress = false;
        /// <summary>
        /// Reset to false when each upload starts, so only Cancel calls made after that point stop
        /// it.
        /// </summary>
        private bool _cancel = false;
        private object _sync_cancel = new object();
        private TransferRate _transfer_rate = new TransferRate();
        /// <summary>
        /// Replaced by the connection's own client when one is supplied, so later calls such as
        /// ExecuteFile then go through that client.
        /// </summary>
        WCFClientHelper<IDataRequest> _client;

        /// <summary>
        /// Example: 64000 of 256000 bytes read gives (64000 / 256000) * 100 = 25; results above 100
        /// are clamped.
        /// </summary>
        private int _CalcPercentage(long file_size, long progress)
        {
            int percentage = (int)(((float)progress / (float)file_size) * 100F);
            if (percentage > 100)
                percentage = 100;
            return percentage;
        }

        /// <summary>
        /// Opens the remote write and sends the first chunk. The returned FindID names the remote
        /// file for WriteFileNext, IsWriteComplete and CloseWrite. A call that CallProcedure
        /// reports as failed becomes a result with Success false and a prefixed message.
        /// </summary>
        private FindFirstInformation _RemoteWriteFileFirst(string filename, byte[] data, bool overwrite, string referenceid, long file_size)
        {
            FindFirstInformation result = new FindFirstInformation();
            var r = _client.CallProcedure<FindFirstInformation>(delegate (IDataRequest service)
            {
                return service.WriteFileFirst(filename, data, overwrite, referenceid, file_size);
            });
            if (r.IsSuccess)
            {
                result = r.ResultData;
            }
            else
            {
                result.Success = false;
                result.ErrorMessage = "Remote Write ERROR : " + r.ExtendedMessage;
            }

            return result;
        }
        /// <summary>
        /// Same failure mapping as _RemoteWriteFileFirst, applied to each later chunk.
        /// </summary>
        private FindNextInformation _RemoteWriteFileNext(string fileid, byte[] data)
        {
            FindNextInformation result = new FindNextInformation();
            var r = _client.CallProcedure<FindNextInformation>(delegate (IDataRequest service)
            {
                return service.WriteFileNext(fileid, data);
            });
            if (r.IsSuccess)
            {
                result = r.ResultData;
            }
            else
            {
                result.Success = false;
                result.ErrorMessage = "Remote Write ERROR : " + r.ExtendedMessage;
            }

            return result;
        }
        /// <summary>
        /// Raises TransferComplete only when a handler is attached, but clears _upload_in_progress
        /// in every case so the instance can start again. Execute is forced false on failure.
        /// PercentageDone is set to 100 first, so the reported rate spreads the whole file size
        /// over the total elapsed time.
        /// </summary>
        private void _DoUploadComplete(bool success, string error_message, string destination_filename, string reference_id, bool execute)
        {
            if (this.TransferComplete != null)
            {
                TransferCompleteEventArgs e = new TransferCompleteEventArgs();
                e.RefernceID = reference_id;
                e.Success = success;
                e.FileName = destination_filename;
                e.Execute = success == true ? execute : false;
                e.FileSize = _transfer_rate.FileSize;
                if (e.Success == false)
                    e.ErrorMessage = error_message;
                else
                    e.ErrorMessage = "Upload Successfull";
                _transfer_rate.PercentageDone = 100;
                e.TransferRate = _transfer_rate.GetRate();
                this.TransferComplete(this, e);
            }
            _upload_in_progress = false;
        }
        #endregion

        /// <summary>
        /// _client starts unconfigured; _ThreadProcUploadFile fills in its address, port and
        /// service name for each upload.
        /// </summary>
        public FileUpload()
        {
            _bt.DefaultBufferSize = 128000;
            ReferenceID = string.Empty;
            _client = new WCFClientHelper<IDataRequest>();
        }
        #region ITransfer Members
        
        public string ReferenceID { get; set; }

        public event TransferProgressDelegate TransferProgress;

        public event TransferCompletedDelegate TransferComplete;

        /// <summary>
        /// Only sets the flag; the upload loop checks it between chunks, so the chunk in flight
        /// still completes.
        /// </summary>
        public void Cancel()
        {
            lock (_sync_cancel)
            {
                _cancel = true;
            }
        }
        private bool _IsCancelled()
        {
            bool result = false;
            lock (_sync_cancel)
            {
                result = _cancel;
            }
            return result;
        }
        /// <summary>
        /// Returns the file detail's ID when an upload is started or stored. Returns an empty
        /// string when an upload is already running or no local file name is given. With
        /// start_upload_immediately true the upload runs on a thread-pool thread; otherwise the
        /// state waits for QueueStart.
        /// </summary>
        public string Start(FileTransferDetails file_details, bool start_upload_immediately, bool execute)
        {
            ReferenceID = string.Empty;
            if (_upload_in_progress == false)
            {
                TransferStateInformation state = new TransferStateInformation();
                _queued_state = null;
                state.FileDetail = file_details;
                state.Connection = file_details.Connection;
                state.Execute = execute;

                if (state.FileDetail != null && string.IsNullOrEmpty(state.FileDetail.LocalFilename) == false)
                {
                    ReferenceID = state.FileDetail.ID;
                    if (start_upload_immediately == true)
                    {
                        _upload_in_progress = true;
                        ThreadPool.QueueUserWorkItem(new WaitCallback(_ThreadProcUploadFile), state);
                    }
                    else
                    {
                        _queued_state = state;
                    }
                }
            }
            return ReferenceID;
        }
        /// <summary>
        /// Runs the stored upload synchronously on the calling thread, so it returns only when the
        /// upload ends. FileTransferManager calls it from its timer callback. _queued_state is left
        /// in place afterwards.
        /// </summary>
        public void QueueStart()
        {
            if (_upload_in_progress == false)
            {
                if (_queued_state != null)
                {
                    _upload_in_progress = true;
                    _ThreadProcUploadFile(_queued_state);
                }
            }
        }
        public bool IsTransferring()
        {
            return _upload_in_progress;
        }

        /// <summary>
        /// With a blank name, falls back to the queued upload's remote file name, if any. Returns
        /// true only when the call succeeds and the service returns a null or empty string; any
        /// returned text counts as failure.
        /// </summary>
        public bool ExecuteFile(string filename)
        {
            bool result = false;

            if (string.IsNullOrWhiteSpace(filename))
            {
                if (_queued_state != null)
                {
                    filename = ((TransferStateInformation)_queued_state).FileDetail.RemoteFilename;
                }
            }

            var r = _client.CallProcedure<string>(delegate (IDataRequest service) { return service.ExecuteFile(filename); });
            if (r.IsSuccess == true)
                result = string.IsNullOrEmpty(r.ResultData);

            return result;
        }

        #endregion

        /// <summary>
        /// Runs one complete upload: choose the client, read and send the first chunk, loop over
        /// the rest, then check completeness and close both sides. Each early failure reports
        /// through _DoUploadComplete with a prefixed error and an empty file name.
        /// </summary>
        private void _ThreadProcUploadFile(object state)
        {
            _upload_in_progress = true;
            _cancel = false;
            TransferStateInformation file_detail = (TransferStateInformation)state;
            // A client carried on the connection is used as is. Otherwise the instance's own
            // client is pointed at the host and port from the file details.
            if (file_detail.Connection.Client != null)
                _client = file_detail.Connection.Client;
            else
            {
                _client.IPAddress = file_detail.FileDetail.Connection.Host;
                _client.Port = file_detail.FileDetail.Connection.Port;
                _client.ServiceName = ValriRen.NVR.Utilities.General.WCFServiceName();
            }

            if (_client.IsConnected() == true)
            {
                FindFirstInformation first = _bt.ReadFirst(file_detail.FileDetail.LocalFilename, file_detail.FileDetail.ID);
                // An empty first chunk is reported as a read error, so a zero-length file never
                // opens a remote write.
                if (first.Success == true && first.FileData.Length > 0)
                {
                    _transfer_rate.StartTime = DateTime.Now;
                    FindFirstInformation first_write = this._RemoteWriteFileFirst(file_detail.FileDetail.RemoteFilename, first.FileData, true, file_detail.FileDetail.ID, first.FileSize);
                    if (first_write.Success == true)
                    {
                        // One args object is reused for every progress event.
                        // _transfer_rate.FileSize is assigned only inside this handler check, and
                        // _DoUploadComplete later reports that value.
                        TransferProgressEventArgs ev = new TransferProgressEventArgs();
                        if (this.TransferProgress != null)
                        {
                            _transfer_rate.FileSize = first.FileSize;
                            ev.RefernceID = file_detail.FileDetail.ID;
                            ev.FileSize = first.FileSize;
                            ev.PercentageDone = this._CalcPercentage(first.FileSize, _bt.GetReadLength(first.FindID));
                            _transfer_rate.PercentageDone = ev.PercentageDone;
                            ev.TransferRate = _transfer_rate.GetRate();
                            ev.TimeRemaining = _transfer_rate.GetTimeRemaining();
                            this.TransferProgress(this, ev);
                        }

                        // Seeded with Success true so the loop runs at least once. It ends when a
                        // local read fails, a chunk comes back empty, a remote write fails or a
                        // cancel is seen.
                        FindNextInformation next = new FindNextInformation();
                        next.Success = true;
                        while (next.Success == true)
                        {
                            next = _bt.ReadNext(first.FindID);
                            if (next.Success == true && _IsCancelled() == false)
                            {
                                // An empty chunk stops the loop without setting an error message.
                                if (next.FileData.Length > 0)
                                {
                                    FindNextInformation next_write = _RemoteWriteFileNext(first_write.FindID, next.FileData);
                                    if (next_write.Success == true)
                                    {
                                        if (this.TransferProgress != null)
                                        {
                                            ev.RefernceID = file_detail.FileDetail.ID;
                                            ev.FileSize = first.FileSize;
                                            ev.PercentageDone = this._CalcPercentage(first.FileSize, _bt.GetReadLength(first.FindID));
                                            _transfer_rate.PercentageDone = ev.PercentageDone;
                                            ev.TransferRate = _transfer_rate.GetRate();
                                            ev.TimeRemaining = _transfer_rate.GetTimeRemaining();
                                            this.TransferProgress(this, ev);
                                        }
                                    }
                                    else
                                    {
                                        next.Success = false;
                                        next.ErrorMessage = "Remote Write ERROR : " + next_write.ErrorMessage;
                                    }
                                }
                                else
                                {
                                    next.Success = false;
                                }
                            }
                            else
                            {
                                // Reached on a failed read or a seen cancel. A failed read already
                                // has Success false, so only its message is prefixed; a cancel
                                // replaces the message and forces Success false even after a good
                                // read.
                                if (_IsCancelled() == false)
                                    next.ErrorMessage = "Local Read ERROR : " + next.ErrorMessage;
                                else
                                {
                                    next.Success = false;
                                    next.ErrorMessage = "User Cancelled Download";
                                }
                            }
                        }

                        // Success is decided by the remote completeness check against the original
                        // size, not by how the loop ended. The inverse of that answer is passed to
                        // CloseWrite, and the local reader is closed afterwards.
                        bool write_complete = this._RemoteIsWriteComplete(first_write.FindID, first.FileSize);
                        _client.CallProcedure(delegate (IDataRequest service)
                        {
                            service.CloseWrite(first_write.FindID, !write_complete);
                        });
                        this._bt.CloseRead(first.FindID);

                        _DoUploadComplete(write_complete, next.ErrorMessage, file_detail.FileDetail.LocalFilename, file_detail.FileDetail.ID, file_detail.Execute);
                    }
                    else
                    {
                        _DoUploadComplete(false, "Local Write ERROR : " + first_write.ErrorMessage, string.Empty, file_detail.FileDetail.ID, file_detail.Execute);
                    }
                }
                else
                {
                    _DoUploadComplete(false, "Local Read ERROR : " + first.ErrorMessage, string.Empty, file_detail.FileDetail.ID, file_detail.Execute);
                }
            }
            else
                _DoUploadComplete(false, "Connection ERROR : " + _client.ErrorMessage, string.Empty, file_detail.FileDetail.ID, file_detail.Execute);
        }
        /// <summary>
        /// Returns false when the remote call fails as well as when the service reports the write
        /// incomplete.
        /// </summary>
        private bool _RemoteIsWriteComplete(string referenceid, long file_size)
        {
            FindFirstInformation result = new FindFirstInformation();
            bool is_complete = false;
            var r = _client.CallProcedure<bool>(delegate (IDataRequest service)
            {
                return service.IsWriteComplete(referenceid, file_size);
            });
            if (r.IsSuccess)
            {
                is_complete = r.ResultData;
            }
            else
            {
                result.Success = false;
                result.ErrorMessage = "Remote Write ERROR : " + r.ExtendedMessage;
            }

            return is_complete;
        }
    }
    public class TransferProgressEventArgs : EventArgs
    {
        public TransferProgressEventArgs() { }
        public long FileSize { get; set; }
        public int PercentageDone { get; set; }
        public string RefernceID { get; set; }
        public string TransferRate { get; set; }
        public string TimeRemaining { get; set; }
    }
    /// <summary>
    /// _DoUploadComplete sets Execute true only for a successful upload that requested execution.
    /// </summary>
    public class TransferCompleteEventArgs : EventArgs
    {
        public TransferCompleteEventArgs()
        {
            Execute = false;
        }
        public long FileSize { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string FileName { get; set; }
        public string RefernceID { get; set; }
        public bool Execute { get; set; }
        public string TransferRate { get; set; }
    }
    public class FileTransferDetails
    {
        public ConnectionInformation Connection { get; set; }
        public string ID { get; set; }
        public string RemoteFilename { get; set; }
        public string LocalFilename { get; set; }
    }
    public class TransferStateInformation
    {
        public TransferStateInformation()
        {
            Execute = false;
            BufferSize = 0;
        }
        public ConnectionInformation Connection { get; set; }
        public FileTransferDetails FileDetail { get; set; }
        public bool Execute { get; set; }
        public int BufferSize { get; set; }
    }
    /// <summary>
    /// Estimates throughput from whole-percent progress rather than counted bytes. Example:
    /// FileSize 1,000,000 at 40% after 8 seconds gives 400,000 bytes done and 50,000 bytes per
    /// second, so (1,000,000 - 400,000) / 50,000 = 12 seconds remain.
    /// </summary>
    public class TransferRate
    {
        public TransferRate()
        {
            FileSize = 0;
            // StartTime defaults to construction time; FileUpload resets it just before the first
            // remote write.
            StartTime = DateTime.Now;
            PercentageDone = 0;
        }
        public DateTime StartTime { get; set; }
        public long FileSize { get; set; }
        public int PercentageDone { get; set; }

        public string GetTimeRemaining()
        {
            string result = "Unknown";
            double seconds = 0;
            // Both FileSize and PercentageDone must be positive; otherwise "Unknown" is returned.
            if (FileSize > 0 && PercentageDone > 0)
            {
                seconds = ((double)FileSize - CalcBytesTransferred()) / CalcBytesPerSecond();
                result = ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.SecondsToString((int)seconds);
            }
            return result;
        }

        private double CalcBytesTransferred()
        {
            double result = FileSize * ((double)PercentageDone / 100);
            return result;
        }

        /// <summary>
        /// Returns 0 when size or percentage is zero or no time has elapsed, and GetRate turns that
        /// 0 into "Unknown".
        /// </summary>
        private double CalcBytesPerSecond()
        {
            double result = 0;

            if (FileSize > 0)
            {
                TimeSpan t = DateTime.Now - StartTime;

                if (PercentageDone > 0)
                {
                    double bytes_transferred = CalcBytesTransferred();
                    if (t.TotalSeconds > 0)
                        result = bytes_transferred / t.TotalSeconds;
                }
            }
            return result;
        }
        public string GetRate()
        {
            string result = "Unknown";
            double data_rate = CalcBytesPerSecond();

            if (data_rate > 0)
            {
                result = ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(Convert.ToInt64(data_rate));
            }
            return result;
        }
    }

    /// <summary>
    /// A transfer stays listed until it has been started and reports it is no longer transferring,
    /// or until it is cancelled.
    /// </summary>
    public class FileTransferManager
    {
        private class FileTransferProperties
        {
            public FileTransferProperties(ITransfer file_transfer, DateTime start_time)
            {
                Transfer = file_transfer;
                StartTime = start_time;
            }
            public ITransfer Transfer { get; set; }
            public DateTime StartTime { get; set; }
            public bool Started { get; set; }
        }

        #region Private members
        List<FileTransferProperties> _transfers = new List<FileTransferProperties>();
        private object _sync = new object();
        System.Threading.Timer _t;
        /// <summary>
        /// First seven characters of a new GUID, used only to tag this instance's debug output.
        /// </summary>
        private string _id = string.Empty;
        /// <summary>
        /// 0 when idle and 1 while a tick does its bookkeeping. It is swapped with Interlocked so
        /// that overlapping ticks skip instead of queuing on the lock.
        /// </summary>
        private int _is_busy = 0;
        #endregion

        public FileTransferManager()
        {
            _id = System.Guid.NewGuid().ToString().Substring(0, 7);
            // First tick after 1000 ms, then every 1000 ms, each on a thread-pool thread.
            _t = new Timer(new TimerCallback(_t_cb), null, 1000, 1000);
        }

        #region Public methods
        public void Add(ITransfer file_transfer, DateTime start_time)
        {
            lock (_sync)
            {
                Debug.WriteLine(_id + " - lock in : Add");
                _transfers.Add(new FileTransferProperties(file_transfer, start_time));
                Debug.WriteLine(_id + " - lock out : Add");
            }
        }
        private void _t_cb(object state)
        {
            List<FileTransferProperties> starts = new List<FileTransferProperties>();
            // A tick arriving while the flag is held does nothing, and its starts list stays
            // empty.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                lock (_sync)
                {
                    Debug.WriteLine(_id + " - lock in : _t_cb");
                    List<FileTransferProperties> contains = new List<FileTransferProperties>();
                    foreach (var transfer in _transfers)
                    {
                        // This test runs before the start test, so an entry started in this tick
                        // is not checked for removal until a later tick. QueueStart runs only
                        // after the lock is released, so checking it now would find it not yet
                        // transferring.
                        if (transfer.Started == true)
                            contains.Add(transfer);
                        if (DateTime.Now >= transfer.StartTime && transfer.Started == false)
                        {
                            transfer.Started = true;
                            starts.Add(transfer);
                        }
                    }
                    // Removal happens in a second pass because the first loop is still enumerating
                    // _transfers.
                    foreach (var transfer in contains)
                    {
                        if (transfer.Transfer.IsTransferring() == false && _transfers.Contains(transfer) == true)
                        {
                            _transfers.Remove(transfer);
                        }
                    }
                }
                Debug.WriteLine(_id + " - lock out : _t_cb");
                // Keeps the busy flag set for a further 500 ms, so ticks arriving in that window
                // are skipped.
                Thread.Sleep(500);
                _is_busy = 0;
            }
            // QueueStart is called outside the lock. For FileUpload it runs the whole upload on
            // this timer thread, and because the busy flag is already cleared, later ticks
            // continue meanwhile.
            foreach (var transfer in starts)
                transfer.Transfer.QueueStart();
        }
        /// <summary>
        /// Cancels every entry with a matching reference ID but removes only the last one found.
        /// </summary>
        public void Cancel(string reference_id)
        {
            lock (_sync)
            {
                Debug.WriteLine(_id + " - lock in : Cancel");
                int? remove_index = null;
                for (int i = 0; i < _transfers.Count; i++)
                {
                    if (_transfers[i].Transfer.ReferenceID == reference_id)
                    {
                        _transfers[i].Transfer.Cancel();
                        remove_index = i;
                    }
                }
                if (remove_index.HasValue == true)
                {
                    _transfers.RemoveAt(remove_index.Value);
                }
                Debug.WriteLine(_id + " - lock out : Cancel");
            }
        }
        public void CancelAll()
        {
            lock (_sync)
            {
                Debug.WriteLine(_id + " - lock in : CancelAll");
                foreach (var transfer in _transfers)
                {
                    transfer.Transfer.Cancel();
                }
                _transfers.Clear();
                Debug.WriteLine(_id + " - lock out : CancelAll");
            }
        }
        /// <summary>
        /// An entry that has not started yet counts as transferring, so the answer stays true from
        /// Add until every entry has run and been removed.
        /// </summary>
        public bool IsTransferring()
        {
            bool result = false;
            lock (_sync)
            {
                Debug.WriteLine(_id + " - lock in : IsTransferring NO PARAM");
                foreach (var transfer in _transfers)
                {
                    if (transfer.Transfer.IsTransferring() == true || transfer.Started == false)
                    {
                        result = true;
                        break;
                    }
                }
                Debug.WriteLine(_id + " - lock out : IsTransferring NO PARAM");
            }
            return result;
        }
        /// <summary>
        /// Answers for the first entry with that ID, and returns false when none matches, including
        /// once the timer has removed a finished entry.
        /// </summary>
        public bool IsTransferring(string reference_id)
        {
            bool result = false;
            lock (_sync)
            {
                Debug.WriteLine(_id + " - lock in : IsTranferring PARAM");
                foreach (var transfer in _transfers)
                {
                    if (transfer.Transfer.ReferenceID == reference_id)
                    {
                        result = (transfer.Transfer.IsTransferring() || transfer.Started == false);
                        break;
                    }
                }
                Debug.WriteLine(_id + " - lock out : IsTranferring PARAM");
            }
            return result;
        }
        #endregion
    }
}
