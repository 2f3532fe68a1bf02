/*
 * Runs an ffmpeg executable once per request to decode frames from a video file at a given time.
 * The frames come back as a Bitmap, a BitmapImage or raw bytes. Every Bitmap, BitmapImage and
 * byte[] overload delegates to the MemoryStream overload. That overload builds the command line,
 * starts the process, reads all of standard output into memory and then collects standard error as
 * console output. ExtractFrames returns several images as one byte array, which ParseFrames splits
 * into separate JPEG images by their start and end markers. ConvertPositionToSeconds turns a frame
 * index into the seek time these methods take.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing;


namespace ValriRen.NVR.FFMPEG
{
    public static class FrameExtractor
    {

        public static bool ExtractOneFrame(string ffmpeg_exe_path, string video_filename, string codec, decimal seconds, int width, int height , out Bitmap bitmap, out string console_output)
        {
            bitmap = null;

            MemoryStream memstream = null;
            bool result = ExtractOneFrame(ffmpeg_exe_path, video_filename, codec, seconds, width, height, 1, out memstream, out console_output);

            // Success is judged only by whether image bytes came back, not by the inner call's
            // return value.
            result = memstream != null;
            if (result)
            {
                // Image.FromStream needs its stream for the life of the image, so the pixels are
                // copied into a new Bitmap before the stream is closed.
                using (Image image = Image.FromStream((Stream)memstream))
                    bitmap = new Bitmap(image);

                memstream.Close();

                result = bitmap != null;
            }

            return result;
        }

        public static bool ExtractOneFrame(string ffmpeg_exe_path, string video_filename, string codec, decimal seconds, int width, int height , out BitmapImage bitmap, out string console_output)
        {
            bitmap = null;

            MemoryStream memstream = null;
            bool result = ExtractOneFrame(ffmpeg_exe_path, video_filename, codec, seconds, width, height, 1, out memstream,  out console_output);

            result = memstream != null;
            if (result)
            {
                bitmap = new BitmapImage();
                bitmap.BeginInit();
                // The BitmapImage is given its own copy of the bytes rather than memstream itself.
                bitmap.StreamSource = new MemoryStream(memstream.ToArray());
                bitmap.EndInit();

                result = true;
            }

            return result;
        }

        public static bool ExtractOneFrame(string ffmpeg_exe_path, string video_filename, string codec, decimal seconds ,int width, int height,  out byte[] data,  out string console_output)
        {
            // Callers get an empty array rather than null when nothing was produced.
            data = new byte[0];
       
            MemoryStream memstream = null;
            bool result = ExtractOneFrame(ffmpeg_exe_path, video_filename, codec, seconds, width, height, 1,  out memstream,  out console_output);

            result = memstream != null;
            if (result)
            {
                data = memstream.ToArray();

                memstream.Close();
            }
            
            return result;
        }

        /// <summary>
        /// frames is passed as -vframes, so up to that many images arrive back to back in data for
        /// ParseFrames to split.
        /// </summary>
        public static bool ExtractFrames(string ffmpeg_exe_path, string video_filename, string codec, decimal seconds, int width, int height,  int frames, out byte[] data, out string console_output)
        {
            data = new byte[0];

            MemoryStream memstream = null;
            bool result = ExtractOneFrame(ffmpeg_exe_path, video_filename, codec, seconds, width, height, frames, out memstream, out console_output);

            result = memstream != null;
            if (result)
            {
                data = memstream.ToArray();

                memstream.Close();
            }

            return result;
        }

        /// <summary>
        /// Works like the byte[] out overload but drops the console output and returns an empty
        /// array on failure.
        /// </summary>
        public static byte[] ExtractOneFrame(string ffmpeg_exe_path, string video_filename, string codec, decimal seconds, int width, int height )
        {
            byte[] data = new byte[0];

            string console_output = string.Empty;

            MemoryStream memstream = null;
            bool result = ExtractOneFrame(ffmpeg_exe_path, video_filename, codec, seconds, width, height, 1, out memstream,   out console_output);

            result = memstream != null;
            if (result)
            {
                data = memstream.ToArray();
                memstream.Close();
            }

            return data;
        }

        public static bool ExtractOneFrame(string ffmpeg_exe_path, string video_filename, string codec, decimal seconds, int width, int height, int frames, out MemoryStream memstream, out string console_output)
        {
            bool result = false;
            memstream = null;
            console_output = string.Empty;

            string codec_param = string.Empty;
            if (string.IsNullOrWhiteSpace(codec) == false)
            {
                // Names are mapped to ffmpeg decoder names: anything containing MPEG4 (any case)
                // becomes mpeg4, anything containing 264 becomes h264; other values pass
                // through lowercased.
                if (codec.ToUpper().Contains("MPEG4"))
                    codec = "mpeg4";

                if (codec.Contains("264"))
                    codec = "h264";

                // Whitespace and double quotes are removed so the codec name stays a single
                // argument token; for example "Mjpeg " becomes " -vcodec mjpeg".
                codec_param = " -vcodec " + new string(codec.ToLower().Where(ch => !char.IsWhiteSpace(ch) && ch != '"').ToArray());
            }

            Process nprocess01 = new Process();
            nprocess01.StartInfo.FileName = ffmpeg_exe_path;
            
            string scale = string.Empty;
            // Only the width reaches ffmpeg: scale=W:-1 lets ffmpeg choose the height that keeps
            // the aspect ratio, so 320 by anything gives a 320-wide frame. If either value is 0 or
            // negative, no scaling is applied.
            if (width > 0 && height > 0)
                scale =  " -vf scale=" + width.ToString() + ":-1";

            // codec_param and -ss come before -i, so they apply to the input: the decoder is
            // forced and ffmpeg seeks in the input. Seconds use invariant culture, so 2.5 is
            // written as 2.5 even under a comma-decimal locale. Quotes are stripped from the file
            // name because it is wrapped in quotes here, and the final "-" sends the images to
            // standard output.
            nprocess01.StartInfo.Arguments = codec_param +" -ss "+ seconds.ToString(CultureInfo.InvariantCulture)  +" -i \"" + (video_filename ?? string.Empty).Replace("\"", string.Empty) + "\" -vframes " + frames.ToString() + " -pix_fmt bgr24 -q:v 1" + scale + " -f image2pipe -";

            nprocess01.EnableRaisingEvents = false;
            nprocess01.StartInfo.UseShellExecute = false;
            nprocess01.StartInfo.CreateNoWindow = true;
            nprocess01.StartInfo.RedirectStandardOutput = true;
            nprocess01.StartInfo.RedirectStandardError = true;
            try
            {
                // A start failure, such as a missing executable, is swallowed and leaves result
                // false with no output.
                result =  nprocess01.Start();
            }
            catch (Exception) 
            {

            }

            if (result)
            {
                System.IO.StreamReader error_output = nprocess01.StandardError;

                Stream outputstream = nprocess01.StandardOutput.BaseStream;

                BinaryReader reader = new BinaryReader(outputstream);

                MemoryStream m = new MemoryStream();

                try
                {

                    byte[] data = new byte[0];

                    // ReadBytes returns fewer than 1024 bytes near the end and an empty array once
                    // standard output closes, which ends the loop. The empty write before the
                    // break adds nothing.
                    do
                    {
                        data = reader.ReadBytes(1024);

                        m.Write(data, 0, data.Length);

                        if (data.Length == 0)
                            break;
                    } while (true);
                }
                catch (Exception) 
                {
                    result = false;
                }

                try
                {
                    reader.Close();
                    outputstream.Close();
                }
                catch (Exception) 
                {
                    
                }
                
                try
                {
                    // Standard output has been read to its end before the wait.
                    nprocess01.WaitForExit();
                    nprocess01.Close();
                }
                catch (Exception) 
                { 
                    
                }

                // Any non-empty output is returned and counts as success, even if the read loop
                // above threw partway.
                if (m != null)
                {
                    if (m.Length > 0)
                    {
                        memstream = m;
                        result = true;
                    }
                }


                try
                {
                    // Standard error is read only after the process has exited, and is returned as
                    // console_output.
                    console_output = error_output.ReadToEnd();
                    error_output.Close();
                }
                catch (Exception) 
                {
                    
                }
            }
            
            return result ;
        }

        /// <summary>
        /// Seconds for a frame index: 10 fps gives 0.1 s a frame, so position 25 is 2.5 s; at 25
        /// fps position 50 is 2 s. A framerate of 0 throws DivideByZeroException.
        /// </summary>
        public static decimal ConvertPositionToSeconds(int framerate, int position)
        {
            decimal fps = (decimal)framerate;
            // Decimal division rounds to 28 digits, so framerate 3 and position 3 give
            // 0.9999999999999999999999999999 rather than exactly 1.
            decimal interval = decimal.One / fps;

             decimal seconds =  ((decimal)(position) * interval);
             
             decimal result = seconds;
             
             return result;
        }

        /// <summary>
        /// parse a byte array of raw output stream from ffmpeg into a list of jpeg bytes
        /// </summary>
        /// <param name="imagedata"></param>
        /// <returns></returns>
        public static List<byte[]> ParseFrames(byte[] imagedata)
        {
            List<byte[]> framesbytes = new List<byte[]>();


            try
            {
                bool start_of_file = false;
                bool end_of_file = false;
                MemoryStream image_stream = new MemoryStream();
                // Trace for bytes 00 FF D8 AA FF D9 00: index 1 sets start and indexes 1 to 3 are
                // copied. Index 4 sets end and appends the FF D9 pair, giving the five-byte frame
                // FF D8 AA FF D9. The leading and trailing 00 bytes are dropped.
                for (int x = 0; x < imagedata.Length; x++)
                {
                    if (imagedata.Length > x + 1)
                    {
                        // An FF D8 seen before the closing FF D9 does not start a new buffer;
                        // copying into the current one simply continues.
                        if (imagedata[x] == 0xFF && imagedata[x + 1] == 0xD8)
                        {
                            start_of_file = true;
                            end_of_file = false;
                        }
                        else if (imagedata[x] == 0xFF & imagedata[x + 1] == 0xD9)
                        {
                            start_of_file = false;
                            end_of_file = true;
                        }
                    }
                            


                    if (start_of_file)
                    {
                        image_stream.WriteByte(imagedata[x]);
                    }
                    else if (end_of_file)
                    {
                        image_stream.WriteByte(imagedata[x]);
                        image_stream.WriteByte(imagedata[x+1]);
                        end_of_file = false;

                        // A lone FF D9 with no FF D8 before it yields a two-byte buffer, which is
                        // discarded.
                        if (image_stream.Length > 2)
                        {
                            framesbytes.Add(image_stream.ToArray());
                        }

                        image_stream = new MemoryStream();
                        // Skips the D9 byte already written so it is not examined again.
                        x += 1;
                    }

                }
                        
            }
            catch (Exception) 
            {

            }


            // Frames parsed before any exception are still returned.
            return framesbytes;
        }
    }
}
