/*
 * One stage of an image-processing chain. Process queues an ImageData, and a timer firing every
 * millisecond hands queued items to Execute. The base Execute stamps per-stage statistics and
 * forwards the item to the stage set by RegisterNext. Derived stages override Execute and may use
 * TryGetImage, GetLIFO or FlushQueue to manage the queue themselves, while an Interlocked busy
 * flag keeps ticks from running Execute at the same time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture;
using System.Diagnostics;
using static ValriRen.NVR.VideoCapture.Pipeline;

namespace ValriRen.NVR.VideoCapture {
    public class ImageOperationBase : ValriRen.NVR.LoggingBase {
        private System.Threading.Timer _t;
        protected Constants _constants = new Constants();
        private ConcurrentQueue<ImageData> _queue = new ConcurrentQueue<ImageData>();
        private ConcurrentQueue<ImageData> _queue_exit = new ConcurrentQueue<ImageData>();
        /// <summary>
        /// Dropped-frame counts per ImageKey, filled by AddFrameDropped and reported by Execute.
        /// </summary>
        private Dictionary<int, int> _frames_dropped = new Dictionary<int, int>();
        private ImageOperationBase _next_filter;
        private int _interval = 1;
        /// <summary>
        /// True drains the whole queue on each tick; false passes at most one item per tick.
        /// </summary>
        protected bool _always_clear_buffer = true;
        private int _is_busy = 0;
        public string FilterName { get; set; }
        public int BufferLimit { get; set; }
        protected CapturekeyPropertyBag ImageKeyProperties { get; set; }
        public List<PipelineEventType> EventsRaised { get; set; }

        /// <summary>
        /// The timer starts here at a 1 ms period, so items queued through Process are handled
        /// without any separate start call.
        /// </summary>
        public ImageOperationBase() {
            BufferLimit = 160;
            this.ImageKeyProperties = new CapturekeyPropertyBag();
            FilterName = "NOT_SET";
            _t = new Timer(new TimerCallback(_t_cb));
            _t.Change(_interval, _interval);
        }

        /// <summary>
        /// A key that is not yet tracked starts at 0 and then becomes 1, so the first drop for a
        /// key is counted once.
        /// </summary>
        protected void AddFrameDropped(ImageData image_data) {
            bool not_tracked = !_frames_dropped.ContainsKey(image_data.ImageKey);
            if (not_tracked) {
                _frames_dropped[image_data.ImageKey] = 0;
            }
            _frames_dropped[image_data.ImageKey] = _frames_dropped[image_data.ImageKey] + 1;
        }

        /// <summary>
        /// Stops the ticks; items already queued stay queued and are no longer processed by the
        /// timer.
        /// </summary>
        protected void _DisableTimer() {
            _t.Change(-1, -1);
        }

        /// <summary>
        /// A tick that finds the previous tick still busy returns at once. Otherwise it dequeues
        /// and executes items, repeating while the queue is non-empty and _always_clear_buffer is
        /// true.
        /// </summary>
        private void _t_cb(object state) {
            bool acquired = Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0;
            if (acquired) {
                ImageData image_data = null;
                bool dequeued = false;
                do {
                    dequeued = _queue.TryDequeue(out image_data);
                    if (dequeued) {
                        this.Execute(image_data);
                    }
                } while (_queue.Count > 0 && this._always_clear_buffer == true);
                _is_busy = 0;
            }
        }

        /// <summary>
        /// Removes only as many items as were queued when it began, so items that Process adds
        /// during the flush remain.
        /// </summary>
        protected void FlushQueue() {
            ImageData image_data;
            int queue_count = this._queue.Count;
            for (int i = 0; i < queue_count; i++) {
                bool empty = !_queue.TryDequeue(out image_data);
                if (empty) {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the most recently queued item from a snapshot without removing it, or null when
        /// the queue is empty.
        /// </summary>
        protected ImageData GetLIFO() {
            List<ImageData> result = this._queue.ToList();
            ImageData out_image = null;
            bool has_items = result.Count > 0;
            if (has_items) {
                out_image = result[result.Count - 1];
            }
            ImageData result2 = out_image;
            return result2;
        }
        /// <summary>
        /// Writes properties named after FilterName, for example "buffercount_NOT_SET" on an
        /// unnamed stage. The buffer count is taken after this item was removed.
        /// </summary>
        protected virtual void Execute(ImageData image_data) {
            bool has_dropped = _frames_dropped.ContainsKey(image_data.ImageKey);
            if (has_dropped) {
                image_data.Properties.Set("framesdropped_" + this.FilterName, _frames_dropped[image_data.ImageKey]);
            }
            image_data.Properties.Set("buffercount_" + this.FilterName, _GetQueueCount());
            bool has_next = this._next_filter != null;
            if (has_next) {
                this._next_filter.Process(image_data);
            }
        }
        protected bool TryGetImage(out ImageData image_data) {
            image_data = null;
            bool result = this._queue.TryDequeue(out image_data);
            bool result2 = result;
            return result2;
        }
        protected int _GetQueueCount() {
            int result = this._queue.Count();
            int result2 = result;
            return result2;
        }

        /// <summary>
        /// Queues the item with no size check; it is handled on a later timer tick.
        /// </summary>
        public void Process(ImageData image_data) {
            _queue.Enqueue(image_data);
        }
        public void RegisterNext(ImageOperationBase next_filter) {
            this._next_filter = next_filter;
        }
    }
}
