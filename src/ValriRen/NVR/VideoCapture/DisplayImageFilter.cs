/*
 * Draws decoded camera frames onto WPF Image controls, one per camera id, as one stage of the
 * image pipeline. Execute decides whether a frame is drawn. _DisplayTheImage then picks a target
 * size and runs _DrawImage on the surface's UI thread. There _AssignWritableBitmap decodes the
 * encoded bytes into a per-camera WriteableBitmap, which is reused while its size stays the same.
 * Surfaces, requested sizes, hide flags and cached bitmaps live in dictionaries keyed by camera
 * id, with most accesses under _sync. Captured frames also refresh a per-camera still held by
 * SampleImageRenderer, and non-highlight frames move down the pipeline only when ProcessImage
 * allows it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.StringManipulation;

namespace ValriRen.NVR.VideoCapture
{
    public class DisplayImageFilter: ImageOperationBase
    {
        /// <summary>
        /// Fallback size returned by GetDisplaySize and, when UseDefaultDisplayResolution is set,
        /// the resolution assumed for a frame that carries no resolution_decoded property.
        /// </summary>
        private string DEFAULT_DISPLAY_RESLOUTION = "640x480";
        /// <summary>
        /// Per-camera bitmap reused across frames by _DrawImage; a null or missing entry makes the
        /// next draw create a fresh bitmap and attach it to the surface.
        /// </summary>
        private Dictionary<int, WriteableBitmap> _writable_bm = new Dictionary<int, WriteableBitmap>();
        /// <summary>
        /// Same as _writable_bm, but for the highlighted motion image surfaces.
        /// </summary>
        private Dictionary<int, WriteableBitmap> _highlightedimage_writable_bm = new Dictionary<int, WriteableBitmap>();
        private Dictionary<int, Image> _DisplaySurfaces = new Dictionary<int, Image>();
        private Dictionary<int, Image> _HighLightedMotionImageDisplaySurface = new Dictionary<int, Image>();
        /// <summary>
        /// Explicit hide flags set by HideDisplay; IsDisplayHidden also treats an invisible or
        /// unregistered surface as hidden.
        /// </summary>
        private Dictionary<int, bool> _hidden_display = new Dictionary<int, bool>();
        /// <summary>
        /// Requested per-camera sizes; 0 in either dimension means the frame's decoded resolution
        /// is used.
        /// </summary>
        private Dictionary<int, Size> _DisplaySize = new Dictionary<int, Size>();
        /// <summary>
        /// Counts drawn frames per camera; Execute stores its result as fps_display.
        /// </summary>
        private FrequencyCalculator _fps_calc = new FrequencyCalculator();
        /// <summary>
        /// Lock object taken around most reads and writes of the dictionaries shared between the
        /// pipeline thread and other callers.
        /// </summary>
        private Object _sync= new object();
        private bool _RestrictToRenderedSize = true;
        /// <summary>
        /// Ids ever passed to AddDisplaySurface; RemoveDisplaySurface does not take them out.
        /// </summary>
        private List<int> _display_surfaces_id = new List<int>();
        private Dictionary<int, long> _last_activity = new Dictionary<int, long>();

        public DisplayImageFilter()
        {
            this.FilterName = "DisplayImageFilter";
            this.SampleImages = new SampleImageRenderer();
            // With this on, frames lacking resolution_decoded are treated as 640x480 when the draw
            // size is chosen.
            this.UseDefaultDisplayResolution = true;
        }

        public SampleImageRenderer SampleImages { get; set; }
        public bool UseDefaultDisplayResolution { get; set; }
        /// <summary>
        /// When true, _DrawImage narrows the decode width to the size of a Viewbox parent, so
        /// frames are not decoded wider than they are shown.
        /// </summary>
        public bool RestrictToRenderedSize
        {
            get
            {
                return this._RestrictToRenderedSize;
            }
            set{
                this._RestrictToRenderedSize = value;
            }
        }

        /// <summary>
        /// Returns the image holder/controller for the camera.
        /// NOTE: returns null if the surface is not yet assigned to the camera or is not only the camera's video feed is not displayed on the UI
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public System.Windows.Controls.Image GetDisplaySurface(int id)
        {
            System.Windows.Controls.Image surface = null;
            if (this._DisplaySurfaces.ContainsKey(id))
            {
                surface = this._DisplaySurfaces[id];
            }

            return surface;
        }

        public void HideDisplay(int id, bool hide)
        { 
            lock(_sync){
                this._hidden_display[id] = hide;
                // Hiding swaps in a 320x240 dark placeholder and drops both cached bitmaps, so
                // after unhiding the next draw builds a new bitmap and puts it back as the
                // surface's source; showing again only clears the flag.
                if (this._DisplaySurfaces.ContainsKey(id) && this._hidden_display[id])
                {
                    ValriRen.WPF.Utilities.GraphicsHelper helper = new ValriRen.WPF.Utilities.GraphicsHelper();

                    this._DisplaySurfaces[id].Source = helper.CreateImageSource(new Size(320F, 240F), System.Windows.Media.Brushes.DarkSlateBlue);
                    this._writable_bm[id] = null;
                    this._highlightedimage_writable_bm[id] = null;
                }
            }
        }

        /// <summary>
        /// Checks if the camera's feed is being displayed on the UI or purposely hidden from view
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsDisplayHidden(int id)
        {
            bool hidden = false;

            lock(_sync){
                
                if(this._hidden_display.ContainsKey(id)){
                    hidden = this._hidden_display[id];
                }

                // Without an explicit hide flag, the feed still counts as hidden if its Image
                // control is not visible or no control is registered, and Execute then skips
                // drawing it.
                if(!hidden){
                    if (this._DisplaySurfaces.ContainsKey(id))
                    {
                        hidden = !this._DisplaySurfaces[id].IsVisible;
                    }
                    else { hidden = true; }
                }
            }
            return hidden;
        }

        public void SetDisplaySizeToNative(int id)
        {
            // 32768 is above Int16.MaxValue, so _GetDisplayResolution clamps it down to the
            // decoded resolution, and a width that large would never be set as a decode width.
            UpdateDisplaySize(id, new Size(32768, 32768));
        }

        /// <summary>
        /// Change the size of the image. E.g. 320x240, 640x480, 1920x1080 (1280x720), 640x480.
        /// Uses native resolution if the size is set to 0x0
        /// </summary>
        /// <param name="id"></param>
        /// <param name="size"></param>
        public void UpdateDisplaySize(int id, Size size)
        {
            lock(_sync){
                // Stores the request as given; the size actually drawn is worked out per frame in
                // _GetDisplayResolution and may be narrowed again in _DrawImage.
                this._DisplaySize[id] = size;
            }
        }

        public Size GetDisplaySize(int id)
        {
            // Returns the requested size, not the effective one; with no request it falls back to
            // 640x480.
            Size size = _ParseResolution(DEFAULT_DISPLAY_RESLOUTION);

            lock(_sync){
                if (this._DisplaySize.ContainsKey(id))
                {
                    size = this._DisplaySize[id];
                }
            }
            return size;
        }

        public void AddDisplaySurface(int id, Image surface)
        {
            lock(_sync){
                // The first surface registered for an id wins; later calls are ignored until
                // RemoveDisplaySurface frees the id.
                if (!this._DisplaySurfaces.ContainsKey(id))
                {
                    this._DisplaySurfaces[id] = surface;
                    if (!this._display_surfaces_id.Contains(id))
                    {
                        this._display_surfaces_id.Add(id);
                    }
                }
            }

        }

        public void RemoveDisplaySurface(int id)
        {
            lock(_sync){
                // The requested size and any highlight surface for the id are kept, so a surface
                // added again keeps its earlier size.
                this._DisplaySurfaces.Remove(id);
                this._writable_bm.Remove(id);
                this._hidden_display.Remove(id);
            }
        }

        public void RemoveDisplaySurfaces()
        {
            lock(_sync){
                // Only surfaces and cached bitmaps are cleared; hide flags and requested sizes
                // persist.
                this._DisplaySurfaces.Clear();
                this._writable_bm.Clear();
            } 
        }

       
        public void SetHighLightedMotionImageDisplaySurface(int id, Image surface)
        {
            lock(_sync){
                // Unlike AddDisplaySurface, this replaces any earlier surface for the id.
                this._HighLightedMotionImageDisplaySurface[id] = surface;
            }
        }

        public void RemoveHighLightedMotionImageDisplaySurface(int id)
        {
            lock (_sync)
            {
                this._HighLightedMotionImageDisplaySurface.Remove(id);
                this._highlightedimage_writable_bm.Remove(id);
            }
        }

        public System.Windows.Media.ImageSource HookHighLightedMotionImageDisplaySurface(int id)
        {
            System.Windows.Media.ImageSource surface = null;
            // On the first call the entry is created as null, so the caller gets null until a
            // highlight frame has been drawn; the bitmap created then is set directly on the
            // registered highlight surface.
            if (!this._highlightedimage_writable_bm.ContainsKey(id))
            {
                this._highlightedimage_writable_bm[id] = null;
            }
            if (this._highlightedimage_writable_bm.ContainsKey(id))
            {
                surface = this._highlightedimage_writable_bm[id];
            }


            return surface;
        }

        public void HookImageDisplaySurface(int id, Image surface)
        {
                   // Assigns whatever bitmap is cached, possibly null; later size changes create a
                   // new bitmap that is set only on the surface registered through
                   // AddDisplaySurface, while this surface keeps the old one.
                   if (!this._writable_bm.ContainsKey(id))
                   {
                            this._writable_bm[id] = null;
                   }
                   if (this._writable_bm.ContainsKey(id))
                   {
                       surface.Source = this._writable_bm[id];
                   }
        }

        public void RemoveHookedImageDisplaySurface(int id)
        {
        }

        private bool _DisplayImage(ImageData image_data, float display_fps)
        {
            bool display = true;
           
            float fps = image_data.Properties.Get<float>(_constants.VIDEOCAPTURE.IMAGEFRAME.PROPERTIES.FPS, 0);

            if (fps > display_fps)
            {
                if (!this._last_activity.ContainsKey(image_data.ImageKey))
                {
                    this._last_activity[image_data.ImageKey] = DateTime.Now.Ticks;
                }
                else
                {
                    var frame_time_required = (long)(1000f / display_fps);


                    var int_time = (DateTime.Now.Ticks - this._last_activity[image_data.ImageKey]) / 10000;
                    display = int_time >= frame_time_required;


                    if (display)
                    {
                        _last_activity[image_data.ImageKey] = DateTime.Now.Ticks - ((int_time - (long)frame_time_required) * 10000);
                    }
                }
            }
            return display;
        }


        protected override void  Execute(ImageData image_data)
        {

            int queue_count = _GetQueueCount();
            // A frame takes the normal drawing path only when the queue is within BufferLimit, an
            // earlier stage set display to true, and the feed is not hidden; fps_display then
            // records the drawn rate.
            if (queue_count <= this.BufferLimit && image_data.Properties.Get<bool>("display",false) && 
                !this.IsDisplayHidden(image_data.ImageKey))
            {
                image_data.Properties.Set("fps_display",this._fps_calc.LogActivity(image_data.ImageKey ));                
                this._DisplayTheImage(image_data);
            }
            else
            {
                // Frames that are not captured images are drawn regardless of queue length, the
                // display flag or the hide state.
                if (!image_data.IsCapturedImage())
                {
                    this._DisplayTheImage(image_data);
                }
                else
                {
                    // Only an overfull queue counts a frame as dropped; captured frames skipped
                    // for rate or hiding are not counted.
                    if (queue_count > this.BufferLimit)
                    {
                        this.AddFrameDropped(image_data);
                    }
                }
            }


            // Highlighted motion images stop here: they never update the sample and are never
            // passed on.
            if (!image_data.IsHighlightedMotionImage())
            {
                if (image_data.IsCapturedImage())
                {
                    // Keeps the latest captured bytes as the camera's still for GetSample.
                    SampleImages.UpdateSample(image_data.ImageKey, image_data.Data);
                }
                // Passing on depends on the frame's ProcessImage flag; otherwise this is the last
                // stage for the frame.
                if (!image_data.ProcessImage())
                {
                    return;
                }
                else
                {
                    base.Execute(image_data);
                }
            }
        }
        

        private void _DisplayTheImage(ImageData image_data)
        {
            
            if (!image_data.IsHighlightedMotionImage())
            {
                Size display_resolution = _GetDisplayResolution(image_data);

                image_data.Properties.Set("displayed", true);
                image_data.Properties.Set("resolution_display", display_resolution);
                Image surface = null;
                lock(_sync){
                    this._DisplaySurfaces.TryGetValue(image_data.ImageKey, out surface);
                }
                if (surface != null)
                {
                    // Dispatcher.Invoke runs _DrawImage synchronously on the surface's UI thread,
                    // so the pipeline thread waits until the frame is drawn.
                    surface.Dispatcher.Invoke(new _DrawImageDelegate(_DrawImage), DispatcherPriority.Input , new object[]{surface,image_data,display_resolution, false});
                }
            }
            else
            {
                
                if (this._HighLightedMotionImageDisplaySurface.ContainsKey(image_data.ImageKey))
                {

                    // Highlight images carry their own size string; a missing or unparsable value
                    // falls back to 320x240.
                    var sDisplayResolution = image_data.Properties.Get<string>("resolution_highlightedimage", "320x240");
                    Size display_resolution ;
                    display_resolution = new Size();

                    if(!General.TryParseResolution(sDisplayResolution , out display_resolution )){
                        display_resolution = new Size (320F,240F);
                    }
                    this._HighLightedMotionImageDisplaySurface[image_data.ImageKey].Dispatcher.Invoke(new _DrawImageDelegate(_DrawImage), DispatcherPriority.Input, new object[] { this._HighLightedMotionImageDisplaySurface[image_data.ImageKey], image_data, display_resolution,true });
                }
            }

        }


        private Size _GetDisplayResolution(ImageData image_data)
        {
            Size size = new Size(0, 0);
            Size image_resolution;

            lock(_sync){
                if (_DisplaySize.ContainsKey(image_data.ImageKey))
                {
                    size = _DisplaySize[image_data.ImageKey];
                }
                // Without resolution_decoded, the image is assumed to be 640x480, or 0x0 (decode
                // at native size) when UseDefaultDisplayResolution is off.
                image_resolution = _ParseResolution(
                    image_data.Properties.Get<string>("resolution_decoded", this.UseDefaultDisplayResolution ? this.DEFAULT_DISPLAY_RESLOUTION : "0x0"));


                // Worked cases: a 0x0 request with 1280x720 decoded yields 1280x720; a 1280x720
                // request with 640x480 decoded yields 640x480, because only the width is compared;
                // a 320x240 request with 1920x1080 decoded stays 320x240.
                if (size.Width == 0 || size.Height == 0)
                {
                    size = image_resolution;
                }
                else
                {

                    if (size.Width > image_resolution.Width)
                    {
                        size = image_resolution;
                   }
                }
            }
            return size;
        }
        

        private Size _ParseResolution(string text)
        {
            Size size ;
            
            size = new Size();

            if (!string.IsNullOrWhiteSpace(text))
            {
                // For example, 1920X1080 becomes 1920 and 1080; 640x yields one part and any
                // non-integer part fails to parse, both leaving the default 0x0.
                string[] target = text.ToLower().Split(new string[] { "x" }, StringSplitOptions.RemoveEmptyEntries);

                if (target.Length == 2)
                {
                    int width = 0;
                    int height = 0;

                    if (int.TryParse(target[0], out width) && int.TryParse(target[1], out height))
                    {
                        size = new Size(width, height);
                    }
                }
            }
            return size;
        }


        private void _DrawImage(System.Windows.Controls.Image display_surface,ImageData image_data,Size display_resolution, bool is_highlightedmotion_image)
        {
                    // Runs on the surface's UI thread. The per-camera bitmap is fetched, refilled
                    // and stored back, so a replacement created for a new size is kept.
                    if (!is_highlightedmotion_image)
                    {

                        if (this._RestrictToRenderedSize)
                       {
                            // A surface not inside a Viewbox reports 10000x10000, which leaves the
                            // width unchanged; a Viewbox not yet laid out reports 0, which sets
                            // the width to 0, so the frame decodes at native size.
                            Size image_size = _GetSurfaceSize(display_surface);

                            if (display_resolution.Width > image_size.Width)
                            {
                                display_resolution = image_size;
                                // Records the narrowed size so later stages see what was actually
                                // drawn.
                                image_data.Properties.Set("resolution_display", new Size(display_resolution.Width, display_resolution.Height));
                            }
                            
                        }

                        if (!this._writable_bm.ContainsKey(image_data.ImageKey))
                        {
                            this._writable_bm[image_data.ImageKey] = null;
                        }
                        WriteableBitmap writable_bm = this._writable_bm[image_data.ImageKey];

                        // Copies the encoded bytes out of the frame's stream for the decoder.
                        var data_array = image_data.Data.ToArray();



                        _AssignWritableBitmap(ref writable_bm, display_surface, data_array, display_resolution);

                        this._writable_bm[image_data.ImageKey] = writable_bm;

                        //if the display width is zero then actual size of the imeage should be used. 
                        //e.g. the resolution specified is 0x0, but the actual image size can be 320x240 for a live feed
                        //more apparent for triggered images
                        if (display_resolution.Width == 0)
                        {
                                image_data.Properties.Set("resolution_display", new Size(writable_bm.Width, writable_bm.Height));
                        }

                    }
                    else
                    {
                        if (!this._highlightedimage_writable_bm.ContainsKey(image_data.ImageKey))
                        {
                            this._highlightedimage_writable_bm[image_data.ImageKey] = null;
                        }
                        WriteableBitmap writable_bm = this._highlightedimage_writable_bm[image_data.ImageKey];


                        // The highlight path skips the rendered-size limit and never sets
                        // resolution_display.
                        _AssignWritableBitmap(ref writable_bm, display_surface, image_data.Data.ToArray(), display_resolution);

                        this._highlightedimage_writable_bm[image_data.ImageKey] = writable_bm;
                    }
                     
                   
        }

        private Size _GetSurfaceSize(Image display_surface)
        {
            Size image_size = new Size(10000, 10000);

            if (display_surface.Parent is Viewbox)
            {
                image_size = new Size(((Viewbox)display_surface.Parent).ActualWidth, ((Viewbox)display_surface.Parent).ActualHeight);
            }

            return image_size;

        }

        public System.Windows.Media.ImageSource HookDisplaySurface(int id)
        {
            System.Windows.Media.ImageSource surface = null;
            if (this._writable_bm.ContainsKey(id))
            {
                surface = this._writable_bm[id];
            }

            return surface;
        }

        
        /// <summary>
        /// Holds the latest encoded still per camera and decodes it on request, with a placeholder
        /// when none exists.
        /// </summary>
        public class SampleImageRenderer{
            private Dictionary<int, DateTime> _last_updated = new Dictionary<int, DateTime>();
            /// <summary>
            /// ConcurrentDictionary lets UpdateSample and GetSample run on different threads
            /// without further locking.
            /// </summary>
            private ConcurrentDictionary<int, Byte[]> _image_sample_data = new ConcurrentDictionary<int, byte[]>();

            public void UpdateSample(int id, MemoryStream msdata)
            {
                var save_image = false;

                if (this._last_updated.ContainsKey(id) && DateTime.Now.Subtract(this._last_updated[id]).TotalMinutes > 5)
                {
                    save_image = true;
                }
                else
                {
                    save_image = true;
                }

                // Both branches above set save_image, so every call replaces the stored sample
                // with a copy of the stream's bytes.
                if(save_image){
                   this._image_sample_data[id] = msdata.ToArray();
                }
            }

            public System.Windows.Media.Imaging.BitmapSource GetSample(int id)
            {
                return this.GetSample(id, new Size(320, 240));
            }

            public System.Windows.Media.Imaging.BitmapSource GetSample(int id, Size image_size)
            {
                Byte[] imagedata = new byte[0];
                BitmapSource source = null;

                if (this._image_sample_data.TryGetValue(id,out imagedata))
                {
                    
                BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                    // Widths of Int16.MaxValue or more leave the decoder at native width; setting
                    // only DecodePixelWidth keeps the aspect ratio, so the default request of 320
                    // turns a 640x480 still into 320x240.
                    if(image_size.Width < Int16.MaxValue){
                        image.DecodePixelWidth = (int)image_size.Width;
                    }
                image.StreamSource = new System.IO.MemoryStream(imagedata);
                image.EndInit();
                source = image;

                }
                else{
                    // With no stored sample, a black placeholder of the requested size labelled No
                    // Image is returned.
                    ValriRen.WPF.Utilities.GraphicsHelper helper = new ValriRen.WPF.Utilities.GraphicsHelper();

                    source = helper.CreateImageSource(image_size, System.Windows.Media.Brushes.Black);
                    source = helper.WriteOnBitmapSource(source, "No Image", new Point(10, 10), new Typeface("Arial"), 12, Brushes.White);
                }

                return source;
            }
        }



        private void _AssignWritableBitmap(ref WriteableBitmap writable_bm, Image display_surface, Byte[] data, Size display_size)
        {
            BitmapSource source;
            BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            // A width of 0, or 32767 and above, decodes at native size; otherwise the decoder
            // scales to that width and keeps the aspect ratio, e.g. 320 from a 1280x720 frame
            // gives 320x180.
            if (display_size.Width < Int16.MaxValue && display_size.Width != 0)
            {
                image.DecodePixelWidth = (int)display_size.Width;
            }
            image.StreamSource = new System.IO.MemoryStream(data);
            image.EndInit();
            source = image;


            bool is_new_bitmap = false;
            // A bitmap is reused while its size matches the decoded frame; a missing bitmap or a
            // size change creates a new one and sets it as the surface's source.
            if (writable_bm == null)
            {
                is_new_bitmap = true;
            }
            else
            {
                if (writable_bm.Width != source.Width || writable_bm.Height != source.Height)
                {
                    is_new_bitmap = true;
                }
            }

            if (is_new_bitmap)
            {
                writable_bm = new WriteableBitmap(source.PixelWidth,
                                         source.PixelHeight, source.DpiX,
                                         source.DpiY, source.Format, null);
                if (display_surface != null)
                {
                    display_surface.Source = writable_bm;
                }
            }


            // Stride is bytes per row rounded up to a whole byte: 640 pixels at 32 bits gives
            // (640*32+7)/8 = 2560, so a 640x480 frame needs 1,228,800 bytes.
            int stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            byte[] bits = new byte[stride * source.PixelHeight];
            source.CopyPixels(bits, stride, 0);
            // Overwrites the whole bitmap in place, which updates every control already showing
            // it.
            writable_bm.WritePixels(new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight), bits, stride, 0);

        }
        /// <summary>
        /// Signature that Dispatcher.Invoke uses to call _DrawImage with its four arguments.
        /// </summary>
        private delegate void _DrawImageDelegate(System.Windows.Controls.Image display_surface, ImageData image_data, Size display_resolution, bool is_highlightedmotion_image);


        public void HookPreMaskedImageDisplaySurface(int id, System.Windows.Controls.Image surface)
        {
        }

        public void RemovePreMaskHookedImageDisplaySurface(int id)
        {
        }
    }
}
