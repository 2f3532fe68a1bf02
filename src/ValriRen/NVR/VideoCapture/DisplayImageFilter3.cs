/*
 * Shows incoming video frames on WPF Image controls, one per image key, and passes frames that are
 * not highlighted-motion images on down the filter chain. Execute decides for each frame whether
 * to draw it, count it as dropped, or always draw it when it is a cached image. For a drawn frame,
 * _DisplayTheImage picks a target resolution and _DrawImage decodes the frame to that width.
 * _DrawImage writes the pixels into a WriteableBitmap kept per key and reused until the decoded
 * size changes. Surfaces, bitmaps, sizes and hide flags live in per-key dictionaries, mostly
 * accessed under _sync, while UI objects are changed through each surface's Dispatcher.
 * SampleImageRenderer keeps the latest raw bytes of captured frames for thumbnails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using DrawingColor = System.Drawing.Color;
using DrawingFontFamily = System.Drawing.FontFamily;
using DrawingFontStyle = System.Drawing.FontStyle;
using DrawingPoint = System.Drawing.Point;
using DrawingSize = System.Drawing.Size;
using DrawingBitmap = System.Drawing.Bitmap;
using DrawingGraphics = System.Drawing.Graphics;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoCapture
{
    /// <summary>
    /// A filter stage that renders frames to registered surfaces before calling base.Execute;
    /// callers register surfaces with AddDisplaySurface or the Hook methods before frames arrive.
    /// </summary>
    public class DisplayImageFilter3 : ImageOperationBase
    {

        /// <summary>
        /// Fallback resolution used by GetDisplaySize and by _GetDisplayResolution when a frame has
        /// no "resolution_decoded" property and UseDefaultDisplayResolution is true.
        /// </summary>
        private string DEFAULT_DISPLAY_RESLOUTION = "640x480";

        /// <summary>
        /// Per-key bitmap that the main surface shows; _DrawImage writes each new frame into it in
        /// place, so any Image whose Source points at it sees the update. A null entry forces a new
        /// bitmap on the next draw.
        /// </summary>
        private Dictionary<int, WriteableBitmap> _writable_bm = new Dictionary<int, WriteableBitmap>();
        /// <summary>
        /// Same as _writable_bm, but for highlighted-motion frames.
        /// </summary>
        private Dictionary<int, WriteableBitmap> _highlightedimage_writable_bm = new Dictionary<int, WriteableBitmap>();
        private Dictionary<int, Image> _DisplaySurfaces = new Dictionary<int, Image>();
        private Dictionary<int, Image> _HighLightedMotionImageDisplaySurface = new Dictionary<int, Image>();
        /// <summary>
        /// Per-key hide flag set by HideDisplay; a true flag stops _DrawImage from storing a new
        /// bitmap for that key.
        /// </summary>
        private Dictionary<int, bool> _hidden_display = new Dictionary<int, bool>();
        /// <summary>
        /// Requested display size per key; a zero width or height means "use the decoded
        /// resolution".
        /// </summary>
        private Dictionary<int, Size> _DisplaySize = new Dictionary<int, Size>();
        /// <summary>
        /// _fps_calc counts only frames that are actually displayed, while _fps_calc2 counts every
        /// frame entering Execute.
        /// </summary>
        private FrequencyCalculator _fps_calc = new FrequencyCalculator();
        private FrequencyCalculator _fps_calc2 = new FrequencyCalculator();
        private object _sync = new object();
        /// <summary>
        /// Size of the last bitmap created per key, compared with each decoded frame to decide
        /// whether a new WriteableBitmap is needed.
        /// </summary>
        private Dictionary<int, Size> _writable_bm_size = new Dictionary<int, Size>();
        private Dictionary<int, Size> _highlighted_writable_bm_size = new Dictionary<int, Size>();

        /// <summary>
        /// Keeps the latest encoded bytes of each captured frame per key and decodes them on
        /// request, so a thumbnail can be produced without a live surface.
        /// </summary>
        public class SampleImageRenderer
        {
            private Dictionary<int, DateTime> _last_updated = new Dictionary<int, DateTime>();
            private System.Collections.Concurrent.ConcurrentDictionary<int, byte[]> _image_sample_data =
                new System.Collections.Concurrent.ConcurrentDictionary<int, byte[]>();

            /// <summary>
            /// Stores a full copy of the stream's bytes (ToArray ignores Position), replacing any
            /// earlier sample for the id; the concurrent dictionary allows writes from the filter
            /// thread while another thread reads.
            /// </summary>
            public void UpdateSample(int id, MemoryStream msdata)
            {
                bool should_update = false;

                should_update = true;

                if (should_update)
                {
                    _image_sample_data[id] = msdata.ToArray();
                }
            }

            public BitmapSource GetSample(int id)
            {
                BitmapSource bs = GetSample(id, new Size(320, 240));
                return bs;
            }

            /// <summary>
            /// Decodes the stored sample scaled to image_size.Width, with the height following the
            /// aspect ratio. With no sample, asks GraphicsHelper for a black image of image_size
            /// and writes "No Image" on it.
            /// </summary>
            public BitmapSource GetSample(int id, Size image_size)
            {
                byte[] data = new byte[] { };
                BitmapSource bmpsource = null;
                if (_image_sample_data.TryGetValue(id, out data))
                {
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    // Widths of Int16.MaxValue or more skip scaling and decode at native size.
                    if (image_size.Width < Int16.MaxValue)
                        bi.DecodePixelWidth = (int)image_size.Width;
                    bi.StreamSource = new MemoryStream(data);
                    bi.EndInit();

                    bmpsource = bi;
                }
                else
                {
                    var drawing_helper = new ValriRen.WPF.Utilities.GraphicsHelper();
                    bmpsource = drawing_helper.CreateImageSource(image_size, Brushes.Black);
                    bmpsource = drawing_helper.WriteOnBitmapSource(bmpsource, "No Image", new Point(10, 10),
                        new Typeface("Arial"), 12, Brushes.White);
                     
                }
                return bmpsource;
            }
        }

        public bool UseDefaultDisplayResolution { get; set; }

        public SampleImageRenderer SampleImages { get; set; }

        /// <summary>
        /// Display starts at the default resolution and a new sample store.
        /// </summary>
        public DisplayImageFilter3()
        {
            FilterName = "DisplayImageFilter3";
            SampleImages = new SampleImageRenderer();
            UseDefaultDisplayResolution = true;
        }


        /// <summary>
        /// Binds kernel32's RtlMoveMemory to copy Length bytes between two unmanaged addresses.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);



        /// <summary>
        /// Target for the pre-masked image of a key; Active lets the hook be switched off without
        /// losing the target.
        /// </summary>
        private class HookedImage
        {
            public bool Active { get; set; }

            public Image ImageTarget { get; set; }

            public HookedImage()
            {
                Active = true;
            }
        }

        /// <summary>
        /// Per-key pre-masked hooks, read by Execute under _sync.
        /// </summary>
        private Dictionary<int, HookedImage> _HookedPreMaskedImageToDisplay = new Dictionary<int, HookedImage>();

        /// <summary>
        /// Only deactivates the hook, keeping its target, so a later
        /// HookPreMaskedImageDisplaySurface can re-enable it.
        /// </summary>
        public void RemovePreMaskHookedImageDisplaySurface(int id)
        {
            lock (_sync)
            {
                if (_HookedPreMaskedImageToDisplay.ContainsKey(id))
                {
                    _HookedPreMaskedImageToDisplay[id].Active = false;
                }
            }
        }

        /// <summary>
        /// Creates the hook on first use, then always reactivates it and replaces its target, so
        /// the latest caller's Image wins.
        /// </summary>
        public void HookPreMaskedImageDisplaySurface(int id, Image source)
        {
            lock (_sync)
            {
                if (!_HookedPreMaskedImageToDisplay.ContainsKey(id))
                {
                    _HookedPreMaskedImageToDisplay[id] = new HookedImage();
                }
                _HookedPreMaskedImageToDisplay[id].Active = true;
                _HookedPreMaskedImageToDisplay[id].ImageTarget = source;
            }
        }

        private bool _RestrictToRenderedSize = true;
        /// <summary>
        /// When true, _DrawImage caps the decode width at the rendered size of a surface inside a
        /// Viewbox.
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
        /// Returns null for keys with no registered surface; reads the dictionary without taking
        /// _sync.
        /// </summary>
        public Image GetDisplaySurface(int id)
        {
            Image result = null;

            if (_DisplaySurfaces.ContainsKey(id))
            {
                result = _DisplaySurfaces[id];
            }

            return result;
        }

        /// <summary>
        /// Hiding replaces the surface image with a 320x240 dark slate blue placeholder. It also
        /// nulls both cached bitmaps, so the first frame after unhiding builds a new bitmap and
        /// reassigns it to the surface. Setting Source requires the caller to be on the surface's
        /// dispatcher thread.
        /// </summary>
        public void HideDisplay(int id, bool hide)
        {
            lock (_sync)
            {
                _hidden_display[id] = hide;
                if (_DisplaySurfaces.ContainsKey(id) && _hidden_display[id])
                {
                    var gh = new ValriRen.WPF.Utilities.GraphicsHelper();
                    _DisplaySurfaces[id].Source = gh.CreateImageSource(
                        new Size(320, 240),
                        Brushes.DarkSlateBlue) as ImageSource;

                    _writable_bm[id] = null;
                    _highlightedimage_writable_bm[id] = null;
                }
            }
        }

        /// <summary>
        /// A key counts as hidden if flagged by HideDisplay, if its surface is not visible, or if
        /// no surface is registered for it.
        /// </summary>
        public bool IsDisplayHidden(int id)
        {
            bool result = false;

            lock (_sync)
            {
                if (_hidden_display.ContainsKey(id))
                {
                    result = _hidden_display[id];
                }
                if (!result)
                {
                    if (_DisplaySurfaces.ContainsKey(id))
                    {
                        result = _DisplaySurfaces[id].IsVisible == false;
                    }
                    else
                    {
                        // No registered surface means nothing to draw on, so the key is reported
                        // hidden.
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 32768 is beyond Int16.MaxValue, so it never sets a decode width itself.
        /// _GetDisplayResolution then replaces it with the frame's decoded resolution, because the
        /// requested width is larger.
        /// </summary>
        public void SetDisplaySizeToNative(int id)
        {
            UpdateDisplaySize(id, new Size(32768, 32768));
        }

        public void UpdateDisplaySize(int id, Size size)
        {
            lock (_sync)
            {
                _DisplaySize[id] = size;
            }
        }

        /// <summary>
        /// Parses "WIDTHxHEIGHT", case-insensitive; e.g. "1280X720" gives 1280x720. Anything
        /// without exactly two integer parts, such as "abc" or "1x2x3", yields 0x0.
        /// </summary>
        private Size _ParseResolution(string text)
        {
            Size result = new Size();
            if (!string.IsNullOrWhiteSpace(text))
            {
                string[] split = text.ToLower().Split(new string[] { "x" }, StringSplitOptions.RemoveEmptyEntries);
                if (split.Length == 2)
                {
                    int x = 0;
                    int y = 0;
                    if (Int32.TryParse(split[0], out x) && Int32.TryParse(split[1], out y))
                    {
                        result = new Size(x, y);
                    }
                }
            }
            return result;
        }



        /// <summary>
        /// Returns the size set by UpdateDisplaySize, else 640x480 from the default string.
        /// </summary>
        public Size GetDisplaySize(int id)
        {
            Size result = _ParseResolution(DEFAULT_DISPLAY_RESLOUTION);

            lock (_sync)
            {
                if (_DisplaySize.ContainsKey(id))
                {
                    result = _DisplaySize[id];
                }
            }

            return result;
        }

        /// <summary>
        /// Ids of surfaces ever added; RemoveDisplaySurface does not take ids out of this list.
        /// </summary>
        private List<int> _display_surfaces_id = new List<int>();

        /// <summary>
        /// The first surface registered for an id is kept; later calls with the same id are ignored
        /// until RemoveDisplaySurface.
        /// </summary>
        public void AddDisplaySurface(int id, Image surface)
        {
            lock (_sync)
            {
                if (!_DisplaySurfaces.ContainsKey(id))
                {
                    _DisplaySurfaces[id] = surface;
                    if (!_display_surfaces_id.Contains(id))
                    {
                        _display_surfaces_id.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the remembered bitmap size and display size, but because the bitmap entry is
        /// gone, the next draw after re-adding creates a fresh bitmap.
        /// </summary>
        public void RemoveDisplaySurface(int id)
        {
            lock (_sync)
            {
                _DisplaySurfaces.Remove(id);
                _writable_bm.Remove(id);
                _hidden_display.Remove(id);
            }
        }

        /// <summary>
        /// Clears surfaces and bitmaps for every key, but keeps hide flags and display sizes.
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
        /// Unlike AddDisplaySurface, this replaces any existing surface for the id.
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
                _highlightedimage_writable_bm.Remove(id);
            }
        }

        /// <summary>
        /// Returns the current highlighted bitmap for binding, which is null until the first
        /// highlighted frame is drawn; the null entry ensures _DrawImage finds the key.
        /// </summary>
        public ImageSource HookHighLightedMotionImageDisplaySurface(int id)
        {
            ImageSource result = null;
            lock (_sync)
            {
                if (!_highlightedimage_writable_bm.ContainsKey(id))
                {
                    _highlightedimage_writable_bm[id] = null;
                }
                if (_highlightedimage_writable_bm.ContainsKey(id))
                {
                    result = _highlightedimage_writable_bm[id];
                }
            }
            return result;
        }

        /// <summary>
        /// Points an extra Image at the key's current bitmap, which may be null. Frames written in
        /// place show up on it, but when _DrawImage creates a new bitmap only the registered
        /// surface is reassigned.
        /// </summary>
        public void HookImageDisplaySurface(int id, Image surface)
        {
            lock (_sync)
            {
                if (!_writable_bm.ContainsKey(id))
                {
                    _writable_bm[id] = null;
                }
                if (_writable_bm.ContainsKey(id))
                {
                    surface.Source = _writable_bm[id];
                }
            }
        }

        public void RemoveHookedImageDisplaySurface(int id)
        {

        }

        /// <summary>
        /// Used by _DisplayImage to throttle frames per key.
        /// </summary>
        private Dictionary<int, long> _last_activity = new Dictionary<int, long>(); //image key, and last ticks

        /// <summary>
        /// Frame-rate limiter: frames whose FPS property exceeds display_fps are shown only once
        /// per 1000/display_fps ms. For example, display_fps 10 gives a 100 ms period. Frames at or
        /// below display_fps always pass.
        /// </summary>
        private bool _DisplayImage(ImageData image_data, float display_fps)
        {
            bool show = true;
            float fps = image_data.Properties.Get<float>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS, 0.0f);

            if (fps > display_fps)
            {
                if (!_last_activity.ContainsKey(image_data.ImageKey))
                {
                    _last_activity[image_data.ImageKey] = DateTime.Now.Ticks;
                }
                else
                {
                    // The period is in whole milliseconds, e.g. display_fps 30 gives 33.
                    long wait_period = (long)(1000.0f / display_fps);

                    long diff = (DateTime.Now.Ticks - _last_activity[image_data.ImageKey]) / TimeSpan.TicksPerMillisecond;
                    show = diff >= wait_period;
                    if (show)
                    {
                        // Moves the mark back by the overshoot so the cadence does not drift; e.g.
                        // diff 130 with wait 100 sets the mark 30 ms in the past, so the next
                        // frame is shown 70 ms later.
                        _last_activity[image_data.ImageKey] = DateTime.Now.Ticks - ((diff - wait_period) * TimeSpan.TicksPerMillisecond);
                    }
                }
            }

            return show;

        }

        /// <summary>
        /// Frames are drawn only while the filter queue is within BufferLimit, the frame carries
        /// display=true, and the key is not hidden. Otherwise non-captured frames are drawn anyway,
        /// and captured frames over the limit are counted as dropped.
        /// </summary>
        protected override void Execute(ImageData image_data)
        {
            int queue_count = _GetQueueCount();

            image_data.Properties.Set("fps_displayin", _fps_calc2.LogActivity(image_data.ImageKey));

            // IsDisplayHidden takes _sync itself, so it is called here outside any lock.
            if (queue_count <= BufferLimit && image_data.Properties.Get<bool>("display", false) && !IsDisplayHidden(image_data.ImageKey))
            {
                image_data.Properties.Set("fps_display", _fps_calc.LogActivity(image_data.ImageKey));
                _DisplayTheImage(image_data);

                Image hooked_target = null;
                lock (_sync)
                {
                    if (_HookedPreMaskedImageToDisplay.ContainsKey(image_data.ImageKey) && _HookedPreMaskedImageToDisplay[image_data.ImageKey].Active)
                    {
                        hooked_target = _HookedPreMaskedImageToDisplay[image_data.ImageKey].ImageTarget;
                    }
                }
                {
                    if (hooked_target != null)
                    {
                        // Decodes the PRE_MASKED_IMAGE stream, or the frame data if that property
                        // is missing, from a byte copy so the source stream is left untouched.
                        BitmapImage bi = new BitmapImage();
                        bi.BeginInit();
                        bi.StreamSource = new MemoryStream(image_data.Properties.Get<MemoryStream>(new Constants().VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.PRE_MASKED_IMAGE, image_data.Data).ToArray());
                        bi.EndInit();
                        // Freezing lets the bitmap, built on this thread, be assigned on the UI
                        // thread.
                        bi.Freeze();
                        // This UI thread call runs after _sync is released, so the calling thread
                        // waits here without the lock until the dispatcher runs it.
                        hooked_target.Dispatcher.Invoke(
                            new Action(() =>
                            {
                                hooked_target.Source = bi;
                            }), DispatcherPriority.Input
                            );
                    }
                }
            }
            else if (!image_data.IsCapturedImage()) //always display cached images
            { 
                _DisplayTheImage(image_data);
            }
            else if (queue_count > BufferLimit)
            {
                // Only captured frames arriving while the queue exceeds BufferLimit are counted as
                // dropped; captured frames rejected for display flags or hiding are not.
                AddFrameDropped(image_data);
            }

            // Highlighted-motion frames end here, never reaching the sample store or the next
            // filter.
            if (!image_data.IsHighlightedMotionImage())
            {
                if (image_data.IsCapturedImage())
                {
                    SampleImages.UpdateSample(image_data.ImageKey, image_data.Data);
                }

                // A frame that reports no further processing stops after display and sampling.
                if (!image_data.ProcessImage())
                {
                    return;
                }

                base.Execute(image_data);
            }
        }

        /// <summary>
        /// Normal frames go to the registered surface at the computed resolution and are marked
        /// "displayed". Highlighted frames go to their own surface at
        /// "resolution_highlightedimage", falling back to 320x240 when it is missing or unparsable.
        /// </summary>
        private void _DisplayTheImage(ImageData image_data)
        {
            if (!image_data.IsHighlightedMotionImage())
            {
                Size display_resolution = _GetDisplayResolution(image_data);
                // Both properties are set even when no surface is registered for the key.
                image_data.Properties.Set("displayed", true);

                image_data.Properties.Set("resolution_display", display_resolution);
                if (_DisplaySurfaces.ContainsKey(image_data.ImageKey))
                {
                    _DrawImage(_DisplaySurfaces[image_data.ImageKey], image_data, display_resolution, false);
                }
            }
            else
            {
                if (_HighLightedMotionImageDisplaySurface.ContainsKey(image_data.ImageKey))
                {
                    string resolution_highlightedimage = image_data.Properties.Get<string>("resolution_highlightedimage", "320x240");
                    Size res;
                    if (!Utilities.General.TryParseResolution(resolution_highlightedimage, out res))
                        res = new Size(320, 240);

                    _DrawImage(_HighLightedMotionImageDisplaySurface[image_data.ImageKey], image_data, res, true);
                }
            }
        }

        /// <summary>
        /// Picks the decode size: the requested display size if set, else the frame's decoded
        /// resolution, which defaults to 640x480 or 0x0.
        /// </summary>
        private Size _GetDisplayResolution(ImageData image_data)
        {
            Size display_size = new Size(0, 0);

            Size image_data_res;
            lock (_sync)
            {
                if (_DisplaySize.ContainsKey(image_data.ImageKey))
                {
                    display_size = _DisplaySize[image_data.ImageKey];
                }

                image_data_res = _ParseResolution(image_data.Properties.Get<string>("resolution_decoded", UseDefaultDisplayResolution ? DEFAULT_DISPLAY_RESLOUTION : "0x0"));
                if (display_size.Width == 0 || display_size.Height == 0)
                {
                    display_size = image_data_res;
                }
                else
                {
                    // Never upscales: display 800x600 with decoded 640x480 gives 640x480, while
                    // display 320x240 with decoded 1280x720 stays 320x240.
                    if (display_size.Width > image_data_res.Width)
                    {
                        display_size = image_data_res;
                    }
                } 

            }

            return display_size;
        }

        /// <summary>
        /// Encapsulates a generic method that defines how to draw the image.
        /// </summary>
        private delegate void _DrawImageDelegate(
            Image display_surface,
            ImageData image_data,
            Size display_resolution,
            bool is_highlightedmotion_image);
        /// <summary>
        /// Decodes the frame at display_resolution and copies its pixels into the key's cached
        /// WriteableBitmap on the surface's UI thread. A new bitmap is created and assigned to the
        /// surface first when none exists or the decoded size changed.
        /// </summary>
        private void _DrawImage(Image display_surface, ImageData image_data,
            Size display_resolution, bool is_highlightedmotion_image)
        {

            WriteableBitmap writable_bm = null;

            if (is_highlightedmotion_image)
            {
                lock (_sync)
                {
                    if (!_highlightedimage_writable_bm.ContainsKey(image_data.ImageKey))
                    {
                        _highlightedimage_writable_bm[image_data.ImageKey] = null;
                    }
                    writable_bm = _highlightedimage_writable_bm[image_data.ImageKey];
                }
            }
            else
            {
                // With RestrictToRenderedSize, a surface in a Viewbox limits the width. A Viewbox
                // not yet laid out reports 0, making the resolution 0x0, which decodes at native
                // size.
                if (_RestrictToRenderedSize)
                {
                    Size surface_size = _GetSurfaceSize(display_surface);
                    if (display_resolution.Width > surface_size.Width)
                    {
                        display_resolution = surface_size;
                        image_data.Properties.Set("resolution_display", new Size(display_resolution.Width, display_resolution.Height));
                    }
                }

                lock (_sync)
                {
                    if (!_writable_bm.ContainsKey(image_data.ImageKey))
                    {
                        _writable_bm[image_data.ImageKey] = null;
                    }
                    writable_bm = _writable_bm[image_data.ImageKey];
                }
            }

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // A width of 0 or of Int16.MaxValue or more leaves the image at its native size.
            if (display_resolution.Width < Int16.MaxValue && display_resolution.Width != 0)
                bi.DecodePixelWidth = (int)display_resolution.Width;
            bi.StreamSource = new MemoryStream(image_data.Data.ToArray());
            bi.EndInit();
            BitmapSource bit = bi;
            bool update_source = false;
            // Sizes are compared in device-independent units (Width/Height), while the bitmap is
            // created from pixel dimensions.
            if (writable_bm == null)
            {
                update_source = true;
            }
            else
            {
                //check if dimensions are different, and if so, refresh the image source!
                if (is_highlightedmotion_image)
                {
                    if (_highlighted_writable_bm_size.ContainsKey(image_data.ImageKey))
                    {
                        if (_highlighted_writable_bm_size[image_data.ImageKey].Width != bit.Width || _highlighted_writable_bm_size[image_data.ImageKey].Height != bit.Height)
                        {
                            //update source version:
                            update_source = true;
                        }
                    }
                    else
                    {
                        update_source = true;
                    }
                }
                else
                {
                    if (_writable_bm_size.ContainsKey(image_data.ImageKey))
                    {
                        if (_writable_bm_size[image_data.ImageKey].Width != bit.Width || _writable_bm_size[image_data.ImageKey].Height != bit.Height)
                        {
                            //update source version:
                            update_source = true;
                        }
                    }
                    else
                    {
                        update_source = true;
                    }
                }
            }

            if (update_source)
            {
                try
                {
                    // The WriteableBitmap is created on the surface's dispatcher so it belongs to
                    // the UI thread that later writes to and displays it.
                    display_surface.Dispatcher.Invoke(() =>
                    {
                        writable_bm = new WriteableBitmap(bit.PixelWidth, bit.PixelHeight, bit.DpiX, bit.DpiY, bit.Format, null);
                        if (display_surface != null)
                        {
                            System.Diagnostics.Debug.WriteLine("assiging surface : " + image_data.ImageKey.ToString());
                            display_surface.Source = writable_bm;                            
                        }
                    }, DispatcherPriority.Input);
                }
                catch (System.Exception)
                {

                }

                //remember the resolution of the new source
                if (is_highlightedmotion_image)
                {
                    // The size is recorded even if the dispatcher call threw, because the
                    // exception is caught and ignored.
                    _highlighted_writable_bm_size[image_data.ImageKey] = new Size(bit.Width, bit.Height);
                }
                else
                {
                    _writable_bm_size[image_data.ImageKey] = new Size(bit.Width, bit.Height);
                }
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Bytes per row rounded up to whole bytes; e.g. 640 px at 32 bpp gives 2560, and at 24
            // bpp gives 1920.
            int stride = (bit.PixelWidth * bit.Format.BitsPerPixel + 7) / 8;
            byte[] data2 = new byte[stride * bit.PixelHeight];
            bit.CopyPixels(data2, stride, 0);
            int pw = bit.PixelWidth;
            int ph = bit.PixelHeight;
            // Pixels are copied into a plain array on this thread, then written on the UI thread,
            // which owns the bitmap; the Stopwatch only times this for debug output.
            display_surface.Dispatcher.Invoke(() =>
            {
                writable_bm.WritePixels(new Int32Rect(0, 0, pw, ph), data2, stride, 0);
            });
            sw.Stop();
            System.Diagnostics.Debug.WriteLine("old way : " + sw.ElapsedMilliseconds.ToString());

            if (is_highlightedmotion_image)
            {
                lock (_sync)
                {
                    _highlightedimage_writable_bm[image_data.ImageKey] = writable_bm;
                }
            }
            else
            {
                // When decoding used native size, the real size is read from the bitmap on its
                // dispatcher thread and stored as "resolution_display".
                if (display_resolution.Width == 0)
                {
                    display_surface.Dispatcher.Invoke(() =>
                    {
                        image_data.Properties.Set("resolution_display", new Size(writable_bm.Width, writable_bm.Height));
                    }, DispatcherPriority.Input);
                }

                lock (_sync)
                {
                    // A hidden key keeps the null bitmap set by HideDisplay, so unhiding triggers
                    // a fresh bitmap and surface assignment.
                    if (!_hidden_display.ContainsKey(image_data.ImageKey) || !_hidden_display[image_data.ImageKey])
                    {
                        _writable_bm[image_data.ImageKey] = writable_bm;
                    }
                }
            }
            sw.Stop();

            System.Diagnostics.Debug.WriteLine("balance speed : " + sw.ElapsedMilliseconds.ToString());
        }

        /// <summary>
        /// Without a Viewbox parent, 10000x10000 acts as no limit. Inside one, the size is rounded
        /// to a multiple of 5, e.g. a width of 643.2 becomes 645, so small layout jitter does not
        /// change the decode width every frame.
        /// </summary>
        private Size _GetSurfaceSize(Image display_surface)
        {
            Size res = new Size(10000, 10000);

            if (display_surface.Parent is Viewbox)
            {
                double w = (display_surface.Parent as Viewbox).ActualWidth;
                double h = (display_surface.Parent as Viewbox).ActualHeight;
                res = new Size(5 * (int)Math.Round(w / 5), 5 * (int)Math.Round(h / 5));
            }

            return res;
        }

        /// <summary>
        /// Returns the key's current main bitmap, or null if none has been drawn yet; reads without
        /// taking _sync.
        /// </summary>
        public ImageSource HookDisplaySurface(int id)
        {
            ImageSource result = null;

            if (_writable_bm.ContainsKey(id))
            {
                result = _writable_bm[id];
            }

            return result;
        }
    }
}
