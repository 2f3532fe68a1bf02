/*
 * Describes one index operation (action, priority, data path and caller state) and carries its
 * completion back to the caller. A caller either subscribes to RequestCompleted, which
 * DoRequestCompleted raises on a thread-pool thread, or sets WillWaitForResult before handing the
 * request off. In the second case it then blocks in WaitForResult until the worker calls
 * SignalStopWaiting.
 */
using System;
using System.Threading;
using ValriRen.Utilities;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database.LowLevel
{
    public class IndexIORequest : LoggingBase
    {
        public class RequestCompletedEventArgs : EventArgs
        {
            public string DataPath { get; set; }
            public IndexIO.DatafileInfo DataFileInformation { get; set; }
            public IOResult Result { get; set; }
            public RequestCompletedEventArgs()
            {
            }
        }

        public string DataPath { get; set; }
        public object State { get; set; }
        public RequestPriority Priority { get; set; }
        public RequestAction Action { get; set; }
        public string ID { get; set; } // randomized string to identify the request
        public event EventHandler<RequestCompletedEventArgs> RequestCompleted;

        /// <summary>
        /// Each assignment of true creates a new, unsignalled event. It must therefore happen
        /// before the request reaches whoever calls SignalStopWaiting.
        /// </summary>
        public bool WillWaitForResult
        {
            get { return _WillWaitForResult; }
            set
            {
                _WillWaitForResult = value;
                if (_WillWaitForResult)
                {
                    _auto_reset = new ManualResetEvent(false);
                }
            }
        }
        bool _WillWaitForResult = false;
        ManualResetEvent _auto_reset = null;
        IOResult _wait_result = new IOResult();


        public IndexIORequest()
        {
            Priority = RequestPriority.Normal;
            State = null;
            Action = RequestAction.Unknown;
            // Takes the first seven characters of a GUID string, all hex digits, such as
            // "3f2a9c1". Uniqueness is not checked.
            ID = Guid.NewGuid().ToString().Substring(0, 7);
        }
        public IndexIORequest(RequestAction action, RequestPriority priority, string datapath)
        {
            this.Priority = priority;
            this.Action = action;
            this.DataPath = datapath;
            this.State = null;
            this.ID = Guid.NewGuid().ToString().Substring(0, 7);
        }

        /// <summary>
        /// Returns at once. Handlers run later on a pool thread, with no ordering against other
        /// requests.
        /// </summary>
        public void DoRequestCompleted(RequestCompletedEventArgs e)
        {

            if (RequestCompleted != null)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(_DoRequestCompleted), e);

            }
        }

        public bool IsRequestCompletedListening()
        {
            EventHandler<RequestCompletedEventArgs> del = RequestCompleted;
            return del != null;
        }

        void _DoRequestCompleted(object state)
        {
            EventHandler<RequestCompletedEventArgs> del = RequestCompleted;
            if (del != null)
            {
                del.Invoke(this, (RequestCompletedEventArgs)state);
            }
        }

        /// <summary>
        /// A timeout of -1 waits without limit. After a signal the event is disposed and the stored
        /// result returned, so waiting again needs WillWaitForResult set again. On timeout an error
        /// result is returned instead.
        /// </summary>
        public IOResult WaitForResult(int millisecondstimeout)
        {
            IOResult ret = new IOResult();
            bool signaled = _auto_reset.WaitOne(millisecondstimeout);
            if (signaled)
            {
                _auto_reset.Dispose();
                ret = _wait_result;
            }
            else
            {
                _WriteToLog(LogActivityType.Error, "WaitForResult", "IndexIORequest, Request : " + ID + ", " + Action + " timed out, timeout : " + millisecondstimeout);
                ret = new IOResult(IOResult.DatabaseResult.Error, "IndexIORequest, Request : " + Action + " timed out, timeout : " + millisecondstimeout);
            }
            return ret;
        }

        public void SignalStopWaiting(IOResult result)
        {
            // The result is stored before Set so that the woken waiter reads it.
            _wait_result = result;
            _auto_reset.Set();
        }

    }
}
