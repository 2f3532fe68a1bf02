/*
 * Capture engine that accepts raw M4V chunks from a caller and queues them, then a 50 ms timer
 * feeds them one at a time into an M4VSequenceParser. Each chunk the parser completes becomes a
 * CapturedData that is handed to the base queue. Start returns at once and does the real setup on
 * the thread pool, tagged with a generation number. Stop bumps that number, so any setup still
 * waiting gives up. The _sync_started lock guards the setup and the started flag.
 */
using ValriRen.NVR.Utilities;
using ValriRen.NVR.FFMPEG.RawVideo;
using ValriRen.NVR.FFMPEG;
using System.Threading;
using System.Collections.Concurrent;

namespace ValriRen.NVR.VideoCapture
{
    public class StreamCaptureRawM4VQueued : ImageCaptureBase
    {
        M4VSequenceParser _parser = new M4VSequenceParser();
        ConcurrentQueue<IncomingData> _incoming_queue = new ConcurrentQueue<IncomingData>();
        Timer _t_incoming;
        /// <summary>
        /// Set to 1 while a timer tick is working, so an overlapping tick skips instead of running
        /// the parser concurrently.
        /// </summary>
        int _is_busy = 0;
        object _sync_started = new object();
        bool _started = false;
        /// <summary>
        /// Generation counter that each Start and Stop increments. A queued _Start runs only if its
        /// value is still the latest.
        /// </summary>
        int _start_gen = 0;

        public override bool Start()
        {
            int gen = Interlocked.Increment(ref _start_gen);
            ThreadPool.QueueUserWorkItem(_Start, gen);
            
            return true;
        }

        void _Start(object state)
        {
            lock (_sync_started)
            {
                // A stop or a newer start since this one was queued makes it obsolete.
                if ((int)state != _start_gen) { return; }
                base.Start();
                AlwaysGetlastImageAdded = true;
                // Any previous timer is disabled before a new one is made, so a restart leaves
                // only one timer ticking.
                if (_t_incoming != null) { _t_incoming.Change(-1, -1); _t_incoming = null; }
                if (_t_incoming == null)
                {
                    _t_incoming = new Timer(_t_cb, null, 50, 50);
                }

                // A restart closes the old parser and builds a fresh one, so no partial sequence
                // carries over.
                if(_parser!=null) { _parser.Close(); }
                _parser = new M4VSequenceParser();
                _parser.ParseTimeout = 50;
                _parser.Initialize(string.Empty);
                _SetStarted();
            }

        }

        void _SetStarted()
        {
            lock (_sync_started)
            {
                _started = true;
            }
        }

        bool _GetStarted()
        {
            bool b = false;
            lock (_sync_started)
            {
                b = _started;
            }

            return b;
        }


        public void StreamBuildVOPAdd(byte[] data, BasicPropertyBag properties)
        {
            ObjectPlaneParser parser = new ObjectPlaneParser();
            IncomingData state_data = new IncomingData(data, properties);
            // This only queues the chunk. Parsing happens later on the timer thread, in arrival
            // order.
            _incoming_queue.Enqueue(state_data);
        }

        public void Clear()
        {
            // Drains the queue one item at a time. Chunks that another thread adds during the loop
            // may also be removed.
            while (_incoming_queue.Count>0)
            {
                IncomingData value = null;
                _incoming_queue.TryDequeue(out value);
            }
        }

        void _t_cb(object state)
        {
            // Only one tick works at a time, and at most one chunk is parsed per tick. A tick that
            // finds the flag already set returns without touching the queue.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                if (_GetStarted())
                {
                    IncomingData data = null;
                    if (_incoming_queue.TryDequeue(out data))
                    {
                        byte[] final_output = new byte[0];
                        // Only a Success result produces a CapturedData. Any other result yields
                        // nothing from this tick.
                        FFMPEGResult result = _parser.StreamBuildVOPAdd(data.Data, out final_output);
                        if (result == FFMPEGResult.Success)
                        {
                            CapturedData cap_data = new CapturedData();
                            cap_data.Data = new System.IO.MemoryStream(final_output);
                            cap_data.Properties.Add(data.State);
                            this.Enqueue(cap_data);
                            Dequeue(300);
                        }
                    }
                }

                _is_busy = 0;
            }
        }

        public override void Stop()
        {
            // Bumping the generation under the lock makes any queued _Start return without
            // restarting.
            lock (_sync_started) { Interlocked.Increment(ref _start_gen); }
            base.Stop();
            // Errors while stopping the timer or closing the parser are swallowed, so Stop does
            // not throw from this block.
            try
            {
                if (_t_incoming != null)
                {
                    _t_incoming.Change(-1, -1);
                    _t_incoming = null;
                }

                _parser.Close();
                _WriteToLog(LoggingBase.LogActivityType.Information, this.CaptureEngineKey.ToString(), "Stop() Called, FFMPEG Process Terminated.");
            }
            catch
            {

            }
        }

        /// <summary>
        /// Pairs a queued chunk with the property bag that is added to its CapturedData once it is
        /// parsed.
        /// </summary>
        class IncomingData
        {
            public BasicPropertyBag State { get; set; }
            public byte[] Data { get; set; }

            public IncomingData() { }
            public IncomingData(byte[] data, BasicPropertyBag state)
            {
                Data = data;
                State = state;
            }
        }
    }
}
