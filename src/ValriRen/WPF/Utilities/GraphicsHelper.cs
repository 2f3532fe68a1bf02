/*
 * Creates and converts WPF bitmaps. It can produce filled or bordered rectangles, draw text or
 * another image over an existing bitmap, resize a bitmap, convert between System.Drawing bitmaps
 * and WPF bitmap sources, and load images embedded as resources. The drawing methods share one
 * pattern: lay the content out in device-independent units of 1/96 inch, draw it into a shape or
 * DrawingVisual, and render that into a new RenderTargetBitmap whose pixel size and dpi are given
 * or copied from the source. The class holds no state and each call returns a new bitmap.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace ValriRen.WPF.Utilities
{
    public class GraphicsHelper
    {
        // ********************************************************************************
        //
        // ********************************************************************************
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);
        // ********************************************************************************
        //
        // ********************************************************************************
        public RenderTargetBitmap CreateImageSource(Size size, double dpiX, double dpiY, Brush fill_colour, Brush border_colour, double border_thickness)
        {            
            // size is truncated to whole pixels, so 100.7 becomes 100. The rectangle is laid out
            // in DIPs scaled from size, so it fills the bitmap at any dpi. At 192 dpi a 100x100
            // pixel bitmap holds a 50x50 DIP rectangle.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)size.Width, (int)size.Height, dpiX, dpiY, System.Windows.Media.PixelFormats.Default);
                        
            Rectangle rect = new Rectangle();
            rect.Fill = fill_colour;
            rect.Stroke = border_colour;
            rect.StrokeThickness = border_thickness;

            // Arrange alone gives the shape its bounds before Render draws it.
            rect.Arrange(new Rect(0, 0, size.Width * 96.0d / dpiX, size.Height * 96.0d / dpiY));
            bmp.Render(rect);
            return bmp;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public RenderTargetBitmap CreateImageSource(Size size, Brush fill_colour, Brush border_colour, double border_thickness)
        {                        
            // At 96 dpi one DIP equals one pixel, so the rectangle covers exactly size.Width by
            // size.Height pixels.
            RenderTargetBitmap bmp = CreateImageSource(size, 96.0d, 96.0d, fill_colour, border_colour, border_thickness);            
            return bmp;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public RenderTargetBitmap CreateImageSource(Size size, Brush fill_colour)
        {
            // Using the fill brush for the border with zero thickness leaves a plain filled
            // rectangle.
            RenderTargetBitmap bmp = CreateImageSource(size, fill_colour, fill_colour, 0.0d);
            return bmp;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public BitmapSource WriteOnBitmapSource(BitmapSource bms, Point location, FormattedText formatted_text)
        {                                                
            // The source is drawn at its DIP size and the output keeps its pixel size and dpi, so
            // the original appears unscaled. For example, a 200x100 pixel source at 192 dpi is
            // 100x50 DIPs and comes back as 200x100 pixels.
            DrawingVisual visual = new DrawingVisual();

            DrawingContext context = visual.RenderOpen();
            context.DrawImage(bms, new Rect(0, 0, bms.Width, bms.Height));
            // location is measured in DIPs from the top-left corner of the image, and text past
            // the edges is clipped away.
            context.DrawText(formatted_text, location);                                                    
            // The drawing context must be closed before Render, because only then is the content
            // committed to the visual.
            context.Close();
            
            RenderTargetBitmap combined_image = new RenderTargetBitmap(bms.PixelWidth, bms.PixelHeight, bms.DpiX, bms.DpiY, PixelFormats.Default);
            combined_image.Render(visual);
            
            return combined_image;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public BitmapSource WriteOnBitmapSource(BitmapSource bms, string text, Point location, Typeface typeface, double font_size, Brush font_colour)
        {
            FormattedText formatted_text = GetTextFormat(text, typeface, font_size, font_colour);
            BitmapSource combined_image = WriteOnBitmapSource(bms, location, formatted_text);

            return combined_image;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public FormattedText GetTextFormat(string text, Typeface typeface, double font_size, Brush font_colour)
        {
            // Culture is fixed to en-us and flow to left-to-right whatever the system settings
            // are, which affects only how the text is shaped.
            FormattedText formatted_text= new FormattedText(text,
                    new CultureInfo("en-us"),
                    System.Windows.FlowDirection.LeftToRight,
                    typeface,
                    font_size,
                    font_colour);

            return formatted_text;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public RenderTargetBitmap DrawOnBitmapSource(BitmapSource target, BitmapSource overlay, Point location)
        {
            // Draws the target first and the overlay second, so the overlay covers the target
            // wherever they overlap.
            DrawingVisual visual = new DrawingVisual();
            
            DrawingContext context = visual.RenderOpen();
            context.DrawImage(target, new Rect(0, 0, target.Width, target.Height));
            // The overlay keeps its own DIP size at location. Any part beyond the target's bounds
            // is dropped, because the output has the target's pixel size.
            context.DrawImage(overlay, new Rect(location, new Size(overlay.Width, overlay.Height)));                        
            context.Close();

            // Uses the target's pixel size and dpi, so the result matches the target's dimensions.
            RenderTargetBitmap combined_image = new RenderTargetBitmap(target.PixelWidth, target.PixelHeight, target.DpiX, target.DpiY, PixelFormats.Default);
            combined_image.Render(visual);

            return combined_image;              
        }
        // ********************************************************************************
        // https://stackoverflow.com/questions/13092912/specifying-the-size-of-a-renderedbitmap-with-pixeldensity-rules
        // ********************************************************************************
        public RenderTargetBitmap ResizeBitmapSource(BitmapSource bms, Size new_size)
        {            
            // Converts the requested pixel size into DIPs at the source dpi. For example, at 192
            // dpi a new_size of 100x80 becomes a 50x40 DIP rectangle.
            var rect = new Rect(0, 0, new_size.Width * 96.0d / bms.DpiX, new_size.Height * 96.0d / bms.DpiY);
            var drawing_visual = new DrawingVisual();

            // Disposing the context closes it and commits the drawing before the visual is
            // rendered.
            using (DrawingContext dcontext = drawing_visual.RenderOpen())

                dcontext.DrawImage(bms, rect);

            // new_size is the pixel count, the DIP rectangle is scaled to match it, and the source
            // DPI is kept. A 96 dpi source with new_size 50x40 gives a 50x40 pixel image with the
            // whole source scaled into it.
            RenderTargetBitmap image = new RenderTargetBitmap((int)new_size.Width, (int)new_size.Height, bms.DpiX, bms.DpiY, System.Windows.Media.PixelFormats.Default);

            image.Render(drawing_visual);

            return image;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public BitmapSource BitmapSourceFromBitmap(System.Drawing.Bitmap bm)
        {
            BitmapSource bms = null;

            // GetHbitmap creates a GDI bitmap handle that the garbage collector does not free, so
            // it must be released with DeleteObject.
            IntPtr handle = bm.GetHbitmap();
            System.Windows.Media.Imaging.BitmapSource return_value = new FormatConvertedBitmap();

            try
            {
                // Copies the pixels out of the handle, which can then be deleted safely in the
                // finally block.
                bms = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                            handle,
                            IntPtr.Zero,
                            Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());

                ((FormatConvertedBitmap)return_value).BeginInit();
                ((FormatConvertedBitmap)return_value).Source = bms;
                ((FormatConvertedBitmap)return_value).DestinationFormat = PixelFormats.Bgr24;
                ((FormatConvertedBitmap)return_value).EndInit();                
            }
            finally
            {
                // Runs even when the conversion throws, so the GDI handle is released either way.
                DeleteObject(handle);
            }

            return return_value;
        }

        public System.Drawing.Bitmap BitmapFromBitmapSource(BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap image;
            // Round-trips the bitmap through BMP bytes in memory to move it from WPF into
            // System.Drawing.
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                // A Bitmap loaded from a stream needs that stream to stay open for its whole life.
                // Copying it into a new Bitmap lets both the stream and this intermediate bitmap
                // be disposed here.
                using (System.Drawing.Bitmap stream_image = new System.Drawing.Bitmap(outStream))
                {
                    image = new System.Drawing.Bitmap(stream_image);
                }
            }

            return image;
        }
        // ********************************************************************************
        //
        // ********************************************************************************
        public ImageSource GetEmbeddedImage(string filename)
        {
            ImageSource image_source = null;

            // Resources are searched in the assembly of the method that called this one, not in
            // this library's assembly.
            Assembly assembly = Assembly.GetCallingAssembly();

            string[] names = assembly.GetManifestResourceNames();

            // Resource names are usually qualified with a namespace and folder. A suffix match on
            // the trimmed, lower-cased filename therefore finds "Logo.PNG " in
            // "App.Images.logo.png". It also matches "biglogo.png", and since the loop never
            // breaks, the last match in the array wins.
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].ToLower().EndsWith(filename.ToLower().Trim()))
                {
                    // The decoder is chosen from the extension of the requested filename. A match
                    // with any other extension leaves image_source unchanged.
                    if (filename.ToLower().Trim().EndsWith(".png"))
                    {
                        image_source = new PngBitmapDecoder(assembly.GetManifestResourceStream(names[i]), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
                    }
                    else if (filename.ToLower().Trim().EndsWith(".jpg"))
                    {
                        image_source = new JpegBitmapDecoder(assembly.GetManifestResourceStream(names[i]), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
                    }
                    else if (filename.ToLower().Trim().EndsWith(".ico"))
                    {
                        image_source = new IconBitmapDecoder(assembly.GetManifestResourceStream(names[i]), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
                    }
                    else if (filename.ToLower().Trim().EndsWith(".bmp"))
                    {
                        image_source = new BmpBitmapDecoder(assembly.GetManifestResourceStream(names[i]), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
                    }
                }
            }

            // Returns null when no resource name matches or the extension is not png, jpg, ico or
            // bmp.
            return image_source;
        }
        // ********************************************************************************
    }
}
