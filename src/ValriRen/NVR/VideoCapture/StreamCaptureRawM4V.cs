/*
 * Runs ffmpeg as a child process: callers write MPEG-4 video bytes to its standard input, and the
 * JPEG images on its standard output are cut apart and queued as captured frames. Start returns at
 * once and sets up on a pool thread, so StreamBuildVOPAdd needs that setup to have created the
 * writer. A dedicated thread splits output on JPEG markers and stamps the latest sync id. A pool
 * thread parses standard error into resolution, fps, time, bitrate and frame counters.
 * StreamBuildComplete closes the input, and Stop kills the process.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.FFMPEG;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ValriRen.NVR.VideoCapture
{
    public class StreamCaptureRawM4V : ImageCaptureBase
    {
        #region Fields
        /// <summary>
        /// One process object per engine; _Start starts it and Stop kills and releases it.
        /// </summary>
        private Process nprocess = new Process();
        /// <summary>
        /// Writes into ffmpeg's standard input; stays null until _Start has started the process.
        /// </summary>
        private BinaryWriter _bw;
        private object _sync = new object();
        /// <summary>
        /// Latest sync id given to StreamBuildVOPAdd, guarded by _sync because the reader thread
        /// reads it.
        /// </summary>
        private int _sync_id = 0;
        #endregion

        public override bool Start()
        {
            // Returns true at once; whether ffmpeg actually starts is decided later on the pool
            // thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(_Start));
            bool success = true;
            return success;
        }

        private void _Start(Object state)
        {
            string command = string.Empty;
            base.Start();

            AlwaysGetlastImageAdded = true;
            bool success = false;
            DeviceMediaStream devicestream = Device.GetSelectedMediaStream();
            // Without a selected stream no command is built, and the && below also skips
            // extracting ffmpeg.
            success = (devicestream != null);
            if (success)
            {
                // Assumes the stream's capture type is FFMPEGRawM4VType; any other type makes the
                // cast throw.
                command = ((ValriRen.NVR.VideoCapture.FFMPEGRawM4VType)devicestream.CaptureType).GetCommandLine();
            }

            string ffmpeg_path = string.Empty;

            FFMPEGResource _ffmpegresource = new FFMPEGResource();

            success = (success && _ffmpegresource.ExtractFFMPEG(out ffmpeg_path));
            if (success)
            {
                // A status frame with no image data and a "connecting" message is queued before
                // ffmpeg is launched.
                CapturedData cap = new CapturedData();
                cap.Data = null;
                cap.Properties.Set("connecting", "Connecting " + Device.DeviceURI + "...");
                Enqueue(cap);

                nprocess.StartInfo.FileName = ffmpeg_path;
                nprocess.StartInfo.Arguments = command;
                nprocess.EnableRaisingEvents = false;
                nprocess.StartInfo.UseShellExecute = false;
                nprocess.StartInfo.CreateNoWindow = true;
                nprocess.StartInfo.RedirectStandardInput = true;
                nprocess.StartInfo.RedirectStandardOutput = true;
                nprocess.StartInfo.RedirectStandardError = true;
                success = nprocess.Start();
                if (success)
                {
                    // Output and error are drained on separate threads, since a child process can
                    // block once a redirected pipe it writes to is full.
                    StreamReader reader = nprocess.StandardError;
                    _bw = new BinaryWriter(nprocess.StandardInput.BaseStream);

                    BinaryReader sr = new BinaryReader(nprocess.StandardOutput.BaseStream);
                    Thread nthread = new Thread(new ParameterizedThreadStart(_ReadBinaryData));
                    nthread.Start(sr);

                    ThreadPool.QueueUserWorkItem(new WaitCallback(_ReadConsoleOutput), reader);
                }
            }

        }

        private void _SetSyncID(int id)
        {
            lock (_sync)
            {
                _sync_id = id;
            }
        }

        private int _GetSyncID()
        {
            int id = 0;
            lock (_sync)
            {
                id = _sync_id;
            }
            return id;
        }

        /// <summary>
        /// The id is stored before the write. A frame carries whatever id is current when the frame
        /// is completed, not the id of the bytes it came from.
        /// </summary>
        public bool StreamBuildVOPAdd(int sync_id, byte[] data)
        {
            _SetSyncID(sync_id);
            bool success = StreamBuildVOPAdd(data);
            return success;
        }

        /// <summary>
        /// Flushes after each write so ffmpeg gets the bytes at once. Any exception, including one
        /// from a writer that is still null, is written to debug output and gives false.
        /// </summary>
        public bool StreamBuildVOPAdd(byte[] data)
        {
            bool success = false;
            try
            {
                _bw.Write(data);
                _bw.Flush();
                success = true;
            }
            catch (Exception ex)
            {
                success = false;
                Debug.WriteLine("StreamBuildVOPAdd, error : " + ex.Message);
            }
            return success;
        }

        public bool StreamBuildComplete(out string message)
        {
            bool success = false;
            message = string.Empty;
            if (_bw != null)
            {
                // Closing the writer closes ffmpeg's standard input, which tells it no more video
                // is coming.
                _bw.Close();
            }
            else
            {
                message = "StreamBuildComplete, Binary Writer Null";
            }
            return success;
        }

        #region Output Methods
        /// <summary>
        /// Reads standard output in chunks of up to 30000 bytes. Every byte from a JPEG start
        /// marker (FF D8) up to and including the end marker (FF D9) is copied into one buffer,
        /// which is then queued. img_start and img_end live outside the read loop, so one image may
        /// span many reads.
        /// </summary>
        private void _ReadBinaryData(object state)
        {
            BinaryReader reader = (BinaryReader)state;
            MemoryStream databuffer = new MemoryStream();
            byte[] bitsread = new byte[0];

            try
            {
                bool img_start = false;
                bool img_end = false;
                int carried = 0;
                do
                {
                    int pos = 0;
                    // A trailing FF from the last read may begin a marker split across reads, so
                    // it is placed ahead of the new bytes and scanned with them. With nothing
                    // carried, the read overwrites that first byte.
                    bitsread = new byte[carried + 30000];
                    // For example, if a read ends with FF and the next begins with D9, carried is
                    // 1 and the first scan stops before that FF. The next array is then [FF, D9,
                    // ...], and the end marker is found at pos 0.
                    bitsread[0] = 0xFF;
                    int read_count = reader.Read(bitsread, carried, 30000);
                    Array.Resize(ref bitsread, carried + read_count);
                    carried = (read_count > 0 && bitsread[bitsread.Length - 1] == 0xFF) ? 1 : 0;

                    while (pos < bitsread.Length - carried)
                    {
                        // The last byte of the array has no partner, so marker checks need pos + 1
                        // in range.
                        if (bitsread.Length > pos + 1)
                        {
                            if (bitsread[pos] == 0xFF && bitsread[pos + 1] == 0xD8)
                            {
                                img_start = true;
                                img_end = false;
                            }
                            else if (bitsread[pos] == 0xFF & bitsread[pos + 1] == 0xD9)
                            {
                                img_start = false;
                                img_end = true;
                            }
                        }

                        if (img_start)
                        {
                            databuffer.WriteByte(bitsread[pos]);
                        }
                        else if (img_end)
                        {
                            // Both bytes of FF D9 are written here, and pos is advanced twice so
                            // the D9 is not scanned again.
                            databuffer.WriteByte(bitsread[pos]);
                            databuffer.WriteByte(bitsread[pos + 1]);
                            // An end marker seen outside any image leaves only FF D9, 2 bytes,
                            // which is dropped rather than queued.
                            if (databuffer.Length > 2)
                            {
                                CapturedData cd = new CapturedData();
                                cd.Data = databuffer;
                                cd.Properties.Set("syncid", _GetSyncID());
                                Enqueue(cd);
                                Dequeue(300);
                            }
                            // A fresh stream is needed because the queued frame keeps the old one.
                            databuffer = new MemoryStream();
                            pos++;
                            img_end = false;
                        }
                        pos++;
                    }
                } while (bitsread.Length != 0);
            }
            catch (Exception ex)
            {
                // Any exception ends reading and is logged; the end message below is logged either
                // way.
                _WriteToLog(LoggingBase.LogActivityType.Error, CaptureEngineKey.ToString(), "_ReadBinaryData Exception, " + ex.Message);
            }

            _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), "_ReadBinaryData Ended");

        }

        /// <summary>
        /// Runs every parser on each standard error line, since one progress line can hold fps=,
        /// time=, bitrate=, dup= and drop= together. Each line is also logged as debug data, until
        /// the stream ends.
        /// </summary>
        private void _ReadConsoleOutput(object state)
        {
            StreamReader reader = (StreamReader)state;
            string line;

            try
            {
                do
                {
                    line = reader.ReadLine();
                    _ParseResolution(line);
                    _ParseFPS(line);
                    _ParseTimeConnected(line);
                    _ParseDuplicateFrames(line);
                    _ParseBitrate(line);
                    _ParseFramesDropped(line);

                    _WriteToLog(LoggingBase.LogActivityType.DebugData, CaptureEngineKey.ToString(), line);

                } while (!reader.EndOfStream);
                reader.Close();
            }
            catch (Exception ex)
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, CaptureEngineKey.ToString(), "_ReadConsoleOutput Exception, " + ex.Message);
            }

        }

        private void _ParseResolution(string line)
        {
            // Only the first stream line that yields a resolution sets SourceResolution.
            if (!_source_res_set)
            {
                string key = "Video:";

                if (line.Contains("Stream #") && line.Contains(key))
                {
                    // Take the text " mjpeg, yuvj420p, 640x480, 25 fps, 25 tbr" after "Video:". It
                    // has five comma parts, more than 3. args[2] trims to "640x480" and splits on
                    // x into two parts, so its first space-separated token "640x480" is kept.
                    int pos = line.IndexOf(key) + key.Length;
                    string text = line.Substring(pos);
                    string[] args = text.Split(',');
                    if (args.Length > 3)
                    {
                        string rest = args[2].Trim();
                        string[] subargs = rest.Split('x');
                        if (subargs.Length == 2)
                        {
                            SourceResolution = rest.Split(new string[] { " " }, StringSplitOptions.None)[0];
                            _source_res_set = true;
                        }
                    }
                }
            }
        }

        private void _ParseFPS(string line)
        {
            string text = string.Empty;
            bool success = _ParseLine(line, "fps=", "q=", out text);

            if (success)
                FFMPEG_FPS = text;
        }


        private void _ParseDuplicateFrames(string line)
        {
            string text = string.Empty;
            // Takes text up to the next space, so "dup=0 drop=0" gives "0". "dup= 3" gives
            // nothing, because the space directly follows the marker.
            bool success = _ParseLine(line, "dup=", " ", out text);

            if (success)
                DuplicatedFrames = text;
        }

        private void _ParseBitrate(string line)
        {
            string text = string.Empty;
            // Ends at "dup=", so "bitrate= 512.0kbits/s dup=0" gives "512.0kbits/s" after
            // trimming.
            bool success = _ParseLine(line, "bitrate=", "dup=", out text);

            if (success)
                Bitrate = text;
        }

        private void _ParseFramesDropped(string line)
        {
            string text = string.Empty;
            bool success = _ParseLine(line, "drop=", string.Empty, out text);
            if (success)
                FramesDropped = text;
        }

        /// <summary>
        /// Uses the first occurrence of marker and looks for end_marker only after it. A missing
        /// end marker makes IndexOf return -1, which fails the end &gt; start check. Any exception,
        /// such as from a null line, is swallowed and gives false with empty text.
        /// </summary>
        private bool _ParseLine(string line, string marker, string end_marker, out string text)
        {
            text = string.Empty;
            bool success = false;

            string key = marker;
            try
            {
                if (line.Contains(key))
                {
                    int start = line.IndexOf(key) + key.Length;
                    int end = -1;
                    if (!string.IsNullOrEmpty(end_marker))
                    {
                        end = line.IndexOf(end_marker, start);
                    }
                    else
                    {
                        end = line.Length;
                    }
                    if (end > start)
                    {
                        text = line.Substring(start, end - start).Trim();
                        success = true;
                    }
                }
            }
            catch (Exception)
            {

            }

            return success;

        }

        private void _ParseTimeConnected(string line)
        {
            string text = string.Empty;
            bool success = _ParseLine(line, "time=", "bitrate=", out text);
            if (success)
                ElapsedTime = text;
        }

        public override void Stop()
        {
            // base.Stop runs first. Kill and Close then end and release ffmpeg, and exceptions,
            // such as from a process that never started or has already exited, are ignored.
            base.Stop();
            try
            {
                _WriteToLog(LoggingBase.LogActivityType.Information, CaptureEngineKey.ToString(), "Stop() Called, FFMPEG Process Terminated.");
                nprocess.Kill();
                nprocess.Close();
            }
            catch { }
        }

        #endregion

    }
}
