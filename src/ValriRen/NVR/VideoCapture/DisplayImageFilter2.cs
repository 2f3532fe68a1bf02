/*
 * Decodes incoming video frames per image key and shows them on WPF Image controls, with optional
 * extra surfaces for highlighted-motion, hooked and pre-masked copies. On the processing side, the
 * filter's Execute creates one compartment per key, tags each frame with hidden state, fps and
 * surface size, and queues it. The compartment's ProcessImage then decodes the frame into frozen
 * BitmapImages and marks each one unread. A 1 ms timer moves onto the UI dispatcher and takes each
 * unread bitmap once, assigning it to its surface. The compartment's read pins are the hand-off
 * between the two sides.
 */
using ValriRen.NVR.Utilities;
using ValriRen.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// Fans frames out to per-key compartments and drives the UI refresh. A key is the int used
    /// consistently for one frame source's frames, surfaces and compartment.
    /// </summary>
    public class DisplayImageFilter2 : ImageOperationBase
    {
        /// <summary>
        /// Fallback size that GetDisplaySize returns when the key has no compartment;
        /// _ParseResolution turns it into 640x480.
        /// </summary>
        private string DEFAULT_DISPLAY_RESLOUTION = "640x480";
        private Dictionary<int, WriteableBitmap> _writable_bm = new Dictionary<int, WriteableBitmap>();
        private Dictionary<int, WriteableBitmap> _highlightedimage_writable_bm = new Dictionary<int, WriteableBitmap>();
        private Dictionary<int, Image> _DisplaySurfaces = new Dictionary<int, Image>();
        private Dictionary<int, Image> _HighLightedMotionImageDisplaySurface = new Dictionary<int, Image>();
        private Dictionary<int, Image> _HookedImageDisplaySurface = new Dictionary<int, Image>();
        private Dictionary<int, Image> _HookedPreMaskedImageDisplaySurface = new Dictionary<int, Image>();
        /// <summary>
        /// Explicit hide flags set by HideDisplay. A missing entry counts as not hidden, but
        /// IsDisplayHidden still reports true when there is no visible surface.
        /// </summary>
        private Dictionary<int, bool> _hidden_display = new Dictionary<int, bool>();
        /// <summary>
        /// Fires on a thread-pool thread to copy newly decoded bitmaps onto the surfaces; see
        /// _t_cb.
        /// </summary>
        private System.Threading.Timer _t;
        private ValriRen.NVR.Utilities.FrequencyCalculator _fps_calc = new NVR.Utilities.FrequencyCalculator();
        private object _sync = new object();
        private bool _RestrictToRenderedSize = true;
        private Dictionary<int, DisplayImageFilter2Compartment> _display_compartments = new Dictionary<int, DisplayImageFilter2Compartment>();
        /// <summary>
        /// Is 1 while a timer callback is running and 0 otherwise. It is swapped with Interlocked
        /// so that overlapping ticks skip instead of stacking up.
        /// </summary>
        private int _is_busy = 0;
        /// <summary>
        /// Last display rate measured per key on the UI thread; Execute copies it onto later frames
        /// as "fps_display".
        /// </summary>
        private Dictionary<int, float> _fps = new Dictionary<int, float>();
        private int _next_key_index = 0;

        public bool UseDefaultDisplayResolution { get; set; }
        public SampleImageRenderer SampleImages { get; set; }

        public DisplayImageFilter2()
        {
            FilterName = "DisplayImageFilter";
            // The sample renderer pulls the latest encoded frame through _GetLiveImage, so samples
            // follow the last frame decoded for display.
            SampleImages = new SampleImageRenderer(_GetLiveImage);
            UseDefaultDisplayResolution = true;
            _RestrictToRenderedSize = true;
            // The due time and the period are both 1 ms, so the compartments are polled
            // continuously; the busy flag in _t_cb stops ticks from overlapping.
            _t = new System.Threading.Timer(_t_cb);
            _t.Change(1, 1);
        }

        /// <summary>
        /// Returns the compartment's last encoded frame bytes. The result is an empty array when
        /// the key has no compartment or nothing has been displayed yet.
        /// </summary>
        private byte[] _GetLiveImage(int id)
        {
            var d = new byte[0];
            if (_display_compartments.ContainsKey(id))
            {
                _display_compartments[id].GetImageLiveImage(out d);
            }
            return d;
        }

        /// <summary>
        /// When true, Execute attaches the size of the surface's Viewbox to each frame, so the
        /// compartment decodes no wider than what is rendered.
        /// </summary>
        public bool RestrictToRenderedSize
        {
            get
            {
                return _RestrictToRenderedSize;
            }
            set
            {
                _RestrictToRenderedSize = value;
            }
        }

        /// <summary>
        /// Returns null for an unregistered key, and reads without taking the lock.
        /// </summary>
        public Image GetDisplaySurface(int id)
        {
            Image d = null;
            if (_DisplaySurfaces.ContainsKey(id))
            {
                d = _DisplaySurfaces[id];
            }
            return d;
        }

        /// <summary>
        /// Hiding swaps the surface source for a 320x240 dark slate blue placeholder and drops the
        /// cached writable bitmaps. Unhiding only clears the flag; the picture returns when the
        /// timer delivers the next frame that was decoded after Execute saw the key as visible.
        /// </summary>
        public void HideDisplay(int id, bool hide)
        {
            lock(_sync)
            {
                _hidden_display[id] = hide;
                if (_DisplaySurfaces.ContainsKey(id) && _hidden_display[id])
                {
                    var gh = new GraphicsHelper();
                    _DisplaySurfaces[id].Source = (ImageSource)gh.CreateImageSource(new System.Windows.Size(320, 240), Brushes.DarkSlateBlue);
                    _writable_bm[id] = null;
                    _highlightedimage_writable_bm[id] = null;
                }
            }
        }

        /// <summary>
        /// Reports hidden when the key is flagged hidden, when its surface is not visible in WPF,
        /// or when no surface is registered. Because Execute copies this result to the compartment,
        /// frames for such keys are not decoded.
        /// </summary>
        public Boolean IsDisplayHidden(int id)
        {
            bool d = false;
            lock (_sync)
            {
                if (_hidden_display.ContainsKey(id))
                {
                    d = _hidden_display[id];
                }
                if (d == false)
                {
                    if (_DisplaySurfaces.ContainsKey(id))
                    {
                        d = !_DisplaySurfaces[id].IsVisible;
                    }
                    else
                    {
                        d = true;
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// Requests an oversized width that _GetDisplayResolution clamps to the frame's decoded
        /// width. For example, 32768 against a decoded width of 1920 yields 1920, so frames decode
        /// at full size.
        /// </summary>
        public void SetDisplaySizeToNative(int id)
        {
            UpdateDisplaySize(id, new System.Windows.Size(32768, 32768));
        }

        /// <summary>
        /// Creates the key's compartment if needed. The size is an upper bound, which ProcessImage
        /// clamps further by the decoded resolution and by the rendered surface width.
        /// </summary>
        public void UpdateDisplaySize(int id, System.Windows.Size size)
        {
            lock(_sync)
            {
                _InitializeCompartment(id);
                _display_compartments[id].DisplaySize = size;
            }
        }

        /// <summary>
        /// Returns the stored size of an existing compartment, which is 0x0 if it was never set;
        /// without a compartment it returns 640x480.
        /// </summary>
        public System.Windows.Size GetDisplaySize(int id)
        {
            System.Windows.Size d = _ParseResolution(DEFAULT_DISPLAY_RESLOUTION);
            lock (_sync)
            {
                if (_display_compartments.ContainsKey(id))
                {
                    d = _display_compartments[id].DisplaySize;
                }
            }
            return d;
        }

        /// <summary>
        /// Only the first surface registered for a key is kept. A later call with a different Image
        /// is ignored until RemoveDisplaySurface runs.
        /// </summary>
        public void AddDisplaySurface(int id, Image surface)
        {
            _InitializeCompartment(id);
            lock (_sync)
            {
                if (!_DisplaySurfaces.ContainsKey(id))
                {
                    _DisplaySurfaces[id] = surface;
                    _display_compartments[id].DisplaySurface = surface;
                }
            }
        }

        /// <summary>
        /// The compartment is created if missing only so that its DisplaySurface can be cleared.
        /// The compartment itself stays, but without a surface the key counts as hidden, so its
        /// frames stop being decoded.
        /// </summary>
        public void RemoveDisplaySurface(int id)
        {
            _InitializeCompartment(id);
            lock (_sync)
            {
                _DisplaySurfaces.Remove(id);
                _writable_bm.Remove(id);
                _hidden_display.Remove(id);
                _display_compartments[id].DisplaySurface = null;
            }
        }

        /// <summary>
        /// Clears the surfaces and cached bitmaps for every key, but leaves the compartments, hide
        /// flags and the other surface maps in place.
        /// </summary>
        public void RemoveDisplaySurfaces()
        {
            lock (_sync)
            {
                _DisplaySurfaces.Clear();
                _writable_bm.Clear();
            }
        }

        /// <summary>
        /// Registers or replaces the surface for highlighted-motion frames (bitmap type 1). These
        /// frames are decoded only while the key's main surface is visible, because the compartment
        /// skips all decoding when the key is hidden.
        /// </summary>
        public void SetHighLightedMotionImageDisplaySurface(int id, Image surface)
        {
            lock (_sync)
            {
                _HighLightedMotionImageDisplaySurface[id] = surface;
            }
        }

        public void RemoveHighLightedMotionImageDisplaySurface(int id)
        {
            lock (_sync)
            {
                _HighLightedMotionImageDisplaySurface.Remove(id);
            }
        }

        /// <summary>
        /// The key's compartment must already exist, since it is indexed directly. Each call pushes
        /// one hook and needs a matching RemoveHookedImageDisplaySurface. Passing true makes hooked
        /// copies decode at the frame's full size.
        /// </summary>
        public void HookImageDisplaySurface(int id, Image surface)
        {
            lock (_sync)
            {
                _HookedImageDisplaySurface[id] = surface;
                _display_compartments[id].HookDisplaySurface(true);
            }
        }

        /// <summary>
        /// Pops one hook; the compartment keeps producing hooked bitmaps until every earlier hook
        /// has been popped.
        /// </summary>
        public void RemoveHookedImageDisplaySurface(int id)
        {
            lock (_sync)
            {
                _HookedImageDisplaySurface.Remove(id);
                _display_compartments[id].UnHookDisplaySurface();
            }
        }

        /// <summary>
        /// Nests the same way as HookImageDisplaySurface. The pre-masked copy comes from the
        /// frame's pre-masked image property when present; otherwise it is the main display bitmap.
        /// </summary>
        public void HookPreMaskedImageDisplaySurface(int id, Image surface)
        {
            lock (_sync)
            {
                _HookedPreMaskedImageDisplaySurface[id] = surface;
                _display_compartments[id].HookPreMaskedSurface();
            }
        }

        public void RemovePreMaskHookedImageDisplaySurface(int id)
        {
            lock (_sync)
            {
                _HookedPreMaskedImageDisplaySurface.Remove(id);
                _display_compartments[id].UnHookPreMaskedSurface();
            }
        }

        /// <summary>
        /// Idempotent: an existing compartment for the key is kept, together with its queue and
        /// settings.
        /// </summary>
        private void _InitializeCompartment(int image_key)
        {
            lock (_sync)
            {
                if (!_display_compartments.Keys.Contains(image_key))
                {
                    _display_compartments[image_key] = new DisplayImageFilter2Compartment();
                }
            }
        }

        /// <summary>
        /// Runs once per incoming frame. A frame is queued to its key's compartment only while the
        /// count from _GetQueueCount is within BufferLimit; beyond that it is reported as dropped.
        /// Highlighted-motion frames end here, while other frames go on to base.Execute unless
        /// their ProcessImage() returns false.
        /// </summary>
        protected override void Execute(ImageData image_data)
        {
            var buffer_count = _GetQueueCount();
            _InitializeCompartment(image_data.ImageKey);
            // Evaluated per frame, so hiding or unhiding a surface takes effect from the next
            // frame queued to the compartment.
            _display_compartments[image_data.ImageKey].IsDisplayHidden = IsDisplayHidden(image_data.ImageKey);
            if (_fps.ContainsKey(image_data.ImageKey))
            {
                // The rate comes from frames shown earlier, so the first frames of a key carry no
                // fps_display.
                image_data.Properties.Set("fps_display", _fps[image_data.ImageKey]);
            }
            if (buffer_count <= BufferLimit)
            {
                if (_RestrictToRenderedSize)
                {
                    if (_DisplaySurfaces.ContainsKey(image_data.ImageKey))
                    {
                        // Only a surface inside a Viewbox yields a real size. Any other parent
                        // gives 10000x10000, which leaves the width effectively unrestricted.
                        image_data.Properties.Set("display_surfacesize", _GetSurfaceSize(_DisplaySurfaces[image_data.ImageKey]));
                    }
                }
                _display_compartments[image_data.ImageKey].InputQueue.Enqueue(image_data);
            }
            else if (buffer_count > BufferLimit)
            {
                AddFrameDropped(image_data);
            }

            if (image_data.IsHighlightedMotionImage() == false)
            {
                if (image_data.IsCapturedImage())
                {
                    // Captured frames refresh the sample before the ProcessImage() check, so a
                    // frame that is not passed on still updates the sample.
                    SampleImages.UpdateSample(image_data.ImageKey, image_data.Data);
                }
                if (image_data.ProcessImage() == false)
                {
                    return;
                }
                base.Execute(image_data);
            }
        }

        /// <summary>
        /// Lowercases the text and splits it on "x", and needs exactly two integer parts. For
        /// example, "1280X720" gives 1280x720, while "1280" or "axb" give 0x0.
        /// </summary>
        private System.Windows.Size _ParseResolution(string text)
        {
            System.Windows.Size d = new System.Windows.Size();
            if (String.IsNullOrWhiteSpace(text) == false)
            {
                var res = text.ToLower().Split(new string[] { "x" }, StringSplitOptions.RemoveEmptyEntries);
                if (res.Length == 2)
                {
                    var width = 0;
                    var height = 0;
                    if (Int32.TryParse(res[0], out width) && Int32.TryParse(res[1], out height))
                    {
                        d = new System.Windows.Size(width, height);
                    }
                }
            }
            return d;
        }

        private System.Windows.Size _GetSurfaceSize(Image display_surface)
        {
            // The 10000x10000 fallback means the ProcessImage clamp never shrinks frames narrower
            // than that.
            System.Windows.Size d = new System.Windows.Size(10000, 10000);
            if (display_surface.Parent is System.Windows.Controls.Viewbox)
            {
                d = new System.Windows.Size(((System.Windows.Controls.Viewbox)display_surface.Parent).ActualWidth, ((System.Windows.Controls.Viewbox)display_surface.Parent).ActualHeight);
            }
            return d;
        }

        /// <summary>
        /// Each tick either takes the busy flag or returns at once. It runs one synchronous pass at
        /// Background priority on the dispatcher of the first non-null display surface. Per
        /// compartment, the pass moves the unread main bitmap with its hooked and pre-masked
        /// copies, then the highlighted bitmap. Any exception, including First finding no non-null
        /// surface, is caught, so the flag is reset afterwards.
        /// </summary>
        private void _t_cb(object state)
        {
            if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                if (_DisplaySurfaces.Count > 0)
                {
                    try
                    {
                        // The whole pass runs on this dispatcher's thread, which WPF requires for
                        // setting Image.Source on these surfaces.
                        var dispatcher = _DisplaySurfaces.First(d => d.Value != null).Value.Dispatcher;
                        dispatcher.Invoke(() =>
                        {
                            foreach (var key in _display_compartments.Keys)
                            {
                                if (_DisplaySurfaces.ContainsKey(key))
                                {
                                    BitmapImage writable_bm = null;
                                    // Type 0 returns true only once per decoded frame, so the
                                    // surface is reassigned only when a new frame is ready.
                                    if (_display_compartments[key].GetImageToDisplay(out writable_bm, 0))
                                    {
                                        _DisplaySurfaces[key].Source = writable_bm;
                                        // Hooked and pre-masked copies are read only in a pass
                                        // that has just shown a new main frame.
                                        if (_HookedImageDisplaySurface.ContainsKey(key))
                                        {
                                            if (_display_compartments[key].GetImageToDisplay(out writable_bm, 2))
                                            {
                                                _HookedImageDisplaySurface[key].Source = writable_bm;
                                            }
                                        }
                                        if (_HookedPreMaskedImageDisplaySurface.ContainsKey(key))
                                        {
                                            if (_display_compartments[key].GetImageToDisplay(out writable_bm, 3))
                                            {
                                                _HookedPreMaskedImageDisplaySurface[key].Source = writable_bm;
                                            }
                                        }
                                        // Logged once per shown main frame for this key. Execute
                                        // attaches the stored result to later frames.
                                        _fps[key] = _fps_calc.LogActivity(key);
                                    }
                                }
                                lock (_sync)
                                {
                                    // Checked for every compartment, whether or not it has a main
                                    // surface. It runs under the filter lock because the
                                    // highlighted-surface setters change this map.
                                    if (_HighLightedMotionImageDisplaySurface.ContainsKey(key))
                                    {
                                        BitmapImage writable_bm = null;
                                        if (_display_compartments[key].GetImageToDisplay(out writable_bm, 1))
                                        {
                                            _HighLightedMotionImageDisplaySurface[key].Source = writable_bm;
                                        }
                                    }
                                }
                            }
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                _is_busy = 0;
            }
        }

        private delegate void _DrawImageDelegate(Image display_surface, ImageData image_data, System.Windows.Size display_resolution, bool is_highlightedmotion_image);

        /// <summary>
        /// Copies the bitmap's pixels into writable_bm. The caller's reference is replaced with a
        /// new WriteableBitmap when it is null or its size differs from the source.
        /// </summary>
        private void _AssignWritableBitmap(ref WriteableBitmap writable_bm, BitmapImage bs)
        {
            BitmapSource source = bs;
            // Предыдущий WriteableBitmap может быть пустым или иметь другой размер изображения
            //
            bool shouldCreate = false;
            if (writable_bm == null)
            {
                shouldCreate = true;
            }
            else
            {
                // Width and Height are device-independent sizes, so this check compares
                // DPI-adjusted dimensions, while the new bitmap is created in pixels.
                if (writable_bm.Width != source.Width || writable_bm.Height != source.Height)
                {
                    shouldCreate = true;
                }
            }

            // Поэтому создайте новый WriteableBitmap
            //
            if (shouldCreate)
            {
                writable_bm = new WriteableBitmap(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, source.Format, null);
            }

            // Копирование пикселей из исходного растрового изображения и запись их в
            // WriteableBitmap.
            //
            int bytesPerPixel = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            // bytesPerPixel, computed just above, is the row stride rounded up to whole bytes. For
            // example, 640 pixels at 32 bits give (20480 + 7) / 8 = 2560, and 480 rows need a
            // 1,228,800-byte buffer.
            byte[] pixels = new byte[bytesPerPixel * source.PixelHeight];

            source.CopyPixels(pixels, bytesPerPixel, 0);
            // Writes the full rectangle in one call, using the same stride as the copy.
            writable_bm.WritePixels(
                new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight),
                pixels, bytesPerPixel, 0);
        }
    }

    /// <summary>
    /// Holds one key's frame queue and its latest decoded bitmaps. ProcessImage writes them under
    /// _sync and clears the matching read pin; GetImageToDisplay hands each bitmap out once and
    /// sets the pin again.
    /// </summary>
    public class DisplayImageFilter2Compartment : ImageProcessingCompartmentBase
    {
        public DisplayImageFilter2Compartment()
        {
        }

        private string DEFAULT_DISPLAY_RESLOUTION = "640x480";
        /// <summary>
        /// Main display bitmap, decoded at the limited width. The hooked and pre-masked slots share
        /// it when they use the scaled image.
        /// </summary>
        private BitmapImage _ImageToDisplay = null;
        /// <summary>
        /// Encoded bytes of the last displayed frame, returned by GetImageLiveImage.
        /// </summary>
        private byte[] _ImagetoDisplayData = new byte[0];
        private BitmapImage _HighlightedImageToDisplay = null;
        private BitmapImage _HookedImageToDisplay = null;
        private BitmapImage _HookedPreMaskedImageToDisplay = null;
        private object _sync = new object();
        /// <summary>
        /// A pin is true before any bitmap is produced and after its bitmap is read; in both states
        /// GetImageToDisplay returns false for that slot.
        /// </summary>
        private bool _ImageReadPin = true;
        private bool _HighlightedImageReadPin = true;
        private bool _HookedImageReadPin = true;
        private bool _HookedPreMaskedImageReadPin = true;
        private ValriRen.NVR.Utilities.FrequencyCalculator _fps_calc = new NVR.Utilities.FrequencyCalculator();
        /// <summary>
        /// surface hooked at displat size
        /// </summary>
        private bool _surface_hooked_at_display_resolution = false;
        /// <summary>
        /// Used as counters: each hook pushes an entry and each unhook pops one, and the slot is
        /// fed while any entry remains.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentStack<bool> _display_hooks = new System.Collections.Concurrent.ConcurrentStack<bool>();
        private System.Collections.Concurrent.ConcurrentStack<bool> _premasked_image_hooks = new System.Collections.Concurrent.ConcurrentStack<bool>();
        private System.Windows.Size _DisplaySize;
        private Image _DisplaySurface;

        /// <summary>
        /// Defaults to false. When true, frames lacking "resolution_decoded" are treated as
        /// 640x480; otherwise they are treated as 0x0.
        /// </summary>
        public bool UseDefaultDisplayResolution { get; set; }
        /// <summary>
        /// Copied from the filter on every Execute; while it is true, ProcessImage decodes nothing.
        /// </summary>
        public bool IsDisplayHidden { get; set; }
        public System.Windows.Size DisplaySize
        {
            get
            {
                return _DisplaySize;
            }
            set
            {
                _DisplaySize = value;
            }
        }
        public Image DisplaySurface
        {
            get
            {
                return _DisplaySurface;
            }
            set
            {
                _DisplaySurface = value;
            }
        }

        /// <summary>
        /// Always returns true. The array is the stored reference and stays empty until the first
        /// frame is displayed.
        /// </summary>
        public bool GetImageLiveImage(out byte[] data)
        {
            bool d = false;
            data = new byte[0];
            lock(_sync)
            {
                data = _ImagetoDisplayData;
                d = true;
            }
            return d;
        }

        /// <summary>
        /// type selects the slot: 0 main, 1 highlighted motion, 2 hooked, 3 pre-masked; any other
        /// value returns false. Each slot yields its bitmap once per decode.
        /// </summary>
        public bool GetImageToDisplay(out BitmapImage bitmap, byte type = 0)
        {
            bool d = false;
            bitmap = null;
            lock (_sync)
            {
                if (type == 0)
                {
                    if (_ImageReadPin == false)
                    {
                        bitmap = _ImageToDisplay;
                        _ImageReadPin = true;
                        d = true;
                    }
                }
                else if (type == 1)
                {
                    if (_HighlightedImageReadPin == false)
                    {
                        bitmap = _HighlightedImageToDisplay;
                        _HighlightedImageReadPin = true;
                        d = true;
                    }
                }
                else if (type == 2)
                {
                    if (_HookedImageReadPin == false)
                    {
                        bitmap = _HookedImageToDisplay;
                        _HookedImageReadPin = true;
                        d = true;
                    }
                }
                else if (type == 3)
                {
                    if (_HookedPreMaskedImageReadPin == false)
                    {
                        bitmap = _HookedPreMaskedImageToDisplay;
                        _HookedPreMaskedImageReadPin = true;
                        d = true;
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// The flag is shared by all nested hooks, so the last call decides the mode. True makes
        /// hooked copies decode at full size; false makes them reuse the scaled display bitmap.
        /// </summary>
        public void HookDisplaySurface(bool use_display_resolution)
        {
            _surface_hooked_at_display_resolution = use_display_resolution;
            _display_hooks.Push(true);
        }

        /// <summary>
        /// True while at least one hook is outstanding.
        /// </summary>
        public Boolean IsSurfaceHooked()
        {
            bool d = _display_hooks.Count > 0;
            return d;
        }

        /// <summary>
        /// Popping an empty stack does nothing, so extra unhooks have no effect.
        /// </summary>
        public void UnHookDisplaySurface()
        {
            bool d;
            _display_hooks.TryPop(out d);
        }

        public void HookPreMaskedSurface()
        {
            _premasked_image_hooks.Push(true);
        }

        public Boolean IsPreMaskedSurfaceHooked()
        {
            bool d = _premasked_image_hooks.Count > 0;
            return d;
        }

        public void UnHookPreMaskedSurface()
        {
            bool d;
            _premasked_image_hooks.TryPop(out d);
        }

        /// <summary>
        /// Decodes only frames flagged "display" while the key is visible. Normal frames get a
        /// width limit and feed the main, hooked and pre-masked slots; highlighted-motion frames
        /// fill only the highlighted slot. Afterwards the waiting queue is trimmed.
        /// </summary>
        protected override void ProcessImage(ImageData image_data)
        {
            image_data.Properties.Set("buffercount_DisplayImageCanvasCompartmentINPUT", InputQueue.Count);
            if (image_data.Properties.Get<bool>("display", false) && IsDisplayHidden == false)
            {
                if (image_data.IsHighlightedMotionImage() == false)
                {
                    // The width limit is the configured size clamped to the decoded resolution,
                    // then to the rendered surface width. For example, 1920 configured, 1280
                    // decoded and an 800-wide Viewbox give 800.
                    System.Windows.Size display_size = _GetDisplayResolution(image_data);
                    System.Windows.Size display_surfacesize = image_data.Properties.Get<System.Windows.Size>("display_surfacesize", display_size);
                    if (display_size.Width > display_surfacesize.Width)
                    {
                        display_size = display_surfacesize;
                    }
                    image_data.Properties.Set("displayed", true);
                    image_data.Properties.Set("resolution_display", display_size);

                    BitmapImage bm = new BitmapImage();
                    bm.BeginInit();
                    // A width of 0, or of 32767 and above, decodes at the source size. Setting
                    // only DecodePixelWidth lets WPF keep the aspect ratio.
                    if (display_size.Width < 32767 && display_size.Width != 0)
                    {
                        bm.DecodePixelWidth = (Int32)display_size.Width;
                    }
                    byte[] data = image_data.Data.ToArray();
                    bm.StreamSource = new MemoryStream(data);
                    bm.EndInit();
                    // Freezing lets the dispatcher thread use a bitmap created on this processing
                    // thread.
                    bm.Freeze();
                    // New bitmaps overwrite unread ones, so a slow UI skips frames rather than
                    // queueing them.
                    lock (_sync)
                    {
                        _ImagetoDisplayData = data;
                        _ImageToDisplay = bm;
                        _ImageReadPin = false;
                        if (_display_hooks.Count > 0)
                        {
                            if(_surface_hooked_at_display_resolution)
                            {
                                // Decoded again from the full data without a width limit, so the
                                // hooked surface gets the source resolution.
                                _HookedImageToDisplay = _CreateBitmapToHook(image_data.Data.ToArray());
                            }
                            else
                            {
                                _HookedImageToDisplay = bm;
                            }
                            
                            _HookedImageReadPin = false;
                        }
                        if (_premasked_image_hooks.Count > 0)
                        {
                            if(image_data.Properties.Exists(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE))
                            {
                                // The pre-masked stream is decoded at full size; when the property
                                // is absent, the scaled display bitmap is reused.
                                _HookedPreMaskedImageToDisplay = _CreateBitmapToHook(image_data.Properties.Get<MemoryStream>(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE, new MemoryStream()).ToArray());
                            }
                            else
                            {
                                _HookedPreMaskedImageToDisplay = bm;
                            }
                            _HookedPreMaskedImageReadPin = false;
                        }
                    }
                }
                else
                {
                    // Highlighted-motion frames are decoded with no width limit.
                    BitmapImage bm = new BitmapImage();
                    bm.BeginInit();
                    bm.StreamSource = new MemoryStream(image_data.Data.ToArray());
                    bm.EndInit();
                    bm.Freeze();
                    lock (_sync)
                    {
                        _HighlightedImageToDisplay = bm;
                        _HighlightedImageReadPin = false;
                    }
                }
            }

            // Leaves one waiting frame plus any non-captured ones. For example, [C1, N1, C2, C3]
            // drops C1 and C2, stops with C3 left, then re-enqueues N1 to give [C3, N1]. A failed
            // TryDequeue simply loops again.
            var input_frame_jump_back = new List<ImageData>();
            while (InputQueue.Count > 1)
            {
                if (InputQueue.TryDequeue(out var input_frame))
                {
                    if (input_frame.IsCapturedImage() == false)
                    {
                        input_frame_jump_back.Add(input_frame);
                    }
                }
            }
            foreach(var input_frame in input_frame_jump_back)
            {
                InputQueue.Enqueue(input_frame);
            }
        }

        private BitmapImage _CreateBitmapToHook(byte[] data)
        {
            BitmapImage bm = new BitmapImage();
            bm.BeginInit();
            bm.StreamSource = new MemoryStream(data);
            bm.EndInit();
            bm.Freeze();
            return bm;
        }

        /// <summary>
        /// Starts from the configured size when its width is positive. It switches to the decoded
        /// resolution if that size is zero in either dimension or wider than the decoded width. For
        /// example, with no configured size and a decoded 1280x720, the result is 1280x720.
        /// </summary>
        private System.Windows.Size _GetDisplayResolution(ImageData image_data)
        {
            System.Windows.Size d = new System.Windows.Size();
            lock (_sync)
            {
                if (_DisplaySize.Width > 0)
                {
                    d = _DisplaySize;
                }
                // A missing "resolution_decoded" falls back to 640x480 or "0x0", and "0x0" is also
                // passed as the parse fallback.
                var decoded = Utilities.General.ParseResolution(image_data.Properties.Get<string>("resolution_decoded", UseDefaultDisplayResolution ? DEFAULT_DISPLAY_RESLOUTION : "0x0"), "0x0");
                if (d.Width == 0 || d.Height == 0)
                {
                    d = decoded;
                }
                else if (d.Width > decoded.Width)
                {
                    d = decoded;
                }
            }
            return d;
        }
    }
}
