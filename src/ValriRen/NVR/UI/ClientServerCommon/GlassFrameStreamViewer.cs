/*
 * Wraps a received JPEG frame as a WPF BitmapSource, so it can be shown directly while the
 * original bytes stay with it. The constructor decodes the bytes once into a frozen inner frame.
 * Every BitmapSource member the wrapper overrides forwards to that frame. ToBitmapImage decodes
 * the kept bytes a second time for callers that need a BitmapImage.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public static class GlassFrameStreamViewer
    {
        /// <summary>
        /// A frame as the search view shows it: the decoded picture, drawn by WPF, together with
        /// the JPEG bytes it came from.
        /// </summary>
        public class SGImageWrapper : BitmapSource
        {
            private readonly BitmapSource _image;

            public byte[] Data { get; private set; }

            public SGImageWrapper(byte[] jpeg)
            {
                Data = jpeg;
                // BitmapCacheOption.OnLoad decodes the whole stream during Create, so the pixels
                // no longer depend on the MemoryStream afterwards.
                _image = BitmapFrame.Create(new MemoryStream(jpeg), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                // Freezing makes the decoded frame read-only, and a frozen Freezable can be read
                // from threads other than the one that created it.
                _image.Freeze();
            }

            /// <summary>
            /// The JPEG as a BitmapImage, the form the still-image dialog saves.
            /// </summary>
            public BitmapImage ToBitmapImage()
            {
                var image = new BitmapImage();
                image.BeginInit();
                // With OnLoad the stream is read in full at EndInit, so the returned image is
                // complete when the method returns.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(Data);
                image.EndInit();
                return image;
            }

            /// <summary>
            /// Size, resolution, format and palette are answered by the decoded inner frame, not by
            /// the wrapper itself.
            /// </summary>
            public override int PixelWidth { get { return _image.PixelWidth; } }
            public override int PixelHeight { get { return _image.PixelHeight; } }
            public override double DpiX { get { return _image.DpiX; } }
            public override double DpiY { get { return _image.DpiY; } }
            public override PixelFormat Format { get { return _image.Format; } }
            public override BitmapPalette Palette { get { return _image.Palette; } }
            public override double Width { get { return _image.Width; } }
            public override double Height { get { return _image.Height; } }

            public override void CopyPixels(System.Windows.Int32Rect sourceRect, Array pixels, int stride, int offset)
            {
                _image.CopyPixels(sourceRect, pixels, stride, offset);
            }

            public override void CopyPixels(Array pixels, int stride, int offset)
            {
                _image.CopyPixels(pixels, stride, offset);
            }

            public override void CopyPixels(System.Windows.Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
            {
                _image.CopyPixels(sourceRect, buffer, bufferSize, stride);
            }

            /// <summary>
            /// Freezable calls this when it makes copies, as in Clone or GetAsFrozen. The copy is
            /// built from the same byte array and decodes its own inner frame.
            /// </summary>
            protected override System.Windows.Freezable CreateInstanceCore()
            {
                return new SGImageWrapper(Data);
            }
        }
    }
}
