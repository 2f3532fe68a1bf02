/*
 * Maps a zoomed view's scroll offsets and viewport from layout units to frame pixels. It crops the
 * visible part and re-encodes it as JPEG, puts the result on the bookmark as its snapshot, and
 * opens the ImageLayoutConfiguration dialog for that bookmark.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ValriRen.NVR.Utilities.UI;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public static class SaveUIZoomableImage
    {
        /// <summary>
        /// Saves the frame as the view shows it: zoomed in, only the part of the frame inside the
        /// scroll viewer is kept. The layout window (captions, resolution, quality) then asks where
        /// to save it. Without a frame nothing is shown.
        /// </summary>
        public static void PromptAndSave(Window owner, VideoBookmark bookmark, GlassFrameStreamViewer.SGImageWrapper image, ImageLayoutConfiguration image_config, Slider zoom_slider, ScrollViewer zoom_scroll)
        {
            if (image == null)
            {
                return;
            }

            BitmapSource snapshot = image.ToBitmapImage();
            // Cropping happens only when zoomed past 1 and the scroll extent is known. The extent
            // checks keep the scaling below from dividing by zero.
            if (zoom_slider != null && zoom_scroll != null && zoom_slider.Value > 1 && zoom_scroll.ExtentWidth > 0 && zoom_scroll.ExtentHeight > 0)
            {
                // Offsets scale from layout units to pixels by PixelWidth / ExtentWidth. For
                // example, a 1920-pixel frame with extent 3840 and HorizontalOffset 960 gives x =
                // 480.
                int x = (int)(image.PixelWidth * zoom_scroll.HorizontalOffset / zoom_scroll.ExtentWidth);
                int y = (int)(image.PixelHeight * zoom_scroll.VerticalOffset / zoom_scroll.ExtentHeight);
                // The viewport scales the same way and is capped at the pixels left after x, which
                // keeps the rectangle inside the frame. Continuing the example, a viewport of 1920
                // gives min(1440, 960) = 960.
                int width = Math.Min(image.PixelWidth - x, (int)(image.PixelWidth * zoom_scroll.ViewportWidth / zoom_scroll.ExtentWidth));
                int height = Math.Min(image.PixelHeight - y, (int)(image.PixelHeight * zoom_scroll.ViewportHeight / zoom_scroll.ExtentHeight));
                if (width > 0 && height > 0)
                {
                    var encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(new CroppedBitmap(snapshot, new Int32Rect(x, y, width, height))));
                    var stream = new MemoryStream();
                    encoder.Save(stream);
                    // The crop goes through JPEG bytes and back, so the snapshot is a BitmapImage,
                    // the same kind the uncropped path produces.
                    snapshot = new GlassFrameStreamViewer.SGImageWrapper(stream.ToArray()).ToBitmapImage();
                }
            }

            bookmark.Snapshot = snapshot;
            if (image_config == null)
            {
                // When no configuration is supplied, a new dialog is made for this save.
                image_config = new ImageLayoutConfiguration();
            }
            image_config.Bookmark = bookmark;
            image_config.Owner = owner;
            image_config.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            image_config.ShowDialog();
        }
    }
}
