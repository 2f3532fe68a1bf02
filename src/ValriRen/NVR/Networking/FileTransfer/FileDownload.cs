/*
 * Downloads one remote file chunk by chunk into a local file over a WCF data-request client, and
 * reports progress and the final result through events. Start records the request and either hands
 * it to the thread pool or keeps it for QueueStart, which runs it on the caller's thread. The
 * worker sets up the client, requests a buffer size, and reads the first block and the file size.
 * It then fetches numbered chunks until all are written, a read or write fails, or Cancel is seen.
 * Each finished path calls _DoDownloadComplete, which raises TransferComplete and clears the
 * in-progress flag that blocks a second start.
 */
using System;
using System.Threading;
using System.IO;

using System.Diagnostics;

namespace ValriRen.NVR.Networking.FileTransfer {
    public class FileDownload : ITransfer {
        public event TransferProgressDelegate TransferProgress;
        public event TransferCompletedDelegate TransferComplete;

        public string ReferenceID { get; set; }
        /// <summary>
        /// The number of attempts _RemoteReadFileNext makes for each chunk, counting the first. A
        /// value of 0 or less means the service is never called, and each chunk read returns a new
        /// FindNextInformation with Success false.
        /// </summary>
        public int MaximumRetriesOnTransferError { get; set; }

        /// <summary>
        /// Replaced by the connection's own client when one is supplied. Otherwise _DownloadFile
        /// configures it from the connection's host and port.
        /// </summary>
        private ValriRen.WCF.Utilities.WCFClientHelper<IDataRequest> _client;
        /// <summary>
        /// The local writer. The handle returned by WriteFirst identifies the open destination file
        /// for WriteNext, GetWriteLength, IsWriteComplete and CloseWrite.
        /// </summary>
        private ValriRen.NVR.Utilities.BinaryFileTransfer _bt = new Utilities.BinaryFileTransfer();
        /// <summary>
        /// Request saved by Start when start_immediately is false, for QueueStart to run. Every
        /// Start accepted while idle first sets this to null, so a later Start replaces an earlier
        /// queued request.
        /// </summary>
        private object _queued_state = null;
        /// <summary>
        /// Set before the work begins and cleared by _DoDownloadComplete. Start and QueueStart do
        /// nothing while it is true.
        /// </summary>
        private bool _download_in_progress = false;
        private bool _cancel = false;
        /// <summary>
        /// Lock shared by Cancel, which runs on the caller's thread, and _IsCancelled, which the
        /// worker polls between chunks.
        /// </summary>
        private object _sync_cancel = new object();
        /// <summary>
        /// Accumulates the start time, file size and percentage so that progress and completion
        /// events can report a rate and a time remaining.
        /// </summary>
        private TransferRate _transfer_rate = new TransferRate();

        public FileDownload() {
            ReferenceID = String.Empty;
            _client = new ValriRen.WCF.Utilities.WCFClientHelper<IDataRequest>();
            MaximumRetriesOnTransferError = 10;
        }

        /// <summary>
        /// Only sets a flag. The worker checks it after each chunk read returns, so a read already
        /// in flight still finishes its remote call; that chunk is then discarded and the loop
        /// ends.
        /// </summary>
        public void Cancel() {
            lock (_sync_cancel) {
                _cancel = true;
                
            }
        }

        private bool _IsCancelled() {
            bool cancel = false;

            lock (_sync_cancel) {
                cancel = _cancel;
            }

            return cancel;
        }

        /// <summary>
        /// Does nothing while a download runs. progress must not be null, because its ID and
        /// Connection are read before any check. A null FileDetail or an empty RemoteFilename
        /// leaves nothing started or queued, and no event is raised.
        /// </summary>
        public void Start(FileTransferDetails progress, int buffer_size, bool start_immediately) {
            
            if (!_download_in_progress) {
                
                // Stored here so the exception path in _ThreadProcDownloadFile can still report
                // which request failed.
                ReferenceID = progress.ID;
                TransferStateInformation state = new TransferStateInformation();

                _queued_state = null;

                state.FileDetail = progress;
                state.Connection = progress.Connection;
                state.BufferSize = buffer_size;

                if (state.FileDetail != null && !String.IsNullOrEmpty(state.FileDetail.RemoteFilename)) {
                    if (start_immediately) {
                        // Set before queuing, so a second Start is rejected even before the worker
                        // thread has begun.
                        _download_in_progress = true;
                        ThreadPool.QueueUserWorkItem(_ThreadProcDownloadFile, state);
                    }
                    else
                        _queued_state = state;
                }
            }
        }

        /// <summary>
        /// Runs the queued request synchronously on the calling thread and returns only when the
        /// download has ended. This method does not clear _queued_state.
        /// </summary>
        public void QueueStart() {
            if (!_download_in_progress) {
                if (_queued_state != null) {
                    _download_in_progress = true;
                    _ThreadProcDownloadFile(_queued_state);
                }
            }

        }

        /// <summary>
        /// Uses a float ratio times 100, truncated toward zero and capped at 100. For a 10,000-byte
        /// file, 2,500 bytes gives 25 and 9,999 bytes gives 99.
        /// </summary>
        private int _CalcPercentage(long file_size, long progress) {
            int percentage = (int)( ((float)progress / (float)file_size) *  100);
            if (percentage > 100)
                percentage = 100;

            return percentage;
        }

        /// <summary>
        /// Makes one call with no retry. If the service call fails, the result has Success false
        /// and the service's extended message. If the call succeeds, the server's object is
        /// returned unchanged, and its own Success may still be false.
        /// </summary>
        private FindFirstInformation _RemoteReadFileFirst(string filename, string referenceid) {
            FindFirstInformation find_info = new FindFirstInformation();
            var result = _client.CallProcedure<FindFirstInformation>(service => service.ReadFileFirst(filename, referenceid));

            if (result.IsSuccess)
                find_info = result.ResultData;
            else {
                find_info.Success = false;
                find_info.ErrorMessage = "Remote Read ERROR : " + result.ExtendedMessage;
            }

            return find_info;
        }

        private FindNextInformation _RemoteReadFileNext(string fileid) {
            return _RemoteReadFileNext(-1, fileid);
        }
        
        /// <summary>
        /// Retries only when the call did not return RequestSuccess and the client still reports a
        /// connection. A successful read, a reply that reports failure, or a lost connection ends
        /// the loop at once. For example, with 10 attempts allowed and the connection still up, ten
        /// failed requests make ten calls and return the last error.
        /// </summary>
        private FindNextInformation _RemoteReadFileNext(int chunk_position, string fileid) {

            FindNextInformation find_info = new FindNextInformation();
            int retries = MaximumRetriesOnTransferError;

            while (retries > 0) {

                bool exception_raised = false;
                retries--;

                var result = _client.CallProcedure<FindNextInformation>(service => service.ReadFileNextByChunk(chunk_position, fileid));

                if (result.IsSuccess) {
                    find_info = result.ResultData;
                    if (find_info.Success)
                        find_info.ErrorMessage = String.Empty;
                }
                else {
                    if (result.Result != ValriRen.WCF.Utilities.ServiceResultType.RequestSuccess)
                        exception_raised = true;

                    find_info.Success = false;
                    find_info.ErrorMessage = "Remote Read ERROR : " + result.ExtendedMessage + "_client : " + _client.ErrorMessage;
                }

                if (find_info.Success)
                    retries = 0;

                if (!find_info.Success) {
                    if (!exception_raised)//Only retry if its a connection problem.
                        retries = 0;
                    else {
                        // Checks the connection before another attempt is used. If the connection
                        // is gone, the loop stops and the message names the connection failure.
                        if (!_client.IsConnected()) {
                            retries = 0;
                            find_info.ErrorMessage = "Connection Failed On Retry, " + _client.ErrorMessage;
                        }
                    }
                }
            }

            return find_info;
        }

        /// <summary>
        /// On failure, deletes the destination file; callers that never opened a file pass an empty
        /// name, so nothing is deleted. TransferComplete is raised only if it has subscribers. The
        /// in-progress flag is cleared last, so a handler still sees IsTransferring as true.
        /// </summary>
        private void _DoDownloadComplete(bool success, string error_message, string destination_filename, string reference_id) {
            if (!success) {
                _DeleteFile(destination_filename);
            }

            if (TransferComplete != null) {
                TransferCompleteEventArgs complete = new TransferCompleteEventArgs();

                complete.Success = success;
                complete.FileName = destination_filename;
                complete.RefernceID = reference_id;
                complete.FileSize = _transfer_rate.FileSize;

                if (!complete.Success)
                    complete.ErrorMessage = error_message;
                else
                    complete.ErrorMessage = "Download Successfull";

                // Marks the transfer as finished for the rate calculation, whether or not it
                // succeeded.
                _transfer_rate.PercentageDone = 100;
                complete.TransferRate = _transfer_rate.GetRate();

                TransferComplete(this, complete);
            }

            _download_in_progress = false;
        }

        /// <summary>
        /// Best effort: any exception from the existence check or the delete is caught and ignored,
        /// so completion reporting still goes ahead.
        /// </summary>
        private void _DeleteFile(string destination_filename) {
            if (!String.IsNullOrEmpty(destination_filename)) {
                try {
                    if (File.Exists(destination_filename))
                        File.Delete(destination_filename);
                }
                catch (Exception) {
 
                }
            }
        }

        

        public bool IsTransferring() {
            return _download_in_progress;
        }

        /// <summary>
        /// Exceptions end the download as failed. TransferComplete is raised and IsTransferring
        /// becomes false.
        /// </summary>
        private void _ThreadProcDownloadFile(object state) {

            try {
                _DownloadFile(state);
            }
            catch (Exception ex) {
                // A second failure, for example one thrown by a TransferComplete handler, is
                // caught and ignored. The finally block clears the flag in either case.
                try {
                    _DoDownloadComplete(false, "Download ERROR : " + ex.Message, String.Empty, ReferenceID);
                }
                catch (Exception) {
                }
                finally {
                    _download_in_progress = false;
                }
            }
        }

        /// <summary>
        /// Only positive sizes are sent. The service's reply is not inspected, so a refused size
        /// does not stop the download.
        /// </summary>
        private void _RequestSetBufferSize(string fileid, int buffer_size){
            
            if (buffer_size > 0) {
                var result = _client.CallProcedure(service => service.SetFileTransferBufferSize(fileid, buffer_size));
            }
        }
        
        private void _DownloadFile(object state) {
            _download_in_progress = true;
            // Cleared at the start of every run, so a Cancel issued before the worker begins has
            // no effect on this download.
            _cancel = false;

            TransferStateInformation transfer_state = (TransferStateInformation)state;

            // A client supplied with the connection replaces the field, so this instance keeps
            // using that client for later downloads too.
            if (transfer_state.Connection.Client != null)
                _client = transfer_state.Connection.Client;
            else {
                _client.IPAddress = transfer_state.FileDetail.Connection.Host;
                _client.Port = transfer_state.FileDetail.Connection.Port;
                _client.ServiceName = ValriRen.NVR.Utilities.General.WCFServiceName();
            }

            Debug.WriteLine(DateTime.Now.ToString() + "Connecting..");
            Debug.WriteLine("Setting custom buffer size : " + transfer_state.BufferSize.ToString());

            if (_client.IsConnected()) {
                _RequestSetBufferSize(transfer_state.FileDetail.ID, transfer_state.BufferSize);
            }

            // The connection is checked again after the buffer-size request. If it drops in
            // between, the result is a connection error rather than a read error.
            if (_client.IsConnected()) {

                Debug.WriteLine(DateTime.Now.ToString() + "Connected");
                Debug.WriteLine(DateTime.Now.ToString() + "Read first");
                FindFirstInformation first_read = _RemoteReadFileFirst(transfer_state.FileDetail.RemoteFilename, transfer_state.FileDetail.ID);
                Debug.WriteLine(DateTime.Now.ToString() + "done read first");
                // A successful first read with an empty data block is treated as a failed read.
                if (first_read.Success && first_read.FileData.Length > 0) {
                    Debug.WriteLine("File Size : " + first_read.FileSize.ToString());
                    _transfer_rate.StartTime = DateTime.Now;
                    Debug.WriteLine(DateTime.Now.ToString() + "write first");
                    FindFirstInformation write_first = _bt.WriteFirst(transfer_state.FileDetail.LocalFilename, first_read.FileData, true, transfer_state.FileDetail.ID);
                    Debug.WriteLine(DateTime.Now.ToString() + "done write first");
                    if (write_first.Success) {

                        Debug.WriteLine(DateTime.Now.ToString() + " entering TransferProgress delegate");

                        // The same event-args object is reused for every progress event. A handler
                        // that keeps a reference will see later values.
                        TransferProgressEventArgs progress = new TransferProgressEventArgs();
                        
                        if (TransferProgress != null) {
                            _transfer_rate.FileSize = first_read.FileSize;
                            progress.RefernceID = transfer_state.FileDetail.ID;
                            progress.FileSize = first_read.FileSize;
                            // The percentage comes from the bytes already written locally, not
                            // from the bytes received.
                            progress.PercentageDone = _CalcPercentage(first_read.FileSize, _bt.GetWriteLength(first_read.FindID));

                            _transfer_rate.PercentageDone = progress.PercentageDone;
                            progress.TransferRate = _transfer_rate.GetRate();
                            progress.TimeRemaining = _transfer_rate.GetTimeRemaining();
                            
                            TransferProgress(this, progress);
                        }

                        Debug.WriteLine(DateTime.Now.ToString() + " exited TransferProgress delegate");

                        FindNextInformation next_read = new FindNextInformation();
                        next_read.Success = true;

                        // The first block came from ReadFileFirst. Numbered reads start at 1 and
                        // run through first_read.Chunks inclusive, so Chunks = 3 requests chunks
                        // 1, 2 and 3.
                        int chunk_position = 1;
                        int total_chunks = first_read.Chunks;
                       

                        Debug.WriteLine("Total Chunks : " + total_chunks.ToString());
                        while (next_read.Success && chunk_position <= total_chunks) {

                            Debug.WriteLine(DateTime.Now.ToString() + " starting readnext");
                            Debug.WriteLine("chunk # :  " + chunk_position.ToString() + " of " + total_chunks.ToString());
                            next_read = _RemoteReadFileNext(chunk_position, first_read.FindID);
                            Debug.WriteLine(DateTime.Now.ToString() + " exited readnext, result : " + next_read.Success.ToString());

                            if (next_read.Success && !_IsCancelled()) {
                                // An empty chunk ends the loop with no message, and the size check
                                // after the loop then decides the result.
                                if (next_read.FileData.Length > 0) {
                                    Debug.WriteLine(DateTime.Now.ToString() + " write next, data len : " + next_read.FileData.Length.ToString());
                                    FindNextInformation write_next = _bt.WriteNext(write_first.FindID, next_read.FileData);
                                    if (write_next.Success) {
                                        if (TransferProgress != null) {
                                            progress.RefernceID = transfer_state.FileDetail.ID;
                                            progress.PercentageDone = _CalcPercentage(first_read.FileSize, _bt.GetWriteLength(write_first.FindID));

                                            _transfer_rate.PercentageDone = progress.PercentageDone;
                                            string rate = _transfer_rate.GetRate();
                                            // When the rate cannot be computed ("Unknown"), the
                                            // text shows the amount downloaded so far instead.
                                            progress.TransferRate = (rate == "Unknown") ? ValriRen.Utilities.StringManipulation.SizeMeasurementToStringConversions.FileSizeToString(_bt.GetWriteLength(write_first.FindID)) + " Downloaded..." : rate;
                                            progress.TimeRemaining = _transfer_rate.GetTimeRemaining();

                                            TransferProgress(this, progress);
                                        }
                                        // The position advances only after a successful local
                                        // write, so a failed write ends the loop at the chunk
                                        // where it failed.
                                        chunk_position++;
                                    }
                                    else {
                                        next_read.Success = false;
                                        next_read.ErrorMessage = "Local Write ERROR : " + write_next.ErrorMessage;
                                    }
                                }
                                else {
                                    next_read.Success = false;
                                }
                            }//end next_read.Success
                            else {
                                // A failed read keeps the service's message with a prefix added. A
                                // cancel replaces it with the user-cancel text.
                                if (!_IsCancelled())
                                    next_read.ErrorMessage = "Remote Read ERROR : " + next_read.ErrorMessage;
                                else {
                                    next_read.Success = false;
                                    next_read.ErrorMessage = "User Cancelled Download";
                                }
                            }
                        }//end while loop

                        // Success depends only on whether the bytes written match the size from
                        // the first read, not on how the loop ended. A cancel with an incomplete
                        // file keeps the cancel message instead of the size-mismatch one.
                        bool write_complete = _bt.IsWriteComplete(write_first.FindID, first_read.FileSize);
                        if (!write_complete && !_IsCancelled())
                            next_read.ErrorMessage = "READ ERROR : Read Incompleted, File Size Mismatch";

                        Debug.WriteLine("Read complete : " + write_complete.ToString() + ", size : " + first_read.FileSize.ToString());

                        // Both the remote read handle and the local write handle are closed before
                        // completion is reported. The close result is not checked.
                        var result = _client.CallProcedure(service => service.CloseRead(first_read.FindID));
                        _bt.CloseWrite(write_first.FindID);

                        _DoDownloadComplete(write_complete, next_read.ErrorMessage, transfer_state.FileDetail.LocalFilename, transfer_state.FileDetail.ID);
                    }
                    else {
                        _DoDownloadComplete(false, "Local Write ERROR : " + write_first.ErrorMessage, String.Empty, transfer_state.FileDetail.ID);
                    }
                }
                else {
                    _DoDownloadComplete(false, "Remote Read ERROR : " + first_read.ErrorMessage, String.Empty, transfer_state.FileDetail.ID);
                }

            }//end connection.isconnected 1st
            else {
                _DoDownloadComplete(false, "Connection ERROR : " + _client.ErrorMessage, String.Empty, transfer_state.FileDetail.ID);
            }
            
        }
      
    }
}
