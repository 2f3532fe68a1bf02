/*
 * Moves frames from registered capture sources through a linked chain of image operations, and
 * dispatches queued pipeline events to subscribers. Operations are registered before Start; each
 * new one is linked after the previous one, and frames enter at the first. Start arms a 1 ms timer
 * whose callback uses an interlocked busy flag to skip ticks that overlap a running pass. Under
 * the source lock, each pass drains every source and pushes its frames into the chain. The static
 * PipelineEventHandler, shared by all Pipeline instances, runs its own 1 ms timer that delivers
 * each queued event to every subscriber for its type and then clears the queue.
 */
using System.Collections.Generic;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class Pipeline : LoggingBase
    {
        /// <summary>
        /// Static, so every Pipeline shares one event handler, and any pipeline's Start or Stop
        /// starts or stops it.
        /// </summary>
        static public Pipeline.PipelineEventHandler PipelineEvents = new Pipeline.PipelineEventHandler();
        /// <summary>
        /// Registration order is processing order.
        /// </summary>
        private List<ImageOperationBase> _operations = new List<ImageOperationBase>();
        private List<ImageCaptureBase> _image_capture = new List<ImageCaptureBase>();
        private Timer _t_imagesource;
        private bool _started = false;
        /// <summary>
        /// Guards _image_capture so sources can be added or removed from other threads while the
        /// pump iterates.
        /// </summary>
        private object _sync_imagesource = new object();
        /// <summary>
        /// 0 when idle, 1 while a pump pass runs; changed with Interlocked so overlapping timer
        /// ticks skip.
        /// </summary>
        private int _is_busy_imagesource = 0;

        public void RegisterOperation(ImageOperationBase operation_filter)
        {
            _WriteToLog(LogActivityType.DebugData, "Registering filter : " + operation_filter.FilterName);
            // Once started, registration is refused so the linked chain is not altered while
            // frames flow through it.
            if (_started == false)
            {
                _operations.Add(operation_filter);
                if (_operations.Count > 1)
                {
                    // Links the previous last operation to the new one; registering A, B, C yields
                    // A then B then C.
                    _operations[_operations.Count - 2].RegisterNext(_operations[_operations.Count - 1]);
                }
            }
            else
            {
                _WriteToLog(LogActivityType.Error, "Filter not registered, pipeline already in operation, " + operation_filter.FilterName);
            }

        }

        public void SetBufferLimit(int buffer_limit)
        {
            // Values up to 10 become 10, so 4 gives 10 and 25 stays 25; only operations already
            // registered are updated.
            if (buffer_limit <= 10)
            {
                buffer_limit = 10;
            }

            foreach (var oper in _operations)
            {
                oper.BufferLimit = buffer_limit;
            }
        }

        private void _Push(object state)
        {
            ImageData data = (ImageData)state;
            // Frames always enter at the first operation, so at least one must be registered
            // before Start.
            _operations[0].Process(data);
        }

        public void AddSource(ImageCaptureBase image_capture)
        {
            if (image_capture != null)
            {
                _WriteToLog(LogActivityType.Information, "Adding new image source : " + image_capture.CaptureEngineKey);
                lock (_sync_imagesource)
                {
                    bool exists = false;
                    for (int i = 0; i < _image_capture.Count; i++)
                    {
                        // Sources are matched by CaptureEngineKey, and a key already present makes
                        // the add fail with a logged error.
                        exists = _image_capture[i].CaptureEngineKey == image_capture.CaptureEngineKey;
                        if (exists)
                        {
                            break;
                        }
                    }

                    if (exists == false)
                    {
                        _image_capture.Add(image_capture);
                    }
                    else
                    {
                        _WriteToLog(LogActivityType.Error, "Image source not added, key already exists : " + image_capture.CaptureEngineKey);
                    }
                }
            }
            else
            {
                _WriteToLog(LogActivityType.Error, "Image source not added, source was null");
            }
        }

        /// <summary>
        /// Removes the single source with this key; AddSource keeps keys unique.
        /// </summary>
        public void RemoveSource(int capture_key)
        {
            lock (_sync_imagesource)
            {
                int index = -1;
                for (int i = 0; i < this._image_capture.Count; i++)
                {
                    if (_image_capture[i].CaptureEngineKey == capture_key)
                    {
                        index = i;
                        break;
                    }
                }

                if (index > -1)
                {
                    _image_capture.RemoveAt(index);
                    _WriteToLog(LogActivityType.Information, "Image source removed, id : " + capture_key);
                }
                else
                {
                    _WriteToLog(LogActivityType.Error, "Failed to remove image , id : " + capture_key);
                }
            }
        }

        public void RemoveAllSources()
        {
            _WriteToLog(LogActivityType.Information, "Begin remove all image sources");
            lock (_sync_imagesource)
            {
                _image_capture.Clear();
            }
        }

        /// <summary>
        /// Each item goes through the single-source overload, so nulls and duplicate keys are
        /// logged one by one.
        /// </summary>
        public void AddSource(List<ImageCaptureBase> image_capture)
        {
            foreach (var capture in image_capture)
            {
                this.AddSource(capture);
            }
        }

        public void Start()
        {
            _WriteToLog(LogActivityType.DebugData, "PipelinePump start requested.");
            if (!_started)
            {
                _WriteToLog(LogActivityType.Information, "PiplinePump Starting..");
                _started = true;
                // First tick after 30 ms, then every 1 ms; ticks that arrive while a pass is
                // running return at once.
                _t_imagesource = new Timer(new TimerCallback(_Process), null, 30, 1);
                PipelineEvents.Start();
            }
            else
            {
                _WriteToLog(LogActivityType.DebugData, "PipelinePump already running.");
            }
        }

        public void Stop()
        {
            // Suspends both timers without disposing them. _started is cleared so Start can run again.
            _t_imagesource.Change(-1, -1);
            _started = false;
            PipelineEvents.Stop();
        }

        private void _Process(object state)
        {
            // Returns the previous value, so 0 means this tick set the flag and owns the pass.
            if (Interlocked.CompareExchange(ref _is_busy_imagesource, 1, 0) == 0)
            {
                lock (_sync_imagesource)
                {
                    for (int i = 0; i < _image_capture.Count; i++)
                    {
                        ImageData data = null;
                        // Keeps reading from one source while the last frame reports
                        // buffercount_capture above 0; counts of 2, 1, 0 push three frames before
                        // moving to the next source.
                        do
                        {
                            data = _image_capture[i].GetImageThreadSafe();
                            if (data != null)
                            {
                                _Push(data);
                            }
                        } while (data != null && data.Properties.Get<int>("buffercount_capture", 0) > 0);

                    }
                }
                // Releases the flag so the next tick can start a pass.
                _is_busy_imagesource = 0;
            }
        }

        public class PipelineEventHandler
        {
            private List<PipelineEventMethod> _event_methods = new List<PipelineEventMethod>();
            /// <summary>
            /// Filled by AddEvent from any thread and emptied by each _Events tick.
            /// </summary>
            private Queue<PipelineEvent> _events = new Queue<PipelineEvent>();
            private Timer _t_events;
            private int _is_busy_events = 0;
            private object _sync = new object();

            public void AddEventSubcriber(PipelineEventType respond_to, WaitCallback cb)
            {
                lock (_sync)
                {
                    _event_methods.Add(new PipelineEventMethod(respond_to, cb));
                }
            }

            public void RemoveEventSubscribers()
            {
                lock (_sync)
                {
                    _event_methods.Clear();
                }
            }

            public void AddEvent(PipelineEvent e)
            {
                lock (_sync)
                {
                    _events.Enqueue(e);
                }
            }

            public void Start()
            {
                // A new timer is created on every Start call.
                _t_events = new Timer(new TimerCallback(_Events));
                // First tick after 1 ms, then every 1 ms.
                _t_events.Change(1, 1);
            }

            public void Stop()
            {
                _t_events.Change(-1, -1);
            }

            private void _Events(object state)
            {
                if (Interlocked.CompareExchange(ref _is_busy_events, 1, 0) == 0)
                {
                    lock (_sync)
                    {
                        // For each subscriber, every queued event of its type invokes its callback
                        // synchronously on the timer thread while _sync is held, so several
                        // matching subscribers each get the same event.
                        foreach (var e in _event_methods)
                        {
                            foreach (var ev in _events)
                            {
                                if (e.RespondToEvent == ev.EventType)
                                {
                                    e.Callback(ev.State);
                                }
                            }
                        }

                        // Cleared after delivery, so events with no matching subscriber are
                        // dropped.
                        _events.Clear();
                    }
                    _is_busy_events = 0;
                }
            }
        }

        /// <summary>
        /// Pairs the event type a subscriber listens for with the callback that receives the
        /// event's State.
        /// </summary>
        public class PipelineEventMethod
        {
            public PipelineEventType RespondToEvent { get; set; }
            public WaitCallback Callback { get; set; }

            public PipelineEventMethod(PipelineEventType respond_to, WaitCallback cb)
            {
                this.RespondToEvent = respond_to;
                this.Callback = cb;
            }
        }

        /// <summary>
        /// A queued event; State is passed unchanged to each matching callback.
        /// </summary>
        public class PipelineEvent
        {
            public PipelineEventType EventType { get; set; }
            public object State { get; set; }

            public PipelineEvent(PipelineEventType event_type, object state)
            {
                this.EventType = event_type;
                this.State = state;
            }
        }

        public enum PipelineEventType
        {
            MotionDetection = 0,
            VideoLoss = 1,
            ReconnectionAttempts = 2
        }
    }
}
