/*
 * Captures a device's video by running an FFMPEG process whose standard output carries JPEG frames
 * and whose standard error carries progress text. Start returns at once and does the launch on a
 * new thread, which resets the base state, builds the command line from the selected media stream,
 * queues a connecting notice and starts the process. Two more threads then read the process: one
 * cuts frames out of the byte stream and enqueues them, the other parses resolution, fps, elapsed
 * time, duplicates, bitrate and drops into the base's properties. Stop sends q on standard input,
 * kills the process if it persists, then runs the base stop.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.FFMPEG;
using static ValriRen.NVR.VideoCapture.Pipeline;

namespace ValriRen.NVR.VideoCapture {
    public class StreamCapture : ImageCaptureBase {
        /// <summary>
        /// The check in _ReadConsoleOutput uses &lt;=, so with 100 here lines up to "Line#101" are
        /// logged.
        /// </summary>
        private int MAX_CONSOLE_OUTPUT_LOG_LINES = 100;
        private int _console_output_line_count = 0;
        /// <summary>
        /// One Process object is reused for every start of this instance.
        /// </summary>
        private Process _nprocess = new Process();
        /// <summary>
        /// Set when the first frame of a session is queued; if the reader ends without it,
        /// _last_error becomes "Connection Failed" and shows in the next connecting notice.
        /// </summary>
        private bool _get_one_image = false;
        private string _last_sec = string.Empty;
        /// <summary>
        /// Frames counted within the current wall-clock second, reset when the seconds digits of
        /// the time change.
        /// </summary>
        private int fps_count = 0;
        /// <summary>
        /// Returns true immediately; whether FFMPEG actually started is only visible later through
        /// queued notices and _last_error.
        /// </summary>
        public override bool Start() {
            Thread t = new Thread(new ParameterizedThreadStart(this._Start));
            t.Start();
            bool result = true;
            return result;
        }
        /// <summary>
        /// Runs on its own thread. base.Start comes first, so the inactivity timer runs even if the
        /// launch below fails, and a later timeout retries the connection.
        /// </summary>
        private void _Start(object state) {
            this._console_output_line_count = 0;
            this._get_one_image = false;
            string arguments = string.Empty;
            base.Start();
            bool ok = false;
            // With no selected media stream the arguments stay empty and ok starts out false.
            DeviceMediaStream mediastream = base.Device.GetSelectedMediaStream();
            ok = (mediastream != null);
            string path;
            FFMPEGResource ffmpeg_resource;
            bool has_stream = ok;
            if (has_stream) {
                arguments = ((FFMPEGCaptureType)mediastream.CaptureType).GetCommandLine();
            }
            path = string.Empty;
            this._WriteToLog(LoggingBase.LogActivityType.Information, this.CaptureEngineKey.ToString(), "FFMPEG command : " + arguments);
            ffmpeg_resource = new FFMPEGResource();
            {
                // Everything below happens only if the executable could be extracted; otherwise
                // nothing is queued and no error is set.
                bool extracted = ffmpeg_resource.ExtractFFMPEG(out path);
                if (extracted) {
                    CapturedData cd = new CapturedData();
                    cd.Data = null;
                    // The notice goes out before the process starts so consumers see the
                    // connecting state at once, including any error left by the previous attempt.
                    this._UpdateConnectingMessage(cd);
                    this.Enqueue(cd);
                    this._nprocess.StartInfo.FileName = path;
                    this._nprocess.StartInfo.Arguments = arguments;
                    this._nprocess.EnableRaisingEvents = false;
                    this._nprocess.StartInfo.UseShellExecute = false;
                    this._nprocess.StartInfo.CreateNoWindow = true;
                    // All three streams are redirected: output carries frames, error carries
                    // progress text, and input lets Stop send q.
                    this._nprocess.StartInfo.RedirectStandardOutput = true;
                    this._nprocess.StartInfo.RedirectStandardError = true;
                    this._nprocess.StartInfo.RedirectStandardInput = true;
                    try {
                        ok = this._nprocess.Start();
                    } catch (Exception) {
                    }
                    // Retries once after 200 ms while ok is false; a second exception sets the
                    // error text that the next connecting notice displays.
                    bool not_started = !ok;
                    if (not_started) {
                        Thread.Sleep(200);
                        try {
                            ok = this._nprocess.Start();
                        } catch (Exception start_ex) {
                            this._last_error = "Failed To Start Channel (xA)";
                            this._WriteToLog(LoggingBase.LogActivityType.Error, "_Start", "Failed to start ffmeg (1), " + start_ex.Message);
                        }
                    }
                    bool started = ok;
                    if (started) {
                        StreamReader streamErrorReader = null;
                        BinaryReader stream_binaryreader = null;
                        try {
                            // Frames are read as raw bytes from the output stream, and text is
                            // read line by line from the error stream.
                            streamErrorReader = this._nprocess.StandardError;
                            stream_binaryreader = new BinaryReader(this._nprocess.StandardOutput.BaseStream);
                        } catch (Exception reader_ex) {
                            ok = false;
                            this._WriteToLog(LoggingBase.LogActivityType.Error, "_Start", "Failed to start ffmeg (2), " + reader_ex.Message);
                            this._last_error = "Failed To Start Channel (xB)";
                        }
                        bool readers_ok = ok;
                        if (readers_ok) {
                            // Each reader runs on its own thread, and each receives its stream as
                            // the thread's argument.
                            Thread binary_thread = new Thread(new ParameterizedThreadStart(this._ReadBinaryData));
                            binary_thread.Start(stream_binaryreader);
                            Thread console_thread = new Thread(new ParameterizedThreadStart(this._ReadConsoleOutput));
                            console_thread.Start(streamErrorReader);
                        }
                        bool running = ok;
                        if (running) {
                            try {
                                // Lowering priority is optional; a failure is only logged and
                                // capture continues.
                                this._nprocess.PriorityClass = ProcessPriorityClass.BelowNormal;
                            } catch (Exception priority_ex) {
                                this._WriteToLog(LoggingBase.LogActivityType.Error, "_Start", "Faile to change ffmpeg.exe (capture.exe) process affinity, " + priority_ex.Message);
                            }
                        }
                    } else {
                        // Reached when ok is false after the start attempts, so the next
                        // connecting notice reports a command error.
                        this._last_error = "Channel Command Error";
                    }
                }
            }
        }
        /// <summary>
        /// Collects every byte from an FF D8 pair through the following FF D9 pair into one
        /// MemoryStream and enqueues it as a frame; bytes outside such a pair are dropped.
        /// jpegStart, jpegEnd and ms persist across reads, so a frame split over several reads is
        /// still assembled.
        /// </summary>
        private void _ReadBinaryData(object state) {
            BinaryReader binary_reader = (BinaryReader)state;
            MemoryStream ms = new MemoryStream();
            byte[] data = new byte[0];
            try {
                bool jpegStart = false;
                bool jpegEnd = false;
                do {
                    // A read returns up to 200000 bytes, as many as are available. A zero-length read
                    // means the stream closed and ends the loop.
                    data = new byte[200000];
                    int read_count = binary_reader.Read(data, 0, data.Length);
                    Array.Resize(ref data, read_count);
                    for (int i = 0; i < data.Length; i++) {
                        bool has_next = data.Length > i + 1;
                        if (has_next) {
                            // For the bytes FF D8 … FF D9, the FF D8 pair sets jpegStart and that
                            // FF is written first, and the following bytes are written too.
                            bool is_soi = data[i] == 255 && data[i + 1] == 216;
                            if (is_soi) {
                                jpegStart = true;
                                jpegEnd = false;
                            } else {
                                // On the FF of FF D9, jpegStart turns off and jpegEnd on, so the
                                // else branch below writes the FF and the D9 together.
                                bool is_eoi = data[i] == 255 & data[i + 1] == 217;
                                if (is_eoi) {
                                    jpegStart = false;
                                    jpegEnd = true;
                                }
                            }
                        }
                        bool in_jpeg = jpegStart;
                        if (in_jpeg) {
                            ms.WriteByte(data[i]);
                        } else {
                            bool at_end = jpegEnd;
                            if (at_end) {
                                ms.WriteByte(data[i]);
                                ms.WriteByte(data[i + 1]);
                                // More than the two end bytes means a start marker was seen, so a
                                // buffer holding only the end marker is never queued.
                                bool has_content = ms.Length > 2L;
                                if (has_content) {
                                    CapturedData cd = new CapturedData();
                                    cd.Data = ms;
                                    this.Enqueue(cd);
                                    this._get_one_image = true;
                                    // Keeps the queue to about 300 items by removing the oldest
                                    // once that count is exceeded.
                                    this.Dequeue(300);
                                    string now_sec = DateTime.Now.ToString("ss");
                                    bool new_second = this._last_sec != now_sec;
                                    if (new_second) {
                                        this._last_sec = now_sec;
                                        this.fps_count = 0;
                                    }
                                    this.fps_count++;
                                }
                                // A fresh stream for the next frame, because the queued item keeps
                                // the finished one.
                                ms = new MemoryStream();
                                // Skips the D9 byte that was already written.
                                i++;
                                jpegEnd = false;
                            }
                        }
                    }
                } while (data.Length != 0);
            } catch (Exception ex) {
                this._WriteToLog(LoggingBase.LogActivityType.Error, this.CaptureEngineKey.ToString(), "_ReadBinaryData Exception, " + ex.Message);
            }
            this._WriteToLog(LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "_ReadBinaryData Ended");
            // Reached when a read returns 0 bytes or throws; a session that never produced a frame
            // is marked as failed here.
            binary_reader.Close();
            {
                bool no_image = !this._get_one_image;
                if (no_image) {
                    this._last_error = "Connection Failed";
                }
            }
        }
        /// <summary>
        /// Passes every stderr line through all six parsers, each of which updates its property
        /// only when its marker is present. The loop ends at end of stream or on any exception,
        /// which is only logged.
        /// </summary>
        private void _ReadConsoleOutput(object state) {
            StreamReader ffmpeg_output_reader = (StreamReader)state;
            try {
                string line;
                do {
                    line = ffmpeg_output_reader.ReadLine();
                    this._ParseResolution(line);
                    this._ParseFPS(line);
                    this._ParseTimeConnected(line);
                    this._ParseDuplicateFrames(line);
                    this._ParseBitrate(line);
                    this._ParseFramesDropped(line);
                    // Only the first lines are logged, which keeps a long-running process from
                    // flooding the log with progress lines.
                    bool log_line = this._console_output_line_count <= this.MAX_CONSOLE_OUTPUT_LOG_LINES;
                    if (log_line) {
                        this._console_output_line_count++;
                        this._WriteToLog(LoggingBase.LogActivityType.Information, this.CaptureEngineKey.ToString(), "Line#" + this._console_output_line_count.ToString() + ": " + line);
                    }
                } while (!ffmpeg_output_reader.EndOfStream);
                ffmpeg_output_reader.Close();
            } catch (Exception ex) {
                this._WriteToLog(LoggingBase.LogActivityType.Debug, this.CaptureEngineKey.ToString(), "_ReadConsoleOutput Exception, " + ex.Message);
            }
        }
        /// <summary>
        /// For "Stream #0:0: Video: mjpeg, yuvj420p, 1280x720 [SAR 1:1], 25 fps", the text after
        /// "Video:" splits on commas into four parts, and parts[2] yields "1280x720". Other layouts
        /// fall back to the first part containing 'x' that parses.
        /// </summary>
        private void _ParseResolution(string line) {
            string text = "Video:";
            bool is_video_stream = line.Contains("Stream #") && line.Contains(text);
            if (is_video_stream) {
                int index = line.IndexOf(text) + text.Length;
                string details = line.Substring(index);
                string[] parts = details.Split(new char[]
                {
                    ','
                });
                bool enough_parts = parts.Length > 3;
                if (enough_parts) {
                    bool not_parsed = !this._ParseResolution2(parts[2]);
                    if (not_parsed) {
                        for (int i = 0; i < parts.Length; i++) {
                            bool has_x = parts[i].Contains('x');
                            if (has_x) {
                                bool parsed = this._ParseResolution2(parts[i]);
                                if (parsed) {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Accepts text with exactly one 'x' and keeps it up to the first space. The first match
        /// after Start becomes SourceResolution, usually the input stream, and later matches
        /// overwrite DecodedResolution.
        /// </summary>
        private bool _ParseResolution2(string text) {
            bool result = false;
            string trimmed = text.Trim();
            string[] dims = trimmed.Split(new char[]
            {
                'x'
            });
            bool is_dimension = dims.Length == 2;
            if (is_dimension) {
                string resolution = trimmed.Split(new string[]
                {
                    " "
                }, StringSplitOptions.None)[0];
                bool first_res = !this._source_res_set;
                if (first_res) {
                    this.SourceResolution = resolution;
                    this._source_res_set = true;
                    result = true;
                } else {
                    this.DecodedResolution = resolution;
                    result = true;
                }
            }
            bool result2 = result;
            return result2;
        }
        /// <summary>
        /// From "frame= 100 fps= 25 q=2.0" this yields "25".
        /// </summary>
        private void _ParseFPS(string line) {
            string text = string.Empty;
            bool found = this._ParseLine(line, "fps=", "q=", out text);
            if (found) {
                this.FFMPEG_FPS = text;
            }
        }
        /// <summary>
        /// From "dup=3 drop=0" this yields "3"; with "dup= 3" the next space is right after the
        /// marker, nothing lies between, and nothing is set.
        /// </summary>
        private void _ParseDuplicateFrames(string line) {
            string text = string.Empty;
            bool found = this._ParseLine(line, "dup=", " ", out text);
            if (found) {
                this.DuplicatedFrames = text;
            }
        }
        /// <summary>
        /// From "bitrate=1024.5kbits/s" this yields "1024.5".
        /// </summary>
        private void _ParseBitrate(string line) {
            string text = string.Empty;
            bool found = this._ParseLine(line, "bitrate=", "kbit", out text);
            if (found) {
                this.Bitrate = text;
            }
        }
        /// <summary>
        /// With no end marker, everything up to the end of the line is taken, so "drop=2" yields
        /// "2".
        /// </summary>
        private void _ParseFramesDropped(string line) {
            string text = string.Empty;
            bool found = this._ParseLine(line, "drop=", string.Empty, out text);
            if (found) {
                this.FramesDropped = text;
            }
        }
        /// <summary>
        /// The end marker is searched only after the start marker. If it is missing, IndexOf gives
        /// -1, which is not past start_index, so the result is false; a blank end marker takes the
        /// rest of the line, and any exception also gives false.
        /// </summary>
        private bool _ParseLine(string line, string marker, string end_marker, out string text) {
            text = string.Empty;
            bool result = false;
            string marker_text = marker;
            try {
                bool contains_marker = line.Contains(marker_text);
                if (contains_marker) {
                    int start_index = line.IndexOf(marker_text) + marker_text.Length;
                    int stop_index = -1;
                    bool has_end_marker = !string.IsNullOrEmpty(end_marker);
                    if (has_end_marker) {
                        stop_index = line.IndexOf(end_marker, start_index);
                    } else {
                        stop_index = line.Length;
                    }
                    bool has_text = stop_index > start_index;
                    if (has_text) {
                        text = line.Substring(start_index, stop_index - start_index).Trim();
                        result = true;
                    }
                }
            } catch (Exception) {
            }
            bool result2 = result;
            return result2;
        }
        /// <summary>
        /// From "time=00:00:04.00 bitrate=" this yields "00:00:04.00".
        /// </summary>
        private void _ParseTimeConnected(string line) {
            string text = string.Empty;
            bool found = this._ParseLine(line, "time=", "bitrate=", out text);
            if (found) {
                this.ElapsedTime = text;
            }
        }
        /// <summary>
        /// Reads the device's audio-recording flag first, because it decides whether to pause
        /// between quit requests.
        /// </summary>
        public override void Stop() {
            bool audio_recording = false;
            bool has_device = base.Device != null;
            if (has_device) {
                audio_recording = base.Device.Properties.Get<bool>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.AUDIO_RECORDINGON, false);
            }
            try {
                this._WriteToLog(LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "StreamCapture::Stop() Called");
                {
                    // A process is shut down only while the base timer exists; otherwise only the
                    // base stop runs.
                    bool running = base.IsRunning();
                    if (running) {
                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "Terminating FFMPEG process");
                        int retries = 0;
                        // FFMPEG quits on a q typed on its input; a short pause gives it time to
                        // exit before the check.
                        this._nprocess.StandardInput.WriteLine("q\n");
                        Thread.Sleep(50);
                        // Resends q up to five times, pausing 500 ms between sends only while
                        // audio is recording, so without audio the retries follow at once.
                        while (!this._nprocess.HasExited && retries < 5) {
                            this._WriteToLog(LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "FFMPEG process, still running sending q command , retry #" + (retries + 1).ToString());
                            retries++;
                            this._nprocess.StandardInput.WriteLine("q\n");
                            bool wait = audio_recording;
                            if (wait) {
                                Thread.Sleep(500);
                            }
                        }
                        // Kill is used only after all five retries; a process that exits within
                        // them is just closed.
                        bool still_running = retries >= 5;
                        if (still_running) {
                            this._WriteToLog(LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "FFMPEG process, still running sending kill");
                            this._nprocess.Kill();
                        }
                        this._nprocess.Close();
                    } else {
                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, this.CaptureEngineKey.ToString(), "Engine was not running.");
                    }
                }
            } catch {
            }
            // Any exception in the shutdown above is swallowed, so the base stop always runs,
            // queues the disconnect notice and disables the timer.
            base.Stop();
        }
    }
}
