using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Shared NVR helpers: data ids, "WxH" resolution strings, JPEG resizing and folders.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// Item 0 of the list with the native entry has no 'x', so it never parses as a size.
        /// </summary>
        const string NATIVE_RESOLUTION = "Native";
        static readonly string[] _resolutions = { "160x120", "176x144", "320x240", "352x288", "640x480", "704x480", "704x576", "720x480", "720x576", "800x600", "1024x768", "1280x720", "1280x960", "1280x1024", "1600x1200", "1920x1080" };

        public static string GetServerMyDocumentsFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        public static string GetServerPrivateClipsFolder()
        {
            return Path.Combine(GetServerMyDocumentsFolder(), "Private Clips");
        }

        public static string WCFServiceName()
        {
            return "DataRequest";
        }

        /// <summary>
        /// The datapath id is the high 32 bits and the record id the low 32 bits.
        /// </summary>
        public static long ConvertToDataID(int datapath_id, int record_id)
        {
            return ((long)datapath_id << 32) | (uint)record_id;
        }

        public static void ConvertFromDataID(long data_id, out int datapath_id, out int record_id)
        {
            datapath_id = (int)(data_id >> 32);
            record_id = (int)(data_id & 0xFFFFFFFF);
        }

        /// <summary>
        /// Reads "640x480" (also "640,480", the text of System.Windows.Size). Fails on anything else.
        /// </summary>
        static bool _TryParse(string resolution, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (string.IsNullOrWhiteSpace(resolution))
            {
                return false;
            }
            string[] parts = resolution.Split('x', 'X', ',');
            return parts.Length == 2 && int.TryParse(parts[0].Trim(), out width) && int.TryParse(parts[1].Trim(), out height) && width >= 0 && height >= 0;
        }

        public static bool TryParseResolution(string resolution, out System.Windows.Size size)
        {
            int w, h;
            bool ok = _TryParse(resolution, out w, out h);
            size = ok ? new System.Windows.Size(w, h) : new System.Windows.Size(0, 0);
            return ok;
        }

        public static bool TryParseResolution(string resolution, out Size size)
        {
            int w, h;
            bool ok = _TryParse(resolution, out w, out h);
            size = ok ? new Size(w, h) : new Size(0, 0);
            return ok;
        }

        public static System.Windows.Size ParseResolution(string resolution, string default_resolution)
        {
            System.Windows.Size size;
            if (!TryParseResolution(resolution, out size))
            {
                TryParseResolution(default_resolution, out size);
            }
            return size;
        }

        public static Size ParseResolution(string resolution, Size default_resolution)
        {
            Size size;
            if (!TryParseResolution(resolution, out size))
            {
                size = default_resolution;
            }
            return size;
        }

        /// <summary>
        /// Ascending list; with include_native the first item is "Native" (no size).
        /// </summary>
        public static List<string> GetSupportedResolutions(bool include_native)
        {
            List<string> list = new List<string>();
            if (include_native)
            {
                list.Add(NATIVE_RESOLUTION);
            }
            list.AddRange(_resolutions);
            return list;
        }

        /// <summary>
        /// The item at that index of GetSupportedResolutions(true); empty when out of range.
        /// </summary>
        public static string GetSupportedResolution(int index)
        {
            List<string> list = GetSupportedResolutions(true);
            return index >= 0 && index < list.Count ? list[index] : string.Empty;
        }

        public static string GetClosestSupportedResolution(string resolution)
        {
            int index;
            return GetClosestResolution(resolution, GetSupportedResolutions(false), out index);
        }

        /// <summary>
        /// The entry nearest in width plus height; the request itself (index -1) when it can't be
        /// parsed or nothing in the list parses.
        /// </summary>
        public static string GetClosestResolution(string resolution, List<string> resolutions, out int index)
        {
            index = -1;
            int w, h, cw, ch;
            string result = resolution;
            if (_TryParse(resolution, out w, out h))
            {
                int best = int.MaxValue;
                for (int i = 0; i < resolutions.Count; i++)
                {
                    if (_TryParse(resolutions[i], out cw, out ch) && Math.Abs(cw - w) + Math.Abs(ch - h) < best)
                    {
                        best = Math.Abs(cw - w) + Math.Abs(ch - h);
                        index = i;
                        result = resolutions[i];
                    }
                }
            }
            return result;
        }

        public static int GetClosestInt(int value, List<int> values)
        {
            int result = value;
            int best = int.MaxValue;
            foreach (int v in values)
            {
                if (Math.Abs((long)v - value) < best)
                {
                    best = (int)Math.Abs((long)v - value);
                    result = v;
                }
            }
            return result;
        }

        /// <summary>
        /// By pixel count, then width; unparsable entries go last in their given order.
        /// </summary>
        public static List<string> SortResolutionsAscending(List<string> resolutions)
        {
            return resolutions.OrderBy(r => { int w, h; return _TryParse(r, out w, out h) ? (long)w * h : long.MaxValue; })
                              .ThenBy(r => { int w, h; _TryParse(r, out w, out h); return w; }).ToList();
        }

        /// <summary>
        /// "?a=1&amp;b=2" gives a→1, b→2; values are unescaped, a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, string> ParseQueryString(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach (string pair in (query ?? string.Empty).TrimStart('?').Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                result[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        /// <summary>
        /// Position of current between start and end, 0 to 100.
        /// </summary>
        public static int CalculateTimePercentage(DateTime start, DateTime end, DateTime current)
        {
            long total = (end - start).Ticks;
            if (total <= 0)
            {
                return 100;
            }
            double percent = (current - start).Ticks * 100.0 / total;
            return (int)Math.Max(0, Math.Min(100, percent));
        }

        /// <summary>
        /// Decodes an image, scales it to size (fitted inside size when maintain_aspect) and returns
        /// it as JPEG; new_size is the size written.
        /// </summary>
        public static byte[] ResizeImage(byte[] image, Size size, bool high_quality, out Size new_size, bool maintain_aspect)
        {
            using (MemoryStream ms = new MemoryStream(image))
            using (Bitmap source = new Bitmap(ms))
            {
                new_size = size;
                if (maintain_aspect)
                {
                    double scale = Math.Min((double)size.Width / source.Width, (double)size.Height / source.Height);
                    new_size = new Size(Math.Max(1, (int)Math.Round(source.Width * scale)), Math.Max(1, (int)Math.Round(source.Height * scale)));
                }
                using (Bitmap target = new Bitmap(new_size.Width, new_size.Height))
                {
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(target))
                    {
                        g.InterpolationMode = high_quality ? InterpolationMode.HighQualityBicubic : InterpolationMode.Bilinear;
                        g.DrawImage(source, 0, 0, new_size.Width, new_size.Height);
                    }
                    return _ToJpeg(target);
                }
            }
        }

        public static byte[] ResizeImage(MemoryStream image, Size size)
        {
            Size new_size;
            return ResizeImage(image, size, out new_size);
        }

        public static byte[] ResizeImage(MemoryStream image, Size size, out Size new_size)
        {
            return ResizeImage(image.ToArray(), size, true, out new_size, true);
        }

        /// <summary>
        /// A JPEG of the given size and back colour with the text centred in the fore colour.
        /// </summary>
        public static byte[] CreateImage(Size size, Color back_colour, Color fore_colour, string text)
        {
            using (Bitmap bm = new Bitmap(size.Width, size.Height))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bm))
                using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(6, size.Height / 10f), GraphicsUnit.Pixel))
                using (Brush brush = new SolidBrush(fore_colour))
                using (StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    g.Clear(back_colour);
                    g.DrawString(text ?? string.Empty, font, brush, new RectangleF(0, 0, size.Width, size.Height), format);
                }
                return _ToJpeg(bm);
            }
        }

        public static byte[] CreateVideoLossImage()
        {
            return CreateImage(new Size(320, 240), Color.Blue, Color.White, "Video Loss");
        }

        /// <summary>
        /// True while Ctrl and A are both held down.
        /// </summary>
        public static bool IsCtrlAPressed()
        {
            return System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A) &&
                (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) != 0;
        }

        static byte[] _ToJpeg(Bitmap bm)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bm.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }
}
