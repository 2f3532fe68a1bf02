/*
 * Buffers captured frames and status notices for one device and restarts the capture when frames
 * stop arriving. A derived engine calls Start, pushes frames and status items through Enqueue, and
 * consumers pull them with GetImageOutsideLock, which wraps each item in an ImageData with
 * connection and stream statistics. Start arms a one-second timer whose callback compares the time
 * since the last real frame with the reconnect timeouts and, once one is exceeded, runs Stop and
 * then Start. Stop and that callback share _sync_external_stop_calls, so an outside Stop blocks
 * any timer-driven restart until Start runs again.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.VideoCapture {
    public class ImageCaptureBase : LoggingBase {
        /// <summary>
        /// Non-null only while the capture is running: IsRunning reports exactly this, and
        /// _EnableActivityTimer creates it or drops it.
        /// </summary>
        private System.Threading.Timer _t_inactivity_reconnect;

        private ConcurrentQueue<CapturedData> _image_queue = new ConcurrentQueue<CapturedData>();
        /// <summary>
        /// Year 1 marks that no activity has been recorded yet, and the timer callback skips its
        /// timeout check until Start or a real frame sets a real time.
        /// </summary>
        private DateTime _last_activity = new DateTime(1, 1, 1);
        /// <summary>
        /// Total restarts since construction; it is never reset, and frames report it plus one as
        /// the connection attempt number.
        /// </summary>
        private int _reconnect_attempts_all = 0;
        /// <summary>
        /// Restarts since the last real frame; Enqueue sets it back to zero whenever a frame that
        /// is not a status notice arrives.
        /// </summary>
        private int _reconnect_attempts_sincelast = 0;
        protected string _last_error = string.Empty;
        /// <summary>
        /// When true, GetImageOutsideLock skips the queue and lets the derived _GetNextImage fill
        /// the ImageData.
        /// </summary>
        protected bool _single_call = false;
        protected bool _source_res_set = false;
        /// <summary>
        /// Selects InitialReconnectTimeoutSeconds over ReconnectTimeoutSeconds; the first real
        /// frame clears it, and a disconnect seen while not reconnecting sets it again.
        /// </summary>
        private bool _initial_connection = true;
        private bool _reconnecting = false;
        /// <summary>
        /// Set only around the timer-driven Stop, so that _Stop keeps _image_received across an
        /// automatic restart.
        /// </summary>
        private bool _reconnect_called_stop = false;
        private bool _image_received = false;
        /// <summary>
        /// 0 or 1, switched with Interlocked so that a timer tick arriving while the previous one
        /// still runs returns at once.
        /// </summary>
        private int _is_busy = 0;
        private object _sync = new object();
        private Constants _constants = new Constants();
        /// <summary>
        /// When true, consumers take the newest item through LastAddedCapturedData instead of the
        /// head of the queue.
        /// </summary>
        private bool _AlwaysGetlastImageAdded = false;
        private object _sync_last_added = new object();
        private CapturedData _LastAddedCapturedData;
        private int _image_counter = 0;
        private object _sync_external_stop_calls = new object();
        private bool _external_stop_called = false;

        public int CaptureEngineKey { get; set; }
        public CaptureDevice Device { get; set; }
        public string SourceResolution { get; set; }
        public string DecodedResolution { get; set; }
        public string FFMPEG_FPS { get; set; }
        public string ElapsedTime { get; set; }
        public string DuplicatedFrames { get; set; }
        public string Bitrate { get; set; }
        public string FramesDropped { get; set; }
        public int InitialReconnectTimeoutSeconds { get; set; }
        public int ReconnectTimeoutSeconds { get; set; }
        protected bool AlwaysGetlastImageAdded {
            get {
                bool result = this._AlwaysGetlastImageAdded;
                return result;
            }
            set {
                this._AlwaysGetlastImageAdded = value;
            }
        }
        /// <summary>
        /// Reading takes the item and clears it under the lock, so a second read returns null until
        /// Enqueue stores a new item.
        /// </summary>
        public CapturedData LastAddedCapturedData {
            get {
                CapturedData cd = null;
                lock (this._sync_last_added) {
                    cd = this._LastAddedCapturedData;
                    this._LastAddedCapturedData = null;
                }
                CapturedData result = cd;
                return result;
            }
            set {
                lock (this._sync_last_added) {
                    this._LastAddedCapturedData = value;
                }
            }
        }

        /// <summary>
        /// A blank or whitespace _last_error gives "Connecting To" and the host; otherwise the
        /// message shows the error followed by "Retrying" and the host.
        /// </summary>
        protected void _UpdateConnectingMessage(CapturedData cd) {
            bool no_error = string.IsNullOrWhiteSpace(this._last_error);
            if (no_error) {
                cd.Properties.Set("connecting", "Connecting To " + Environment.NewLine + this._GetConnectionMessage());
            } else {
                cd.Properties.Set("connecting", "Connection Error : " + this._last_error + Environment.NewLine + "Retrying " + this._GetConnectionMessage());
            }
        }
        /// <summary>
        /// Runs every second while the timer is enabled; if a previous tick still holds _is_busy,
        /// this tick does nothing.
        /// </summary>
        private void _t_inactivity_reconnect_cb(object state) {
            bool acquired = System.Threading.Interlocked.CompareExchange(ref this._is_busy, 1, 0) == 0;
            if (acquired) {
                bool reconnecting = false;
                lock (this._sync) {
                    // No check is made before an activity time exists, so reconnecting stays false
                    // and is written back as false.
                    bool activity_set = this._last_activity.Year != 1;
                    if (activity_set) {
                        bool initial = this._initial_connection;
                        if (initial) {
                            // With InitialReconnectTimeoutSeconds at 30 and the last activity 31
                            // seconds ago, 31 >= 30 and a restart is due; at 29 seconds it is not.
                            reconnecting = (DateTime.Now.Subtract(this._last_activity).TotalSeconds >= this.InitialReconnectTimeoutSeconds);
                        } else {
                            reconnecting = (DateTime.Now.Subtract(this._last_activity).TotalSeconds >= this.ReconnectTimeoutSeconds);
                        }
                    }
                    // Written on every tick, so GetImageOutsideLock sees the latest decision when
                    // it labels items as reconnecting.
                    this._reconnecting = reconnecting;
                }
                // Stop takes this same lock, so an outside Stop cannot interleave with a restart,
                // and one already made suppresses it through _external_stop_called.
                lock (this._sync_external_stop_calls) {
                    bool do_reconnect = reconnecting && !this._external_stop_called;
                    if (do_reconnect) {
                        this._reconnect_attempts_all++;
                        this._reconnect_attempts_sincelast++;

                        this._WriteToLog(LoggingBase.LogActivityType.Information, this.CaptureEngineKey.ToString(), "Reconnection Attempt " + this._reconnect_attempts_all.ToString());
                        // The flag brackets Stop: _Stop reads it to keep _image_received, and
                        // Start then clears the _external_stop_called that Stop set.
                        this._reconnect_called_stop = true;
                        this.Stop();
                        this._reconnect_called_stop = false;
                        this.Start();
                    }
                }
                // Released without Interlocked; only the thread that won the CompareExchange above
                // reaches this line.
                this._is_busy = 0;
            }
        }
        /// <summary>
        /// Enabling starts or resumes one-second ticks with a one-second first delay. Disabling
        /// stops the ticks and sets the field to null, so IsRunning returns false and the next
        /// enable builds a new timer.
        /// </summary>
        private void _EnableActivityTimer(bool enable) {
            lock (this._sync) {
                bool do_enable = enable;
                if (do_enable) {
                    bool timer_missing = this._t_inactivity_reconnect == null;
                    if (timer_missing) {
                        this._t_inactivity_reconnect = new System.Threading.Timer(new System.Threading.TimerCallback(this._t_inactivity_reconnect_cb), null, 1000, 1000);
                    } else {
                        this._t_inactivity_reconnect.Change(1000, 1000);
                    }
                } else {
                    bool timer_exists = this._t_inactivity_reconnect != null;
                    if (timer_exists) {
                        this._t_inactivity_reconnect.Change(-1, -1);
                        this._t_inactivity_reconnect = null;
                    }
                }
            }
        }
        /// <summary>
        /// Stamps host, elapsed time, receive time, current queue length and engine class name on
        /// the item before it is queued.
        /// </summary>
        protected void Enqueue(CapturedData ms) {
            ms.Properties.Set("ipaddress", this.Device.DeviceURI.Host);
            ms.Properties.Set("elapsedtime", this.ElapsedTime);
            ms.Properties.Set("receivetime", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff"));
            ms.Properties.Set("buffercount_streamcapture", this._image_queue.Count);
            ms.Properties.Set("capturemode_name", this.ClassName);
            {
                // A disconnect notice first empties the queue, so consumers get it next rather
                // than after stale frames. The count is taken once, so items added during the
                // drain remain.
                bool is_disconnected = ms.Properties.Exists("disconnected");
                if (is_disconnected) {
                    CapturedData cd;
                    int count = this._image_queue.Count<CapturedData>();
                    for (int i = 0; i < count; i++) {
                        this._image_queue.TryDequeue(out cd);
                    }
                }
                this._image_queue.Enqueue(ms);
                // The item also becomes the newest item, which replaces any earlier one not yet
                // read.
                this.LastAddedCapturedData = ms;
                {
                    // True for an item with neither a "connecting" nor a "disconnected" property,
                    // which is a real frame; only such items refresh the activity time that the
                    // timer measures.
                    bool is_image = !this._IsMessageImage(ms.Properties);
                    if (is_image) {
                        this._reconnect_attempts_sincelast = 0;
                        this._initial_connection = false;
                        this._last_activity = DateTime.Now;
                        this._image_received = true;
                    }
                }
            }
        }
        /// <summary>
        /// Sets the same four properties that Enqueue stamps first, without capturemode_name and
        /// without queuing the item.
        /// </summary>
        private void _NewImagePropertiesInsert(CapturedData ms) {
            ms.Properties.Set("ipaddress", this.Device.DeviceURI.Host);
            ms.Properties.Set("elapsedtime", this.ElapsedTime);
            ms.Properties.Set("receivetime", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff"));
            ms.Properties.Set("buffercount_streamcapture", this._image_queue.Count);
        }
        /// <summary>
        /// Returns true for status notices, meaning items with a "connecting" or "disconnected"
        /// property; result starts false, so both checks run as needed.
        /// </summary>
        private bool _IsMessageImage(BasicPropertyBag properties) {
            bool result = false;
            bool not_found = !result;
            if (not_found) {
                result = properties.Exists("connecting");
                bool still_not_found = !result;
                if (still_not_found) {
                    result = properties.Exists("disconnected");
                }
            }
            bool result2 = result;
            return result2;
        }
        /// <summary>
        /// Removes the head only when the queue holds more than if_count_greater items and returns
        /// it, or null. With a limit of 300 and 301 items queued, one is removed and 300 remain.
        /// </summary>
        protected CapturedData Dequeue(int if_count_greater) {
            CapturedData cd = null;
            bool has_more = this._image_queue.Count > if_count_greater;
            if (has_more) {
                this._image_queue.TryDequeue(out cd);
            }
            CapturedData result = cd;
            return result;
        }
        /// <summary>
        /// Builds one ImageData for a consumer. It returns null when the queue, or the newest-item
        /// slot, has nothing, and returns an empty ImageData with only the key set when
        /// _single_call is on and _GetNextImage adds nothing.
        /// </summary>
        public ImageData GetImageOutsideLock() {
            ImageData image_data = new ImageData();
            image_data.TimeReceived = DateTime.Now;
            image_data.ImageKey = this.CaptureEngineKey;
            image_data.Properties.Set("imagekey", this.CaptureEngineKey);
            bool not_single_call = !this._single_call;
            if (not_single_call) {
                CapturedData cd;
                bool alwaysGetlastImageAdded = this._AlwaysGetlastImageAdded;
                if (alwaysGetlastImageAdded) {
                    // Takes and clears the newest item while leaving the queue itself untouched.
                    cd = this.LastAddedCapturedData;
                } else {
                    this._image_queue.TryDequeue(out cd);
                }
                bool has_data = cd != null;
                if (has_data) {
                    string ipaddress = string.Empty;
                    image_data.Data = cd.Data;
                    // The address is read before the item's properties are copied in and written
                    // back afterwards, so the captured value is the one reported.
                    ipaddress = cd.Properties.Get<string>("ipaddress", "NOT_SET");
                    image_data.Properties.Set("buffercount_capture", this._image_queue.Count);
                    image_data.Properties.Set("elapsedtime", cd.Properties.Get<string>("elapsedtime", "NOT_SET"));
                    // A per-instance sequence number starting at 0; it advances only when an item
                    // is actually returned.
                    image_data.Properties.Set("count", this._image_counter);
                    this._image_counter++;
                    image_data.Properties.Add(cd.Properties);
                    image_data.Properties.Set(this._constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.CONNECTIONATTEMPTS_ALL, this._reconnect_attempts_all + 1);
                    image_data.Properties.Set(this._constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.CONNECTIONATTEMPTS_SINCELAST, this._reconnect_attempts_sincelast);
                    image_data.Properties.Set("ipaddress", ipaddress);
                    bool has_source_res = !string.IsNullOrEmpty(this.SourceResolution);
                    if (has_source_res) {
                        image_data.Properties.Set("resolution_source", this.SourceResolution);
                    }
                    bool has_decoded_res = !string.IsNullOrEmpty(this.DecodedResolution);
                    if (has_decoded_res) {
                        image_data.Properties.Set("resolution_decoded", this.DecodedResolution);
                    }
                    // A connecting notice before any frame in this session means a plain
                    // connection, so the reconnecting label is cleared.
                    bool connecting_without_image = image_data.Properties.Exists("connecting") && !this._image_received;
                    if (connecting_without_image) {
                        this._reconnecting = false;
                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "Connecting, Reconnecting:" + this._reconnecting.ToString());
                    }
                    {
                        bool is_disconnected = image_data.Properties.Exists("disconnected");
                        if (is_disconnected) {
                            this._WriteToLog(LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "Disconnected, Reconnecting:" + this._reconnecting.ToString());
                            // When a restart is under way but no frame has arrived yet, the flag
                            // is cleared. Any disconnect that is not part of a restart goes back
                            // to the initial timeout.
                            bool reconnect_without_image = this._reconnecting && !this._image_received;
                            if (reconnect_without_image) {
                                this._reconnecting = false;
                            }
                            bool not_reconnecting = !this._reconnecting;
                            if (not_reconnecting) {
                                this._initial_connection = true;
                            }
                        }
                        {
                            bool reconnecting = this._reconnecting;
                            // During a restart both status properties are replaced by
                            // "reconnecting", so consumers can tell an automatic retry from a
                            // first connect or a stop.
                            if (reconnecting) {
                                image_data.Properties.Remove("connecting");
                                image_data.Properties.Remove("disconnected");
                                image_data.Properties.Set("reconnecting", true);
                            }
                            {
                                bool has_fps = !string.IsNullOrEmpty(this.FFMPEG_FPS);
                                if (has_fps) {
                                    image_data.Properties.Set("fps_ffmpeg", this.FFMPEG_FPS);
                                }
                                {
                                    bool has_duplicates = !string.IsNullOrEmpty(this.DuplicatedFrames);
                                    if (has_duplicates) {
                                        image_data.Properties.Set("duplicatedframes_ffmpeg", this.DuplicatedFrames);
                                    }
                                    {
                                        bool has_bitrate = !string.IsNullOrEmpty(this.Bitrate);
                                        if (has_bitrate) {
                                            image_data.Properties.Set(this._constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.BITRATE_FROMFFMPEG, this.Bitrate);
                                        }
                                        {
                                            bool has_dropped = !string.IsNullOrEmpty(this.FramesDropped);
                                            if (has_dropped) {
                                                image_data.Properties.Set("framesdropped_ffmpeg", this.FramesDropped);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                } else {
                    // Nothing was available, so the caller gets null instead of an empty
                    // ImageData.
                    image_data = null;
                }
            } else {
                // The base _GetNextImage does nothing, so without an override the ImageData keeps
                // only its key and time.
                this._GetNextImage(ref image_data);
            }
            {
                ImageData result = image_data;
                return result;
            }
        }
        /// <summary>
        /// Delegates straight to GetImageOutsideLock and takes no lock of its own.
        /// </summary>
        public ImageData GetImageThreadSafe() {
            ImageData image_data = null;
            image_data = this.GetImageOutsideLock();
            ImageData result = image_data;
            return result;
        }
        /// <summary>
        /// Clears the per-session statistics, records now as the activity time so the timeout
        /// counts from the start, and arms the timer. The base always returns false, and derived
        /// engines start the capture around this call.
        /// </summary>
        public virtual bool Start() {
            this._WriteToLog(LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "ImageCaptureBase::Start() called");
            this._external_stop_called = false;
            this.SourceResolution = string.Empty;
            this.ElapsedTime = string.Empty;
            this._source_res_set = false;
            this._last_activity = DateTime.Now;
            this._EnableActivityTimer(true);
            {
                bool result = false;
                return result;
            }
        }
        /// <summary>
        /// Running means the inactivity timer exists: Start creates it and _Stop removes it.
        /// </summary>
        public virtual bool IsRunning() {
            bool result = false;
            lock (this._sync) {
                result = (this._t_inactivity_reconnect != null);
            }
            bool result2 = result;
            return result2;
        }
        /// <summary>
        /// Marks the stop as external under the lock the timer callback holds while restarting, so
        /// an outside stop waits for any restart in progress.
        /// </summary>
        public virtual void Stop() {
            lock (this._sync_external_stop_calls) {
                this._external_stop_called = true;
                this._Stop();
            }
        }
        /// <summary>
        /// Lets derived engines check under the lock whether a stop was requested from outside.
        /// </summary>
        protected bool ExternalStopCalled() {
            bool external_stop_called = false;
            lock (this._sync_external_stop_calls) {
                external_stop_called = this._external_stop_called;
            }
            bool result = external_stop_called;
            return result;
        }
        /// <summary>
        /// Empties the queue, queues a "disconnected" notice and disables the timer.
        /// _image_received is cleared only for a stop that did not come from the timer callback.
        /// </summary>
        private void _Stop() {
            this._WriteToLog(LoggingBase.LogActivityType.Information, this.CaptureEngineKey.ToString(), "ImageCaptureBase::_Stop() called");
            bool reconnect_called_stop = false;
            int count = this._image_queue.Count;
            for (int i = 0; i < count; i++) {
                CapturedData tmp;
                this._image_queue.TryDequeue(out tmp);
            }
            reconnect_called_stop = this._reconnect_called_stop;
            CapturedData cd = new CapturedData();
            cd.Data = null;
            cd.Properties.Set("disconnected", "Disconnected " + this._GetConnectionMessage());
            this.Enqueue(cd);
            this._EnableActivityTimer(false);
            this._WriteToLog(LoggingBase.LogActivityType.Information, this.CaptureEngineKey.ToString(), "Reconnect called _Stop() : " + reconnect_called_stop.ToString());
            bool not_reconnect = !reconnect_called_stop;
            if (not_reconnect) {
                this._image_received = false;
            }
        }
        protected string _GetConnectionMessage() {
            // With FriendlyName "Cam1", host h and port 554 this gives "Cam1 [h:554]"; with a
            // blank name it gives "h:554".
            string host_info = (string.IsNullOrWhiteSpace(this.Device.FriendlyName) ? string.Empty : this.Device.FriendlyName + " [") + this.Device.DeviceURI.Host + ":" + this.Device.DeviceURI.Port.ToString() + (string.IsNullOrWhiteSpace(this.Device.FriendlyName) ? string.Empty : "]");
            return host_info;
        }
        /// <summary>
        /// Hook for single-call engines to fill image_data directly; the base leaves it unchanged.
        /// </summary>
        protected virtual void _GetNextImage(ref ImageData image_data) {
        }
    }
}
