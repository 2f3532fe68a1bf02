/*
 * Encodes a stream of JPEG images into raw MPEG-4 video object planes by driving an ffmpeg child
 * process over its standard pipes. Initialize starts ffmpeg and two threads. One thread reads the
 * encoded output, splits it into planes with ObjectPlaneParser and hands each plane to EncodeImage
 * through the shared FFMPEGAutoResetData. The other reads ffmpeg's stderr to update FPS and
 * Bitrate. EncodeImage writes one image, then blocks on the shared event until a plane arrives or
 * ParseTimeout elapses, while the reader keeps the latest GOV header and I-plane under a lock for
 * GetGOPHeader and GetLastIFrame. Close closes ffmpeg's input as an end-of-stream signal and wakes
 * any caller still waiting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    public class M4VBuilder
    {
        /// <summary>
        /// ffmpeg's stdout, set in Initialize and consumed only by the _ReadBinaryData thread,
        /// which closes it when the output ends.
        /// </summary>
        BinaryReader _binary_reader;
        /// <summary>
        /// ffmpeg's stdin; EncodeImage writes each JPEG here, and Close closes it through the
        /// shared data to mark the end of input.
        /// </summary>
        BinaryWriter _binary_writer;


        /// <summary>
        /// Shared between EncodeImage and the reader thread: it holds the three streams, the event
        /// that signals a new plane, the last plane and its DataResult flag. Initialize replaces it
        /// with a fresh instance for each run.
        /// </summary>
        private FFMPEGAutoResetData _auto_reset_data = new FFMPEGAutoResetData();
        /// <summary>
        /// Milliseconds EncodeImage waits for a plane after each write; 100 by default.
        /// </summary>
        int _ParseTimeout = 100;

        /// <summary>
        /// Text found after "fps=" in the latest matching ffmpeg stderr line, such as "9.8"; null
        /// until such a line arrives.
        /// </summary>
        public string FPS { get; set; }

        /// <summary>
        /// Text after "bitrate=" up to the end of the latest matching stderr line; null until such
        /// a line arrives.
        /// </summary>
        public string Bitrate { get; set; }

        public int ParseTimeout
        {
            get
            {
                int x = _ParseTimeout;
                return x;
            }
            set
            {
                _ParseTimeout = value;
            }
        }
        /// <summary>
        /// Desired output size, if height and width are set to zero, output resolution equals input resolution.
        /// </summary>
        public Size OutputSize { get; set; }
        /// <summary>
        /// Desired output framerate.
        /// </summary>
        public int FrameRate { get; set; }

        public string ErrorMessage { get; set; }
        /// <summary>
        /// Passed to ffmpeg as -g. Like FrameRate and OutputSize, it is read only when Initialize
        /// builds the arguments, so a change takes effect on the next Initialize.
        /// </summary>
        public int GOPlength { get; set; }

        /// <summary>
        /// Latest GOV header whose length matched GOPHeaderLength. It is guarded by _sync together
        /// with _last_i_frame, and stays empty until the encoder emits one.
        /// </summary>
        private byte[] _gop_header = new byte[0];
        private object _sync = new object();
        private byte[] _last_i_frame = new byte[0];
        private Process _nprocess = null;

        public M4VBuilder()
        {

            // Defaults: a 0x0 size keeps the input resolution, 10 frames per second, and a GOP of
            // 15 frames.
            OutputSize = new Size(0, 0);
            FrameRate = 10;
            GOPlength = 15;

        }
        /// <summary>
        /// Starts the ffmpeg process that encodes incoming jpeg images to raw mpeg4 video object planes.
        /// If no executable path is given, ffmpeg is extracted from the embedded resources.
        /// </summary>
        public bool Initialize(string ffmpeg_exe)
        {
            bool result = true;
            FFMPEGResource resource = new FFMPEGResource();
            // A blank path makes FFMPEGResource extract the bundled executable and return its
            // path. If extraction fails, no process is started and ErrorMessage is set below.
            if (string.IsNullOrWhiteSpace(ffmpeg_exe))
            {
                result = resource.ExtractFFMPEG(out ffmpeg_exe);
            }
            if (result)
            {

                try
                {
                    // A new shared-data instance per run keeps flags and events left from a
                    // previous process out of this one.
                    _auto_reset_data = new FFMPEGAutoResetData();
                    _nprocess = new Process();

                    _nprocess.StartInfo.FileName = ffmpeg_exe;
                    // Example: FrameRate 10, GOPlength 15 and OutputSize 0x0 give "-r 10 -f
                    // image2pipe -vcodec mjpeg -i pipe: -f rawvideo -vcodec mpeg4 -q:v 2 -g 15 -".
                    // A 640x480 size inserts " -s 640x480" before the final "-". The -r option is
                    // left out when FrameRate is 0 or less, and -s unless both dimensions are
                    // positive.
                    _nprocess.StartInfo.Arguments = (FrameRate > 0 ? "-r " + FrameRate.ToString() + " " : "") +
                        "-f image2pipe -vcodec mjpeg -i pipe: -f rawvideo -vcodec mpeg4 -q:v 2 -g "+ GOPlength.ToString() +
                        ((OutputSize.Width > 0 && OutputSize.Height > 0) ? " -s " + OutputSize.Width.ToString() + "x" + OutputSize.Height.ToString() : "") +
                        " -";
                    Debug.WriteLine(_nprocess.StartInfo.Arguments);
                    _nprocess.EnableRaisingEvents = false;
                    // Redirecting the standard streams requires UseShellExecute to be false.
                    _nprocess.StartInfo.UseShellExecute = false;
                    _nprocess.StartInfo.CreateNoWindow = true;
                    _nprocess.StartInfo.RedirectStandardInput = true;
                    _nprocess.StartInfo.RedirectStandardOutput = true;
                    // stderr gets its own draining thread below, so ffmpeg does not stall writing
                    // to a full error pipe.
                    _nprocess.StartInfo.RedirectStandardError = true;



                    result = _nprocess.Start();

                    if (result)
                    {
                        StreamReader errStream = _nprocess.StandardError;

                        // Binary wrappers over the base streams, so JPEG and plane bytes pass
                        // through without any text encoding.
                        _binary_reader = new BinaryReader(_nprocess.StandardOutput.BaseStream);
                        _binary_writer = new BinaryWriter(_nprocess.StandardInput.BaseStream);


                        _auto_reset_data.BinaryInputStream = _binary_writer;
                        _auto_reset_data.BinaryOutputStream = _binary_reader;
                        _auto_reset_data.ErrorOutputStream = errStream;

                        // Both are foreground threads by default and run until their stream ends.
                        Thread _thread_error = new Thread(_StreamBuildReadERROR);
                        _thread_error.Start(errStream);

                        Thread _thread = new Thread(_ReadBinaryData);
                        _thread.Start(_binary_reader);

                    }
                    else
                    {
                        ErrorMessage = "Failed to start ffmpeg.exe process";
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                }
            }
            else
            {
                ErrorMessage = "Failed to create ffmpeg.exe instance.";
            }

            return result;
        }
        /// <summary>
        /// Writes an image to the encoder, the function blocks until a video object plane has been produced or
        /// the timeout has elapsed.
        /// </summary>
        /// <param name="image_data">Jpeg image data.</param>
        /// <param name="vop_data">The encoded video object plane.</param>
        public FFMPEGResult EncodeImage(byte[] image_data, out byte[] vop_data)
        {

            FFMPEGResult result = FFMPEGResult.Error;
            vop_data = new byte[0];

            try
            {


                // Resetting the event and clearing DataResult before the write keeps a plane or
                // signal left from an earlier image from being taken as the answer to this one.
                _auto_reset_data.BinaryAutoReset.Reset();
                _auto_reset_data.DataResult = false;

                // Before a successful Initialize the writer is null, so this throws and the call
                // returns Error.
                _binary_writer.Write(image_data);
                _binary_writer.Flush();


                // With no signal within _ParseTimeout ms, the result is Timeout. A plane that
                // arrives later is ignored, because the next call resets the event and clears
                // DataResult first.
                bool ok = _auto_reset_data.BinaryAutoReset.WaitOne(_ParseTimeout);

                if (ok)
                    result = FFMPEGResult.Success;
                else
                    result = FFMPEGResult.Timeout;


            }
            catch (Exception ex)
            {
                result = FFMPEGResult.Error;
                ErrorMessage = "StreamBuildImagesAdd, error : " + ex.Message;
            }


            // A signal without DataResult becomes Error, as when Close sets the event without
            // storing a plane.
            if (result == FFMPEGResult.Success)
            {

                // DataResult is cleared before each write and stays false until the reader stores a
                // plane. An empty plane is reported as NoFrameParsed, not Success.
                if (!_auto_reset_data.DataResult)
                    result = FFMPEGResult.Error;
                else
                if (_auto_reset_data.Data.Length == 0)
                    result = FFMPEGResult.NoFrameParsed;

            }

            if (result == FFMPEGResult.Success)
            {

                // The caller receives the same array the reader stored, not a copy.
                vop_data = _auto_reset_data.Data;
            
            }

            // ErrorMessage is replaced with the shared DataString on every return, whatever the
            // outcome.
            ErrorMessage = _auto_reset_data.DataString;
            return result;

        }

        public bool Close()
        {
            bool result = false;

            // A null input stream means Initialize did not attach streams to the current shared
            // data, so only the error text is set.
            if (_auto_reset_data.BinaryInputStream != null)
            {
                //serves as EOF
                _auto_reset_data.BinaryInputStream.Close();
                try
                {
                    // Process.Close frees the component's resources without terminating ffmpeg;
                    // ffmpeg sees end of input from the stdin closed above.
                    _nprocess.Close();
                }
                catch (Exception)
                { 
                
                }
            }
            else
                ErrorMessage = "StreamBuildComplete, Input stream unassugned.";

            // Setting both events wakes any thread blocked in EncodeImage; that caller reports
            // Error unless a plane had already been stored.
            _auto_reset_data.ErrorAutoReset.Set();
            _auto_reset_data.BinaryAutoReset.Set();


            return result;
        }
        /// <summary>
        /// Reading thread for incoming buffers of binary data.
        /// </summary>
        private void _ReadBinaryData(object state)
        {
            BinaryReader stream = state as BinaryReader;

            MemoryStream memory_stream = new MemoryStream();

            byte[] incoming = new byte[0];
            var vop_parser = new ObjectPlaneParser();


            // Bytes that ReadM4VData returns as remaining. They are written first on the next
            // pass, ahead of the new read.
            byte[] remaining_bytes = new byte[0];

            try
            {
                do
                {
                    if (remaining_bytes.Length > 0)
                        memory_stream.Write(remaining_bytes, 0, remaining_bytes.Length);

                    // Read returns whatever bytes are available, up to 2000. A zero-length
                    // result ends the loop.
                    byte[] buffer = new byte[2000];
                    // Blocks until ffmpeg writes something. A count of 0 means stdout has ended,
                    // as after Close; the final pass still parses the carried bytes once before
                    // the loop exits.
                    int count = stream.BaseStream.Read(buffer, 0, buffer.Length);
                    incoming = new byte[count];
                    Array.Copy(buffer, incoming, count);

                    memory_stream.Write(incoming, 0, incoming.Length);

                    // VOPSequence is emptied before each parse so its entries line up by index
                    // with the returned list; the loop below reads both with the same i.
                    vop_parser.VOPSequence = new List<ObjectPlaneParser.VOPType>();
                    var bytes = vop_parser.ReadM4VData(memory_stream, out remaining_bytes);

                    if (vop_parser.VOPSequence.Count > 0)
                    {
                        for (int i = 0; i < bytes.Count; i++)
                        {
                            // Only a GOV header of exactly GOPHeaderLength bytes is kept as the
                            // header. One of any other length falls to the else branch and is
                            // published like a plane.
                            if (vop_parser.VOPSequence[i] == ObjectPlaneParser.VOPType.GOVHEADER &&
                                bytes[i].Length == vop_parser.GOPHeaderLength()
                                )
                            {
                                lock (_sync)
                                {
                                    _gop_header = bytes[i];
                                }
                            }
                            else 
                            {
                                // An I-plane is both kept for GetLastIFrame and published to the
                                // waiting EncodeImage.
                                if (vop_parser.VOPSequence[i] == ObjectPlaneParser.VOPType.I_VOP)
                                {
                                    lock (_sync)
                                    {
                                        _last_i_frame = bytes[i];
                                    }

                                }
                                // Data and DataResult are assigned before Set, so a waiter woken
                                // by the event finds them filled. When one read yields several
                                // planes, each overwrites Data in turn.
                                _auto_reset_data.Data = bytes[i];
                                _auto_reset_data.DataResult = true;
                                _auto_reset_data.BinaryAutoReset.Set();

                            }
                         
                        }
                    }

                    //filtering remaining bytes not needed.
                    memory_stream = new MemoryStream();

                } while (incoming.Length != 0);
            }
            catch (Exception)
            {
            }

            // Closing the reader also closes ffmpeg's stdout stream beneath it.
            stream.Close();
        }
        /// <summary>
        /// Reading error callback.
        /// </summary>
        private void _StreamBuildReadERROR(object state)
        {

            
            string Error = string.Empty;
            StreamReader ErrorStream = state as StreamReader;

            string line = string.Empty;
            do
            {
                // ReadLine returns null at end of stream. The parse helpers catch the resulting
                // exception and leave FPS and Bitrate unchanged.
                line = ErrorStream.ReadLine();

                _ParseFPS(line);
                _ParseBitrate(line);

                Debug.WriteLine(line);
            }
            while (!ErrorStream.EndOfStream);


            // Signalled once stderr reaches its end.
            _auto_reset_data.ErrorAutoReset.Set();
        }

        /// <summary>
        /// Returns the stored array itself, which is empty until a GOV header of the expected
        /// length has been read.
        /// </summary>
        public byte[] GetGOPHeader()
        {
            byte[] header = new byte[0];
            lock (_sync)
            {
                header = _gop_header;
            }

            return header;
        }

        /// <summary>
        /// Returns the stored array itself, which is empty until the encoder has produced an
        /// I-plane.
        /// </summary>
        public byte[] GetLastIFrame()
        {
            byte[] frame = new byte[0];

            lock (_sync)
            {
                frame = _last_i_frame;
            }
            return frame;
        }

        /// <summary>
        /// Parse characters from ffmpeg stderr.
        /// </summary>
        private bool _ParseLine(string line, string marker, string end_marker, out string text)
        {

            text = string.Empty;
            bool result = false;

            string text_to_find = marker;

            try
            {
                if (line.Contains(text_to_find))
                {
                    int index = line.IndexOf(text_to_find) + text_to_find.Length;
                    int length = -1;
                    if (!string.IsNullOrEmpty(end_marker))
                    {
                        // "length" holds an end position, not a length; Substring is given the
                        // difference.
                        length = line.IndexOf(end_marker, index);
                    }
                    else
                        length = line.Length;

                    if (length > index)
                    {
                        text = line.Substring(index, length - index).Trim();
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        private void _ParseBitrate(string line)
        {
            string bitrate = string.Empty;
            // With no end marker, everything after "bitrate=" to the line end is kept, trimmed.
            bool ok = _ParseLine(line, "bitrate=", string.Empty, out bitrate);
            if (ok)
            {
                Bitrate = bitrate;
            }
        }
        private void _ParseFPS(string line)
        {
            string fps = string.Empty;
            // The fps value stops at "q=", the field that follows it on the same line.
            bool ok = _ParseLine(line, "fps=", "q=", out fps);
            if (ok)
            {
                FPS = fps;
            }
        }


    }
}
