/*
 * Bitmap helpers: encode to JPEG bytes, make a stretched copy or a solid-colour bitmap, and draw
 * one bitmap onto another. The nested ImageCaptioning writes text lines over a bitmap or in a
 * strip added to a copy; both paths size the block with _MeasureText and draw it with _DrawText,
 * whose font grows with the image height. Returned bitmaps are new and owned by the caller;
 * CopyImage and CaptionOverlay draw into the bitmap passed in.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ValriRen.Utilities.UI
{
    /// <summary>
    /// GDI+ bitmap helpers: JPEG encoding, resizing, blank images, pasting and captions.
    /// </summary>
    public class Graphics
    {
        public byte[] BitmapToJpegToBuffer(Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // With no encoder parameters GDI+ picks its default JPEG quality.
                bitmap.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// JPEG at the given quality (0 to 100).
        /// </summary>
        public byte[] BitmapToJpegToBuffer(Bitmap bitmap, int quality)
        {
            // First throws InvalidOperationException when no installed encoder is JPEG.
            ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (EncoderParameters parameters = new EncoderParameters(1))
            using (MemoryStream ms = new MemoryStream())
            {
                // The int binds to the long overload, the value type GDI+ uses for Quality.
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                bitmap.Save(ms, jpeg, parameters);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A new bitmap of exactly that size.
        /// </summary>
        public Bitmap ResizeImage(Bitmap bitmap, Size size)
        {
            // The source is stretched to fill size, so the aspect ratio is not kept.
            Bitmap result = new Bitmap(size.Width, size.Height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
            {
                // HighQualityBicubic gives smoother results than the default, at some speed cost.
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(bitmap, 0, 0, size.Width, size.Height);
            }
            return result;
        }

        public Bitmap CreateImage(Size size, Color colour)
        {
            Bitmap result = new Bitmap(size.Width, size.Height);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
            {
                // Clear sets every pixel including alpha, so a transparent colour gives a
                // transparent image.
                g.Clear(colour);
            }
            return result;
        }

        /// <summary>
        /// Draws source onto target with its top left corner at position.
        /// </summary>
        public void CopyImage(Bitmap target, Bitmap source, Point position)
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(target))
            {
                // The explicit size draws source at its pixel size whatever the two bitmaps' DPI;
                // parts past target's edges are clipped.
                g.DrawImage(source, position.X, position.Y, source.Width, source.Height);
            }
        }

        /// <summary>
        /// Writes caption lines over an image (CaptionOverlay) or in a box added above or below it
        /// (CaptionAppend), in the corner CaptionParameters names.
        /// </summary>
        public class ImageCaptioning
        {
            public enum CaptionPosition
            {
                TopLeft,
                TopRight,
                BottomLeft,
                BottomRight
            }

            [Serializable]
            public class Parameters
            {
                /// <summary>
                /// Padding is added to the measured text size, on top of the side bar width.
                /// </summary>
                public System.Windows.Forms.Padding TextPadding { get; set; } = new System.Windows.Forms.Padding(3, 0, 0, 0);
                public CaptionPosition CaptionAndTextPositioning { get; set; } = CaptionPosition.TopLeft;
                /// <summary>Alpha (0 to 255) of the box behind the text.</summary>
                public int TextBackgroundAlphaBlend { get; set; } = 128;
                public bool EnableTextBackgroud { get; set; } = true;
                public Color CaptionBoxColour { get; set; } = Color.Black;
                /// <summary>
                /// Colour of the SIDEBAR_WIDTH stripe on the text block's outer edge.
                /// </summary>
                public Color SideBarColour { get; set; } = Color.Gray;
                public Color TextBackgroundColour { get; set; } = Color.Black;
                public Color TextColour { get; set; } = Color.White;
            }

            const int SIDEBAR_WIDTH = 4;

            public Parameters CaptionParameters { get; set; } = new Parameters();

            public void CaptionOverlay(Bitmap bitmap, string[] lines)
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // The area is the whole bitmap, so the block sits in the chosen corner over
                    // the image.
                    _DrawText(g, new Rectangle(0, 0, bitmap.Width, bitmap.Height), bitmap.Height, lines);
                }
            }

            /// <summary>
            /// A new bitmap: the image plus a CaptionBoxColour box holding the lines, on top for
            /// the Top positions and below for the Bottom ones.
            /// </summary>
            public Bitmap CaptionAppend(Bitmap bitmap, string[] lines)
            {
                Size text = _MeasureText(bitmap.Height, lines);
                bool top = CaptionParameters.CaptionAndTextPositioning == CaptionPosition.TopLeft || CaptionParameters.CaptionAndTextPositioning == CaptionPosition.TopRight;
                // With text measuring 40 px high, a 400x300 image becomes 400x340, the image drawn
                // at y = 40 for Top positions and the strip at y = 300 for Bottom ones.
                Bitmap result = new Bitmap(bitmap.Width, bitmap.Height + text.Height);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
                {
                    // Clearing paints the strip in CaptionBoxColour; the image then covers its own
                    // part.
                    g.Clear(CaptionParameters.CaptionBoxColour);
                    g.DrawImage(bitmap, 0, top ? text.Height : 0, bitmap.Width, bitmap.Height);
                    // The font follows the original image height, so appending gives the same text
                    // size as overlaying.
                    _DrawText(g, new Rectangle(0, top ? 0 : bitmap.Height, bitmap.Width, text.Height), bitmap.Height, lines);
                }
                return result;
            }

            /// <summary>
            /// The text height follows the image height (1/30 of it, at least 8 pixels).
            /// </summary>
            Font _Font(int image_height)
            {
                // Pixel units keep the size independent of DPI: 600 px tall gives 20 px text, 150
                // px gives 5, raised to 8.
                return new Font(FontFamily.GenericSansSerif, System.Math.Max(8, image_height / 30f), GraphicsUnit.Pixel);
            }

            Size _MeasureText(int image_height, string[] lines)
            {
                // The 1x1 scratch bitmap only supplies a Graphics to measure with.
                using (Font font = _Font(image_height))
                using (Bitmap scratch = new Bitmap(1, 1))
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(scratch))
                {
                    // Null lines measure as empty text.
                    SizeF size = g.MeasureString(string.Join(Environment.NewLine, lines ?? new string[0]), font);
                    System.Windows.Forms.Padding p = CaptionParameters.TextPadding;
                    // With the default padding (3,0,0,0) and text measuring 50.2 x 14.6, the box
                    // is 51 + 3 + 4 = 58 by 15.
                    return new Size((int)System.Math.Ceiling(size.Width) + p.Horizontal + SIDEBAR_WIDTH, (int)System.Math.Ceiling(size.Height) + p.Vertical);
                }
            }

            /// <summary>
            /// The text block goes in the positioned corner of area, with its background (if
            /// enabled) and a side bar on its outer edge.
            /// </summary>
            void _DrawText(System.Drawing.Graphics g, Rectangle area, int image_height, string[] lines)
            {
                Size text = _MeasureText(image_height, lines);
                CaptionPosition position = CaptionParameters.CaptionAndTextPositioning;
                bool right = position == CaptionPosition.TopRight || position == CaptionPosition.BottomRight;
                bool bottom = position == CaptionPosition.BottomLeft || position == CaptionPosition.BottomRight;
                // For example, area 400x300, box 58x15, BottomRight: box at (342, 285).
                Rectangle box = new Rectangle(right ? area.Right - text.Width : area.Left, bottom ? area.Bottom - text.Height : area.Top, text.Width, text.Height);
                System.Windows.Forms.Padding p = CaptionParameters.TextPadding;
                if (CaptionParameters.EnableTextBackgroud)
                {
                    // Alpha is clamped to 0..255 because Color.FromArgb throws outside that range.
                    using (Brush back = new SolidBrush(Color.FromArgb(System.Math.Max(0, System.Math.Min(255, CaptionParameters.TextBackgroundAlphaBlend)), CaptionParameters.TextBackgroundColour)))
                    {
                        g.FillRectangle(back, box);
                    }
                }
                using (Brush bar = new SolidBrush(CaptionParameters.SideBarColour))
                {
                    g.FillRectangle(bar, right ? box.Right - SIDEBAR_WIDTH : box.Left, box.Top, SIDEBAR_WIDTH, box.Height);
                }
                using (Font font = _Font(image_height))
                using (Brush fore = new SolidBrush(CaptionParameters.TextColour))
                {
                    // Left positions start the text after the side bar; Right positions start it
                    // after the left padding only, leaving the bar in the width reserved on the
                    // right.
                    g.DrawString(string.Join(Environment.NewLine, lines ?? new string[0]), font, fore, box.Left + p.Left + (right ? 0 : SIDEBAR_WIDTH), box.Top + p.Top);
                }
            }
        }
    }
}
