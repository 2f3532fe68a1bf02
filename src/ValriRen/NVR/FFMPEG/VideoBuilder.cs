/*
 * Encodes a video file from a sequence of images written into ffmpeg's standard input as an MJPEG
 * image pipe. OutputSize, FrameRate and Codec are views onto the FFMPEGParameters dictionaries, so
 * setting them edits the command line that BeginStreamBuild later builds. Calls go in this order:
 * BeginStreamBuild, then StreamBuildImagesAdd once per image, then StreamBuildComplete.
 * StreamBuildComplete closes the pipe and waits for the stderr reader thread to signal through an
 * AutoResetEvent. That thread compares the last frame number ffmpeg reported with the number of
 * images written and leaves the verdict in shared fields, and a busy flag limits each instance to
 * one build at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace ValriRen.NVR.FFMPEG
{
    public class VideoBuilder:LoggingBase
    {
        #region Public Properties
        public string VideoOutputFile
        {
            //Target location of the output video file.
            get
            {
                return FFMPEGParameters.OutputTarget;
            }
            set
            {
                FFMPEGParameters.OutputTarget = value;
            }
            
        }
        /// <summary>
        /// Only the width reaches ffmpeg, where -1 lets it derive the height from the aspect ratio;
        /// the height is used only in validation. The filter form is chosen from AllowUpscaling at
        /// the moment of setting, so a later change to AllowUpscaling has no effect until
        /// OutputSize is set again. With width 640 this gives scale=640:-1, or
        /// scale='min(iw,640)':-1 when upscaling is off.
        /// </summary>
        public Size OutputSize
        {
            // if AllowUpscaling, then scale to the given width, upscaling if necessary, else scale = min(iw,width):-1 (don't upscale)
            get
            {
                return _OutputSize;
            }
            set
            {
                _OutputSize = value;
                if (AllowUpscaling)
                {

                    FFMPEGParameters.OutputModifier["vf"] = "scale=" + value.Width.ToString() + ":-1";

                }
                else
                {
                    // Double quotes keep the single-quoted expression one argument both on Windows
                    // and where the command line is split like a shell (Mono).
                    FFMPEGParameters.OutputModifier["vf"] = "\"scale='min(iw," + value.Width.ToString() + ")':-1\"";
                }

            }
        }
        /// <summary>
        /// Stored as the input option -r, the rate at which the piped images are read. The getter
        /// returns 0 when the option is absent or not an integer. The setter ignores values of 0 or
        /// less, so the previous rate stays. Validation accepts 1 to 30.
        /// </summary>
        public int FrameRate
        {
            get
            {
                int fr = 0;
                if (FFMPEGParameters.InputModifier.ContainsKey("r"))
                {
                    Int32.TryParse(FFMPEGParameters.InputModifier["r"], out fr);
                }
                return fr;
            }
            set
            {
                if (value > 0)
                {
                    FFMPEGParameters.InputModifier["r"] = value.ToString();
                }
            }
        }
        /// <summary>
        /// Read from the output vcodec option: only libx264 maps to H264, and any other value or an
        /// absent key reads as MPEG4. The setter writes mpeg4 first and overrides it for H264, so
        /// exactly one of the two codec names is stored.
        /// </summary>
        public VideoBuilderCodec Codec
        {
            get
            {
                VideoBuilderCodec result = VideoBuilderCodec.MPEG4;
                if (FFMPEGParameters.OutputModifier.ContainsKey("vcodec"))
                {
                    if (FFMPEGParameters.OutputModifier["vcodec"] == "libx264")
                    {
                        result = VideoBuilderCodec.H264;
                    }

                }

                return result;
            }
            set
            {
                FFMPEGParameters.OutputModifier["vcodec"] = "mpeg4";
                if ( value == VideoBuilderCodec.H264)
                {
                    FFMPEGParameters.OutputModifier["vcodec"] = "libx264";
                }
            }
        }
        public string ErrorMessage { get; set; }
        public string OutputLog { get; set; }
        /// <summary>
        /// Takes effect only if set before OutputSize, because the scale filter is written by
        /// OutputSize's setter.
        /// </summary>
        public bool AllowUpscaling { get; set; }

        #endregion
        #region Private Fields
        /// <summary>
        /// Up to 31 stderr lines are logged per build because the check is &lt;=. The counter
        /// resets in BeginStreamBuild.
        /// </summary>
        private int MAX_CONSOLE_OUTPUT_LOG_LINES = 30;
        private int _console_output_line_count = 0;
        /// <summary>
        /// Made true on start and false in functions that mark end. 
        /// </summary>
        private bool _this_instance_busy = false;
        #endregion
        /// <summary>
        /// Handler signature for BuildComplete, using the nested BuildProgressEventArgs.
        /// </summary>
        public delegate void BuildProgressDelegate(object sender, BuildProgressEventArgs e);
        public event BuildProgressDelegate BuildComplete;
        #region Public Methods
    
        public enum VideoBuilderCodec
        {
            MPEG4 = 0,
            H264 = 1
        }
        /// <summary>
        /// Used for frame by frame analysis. Allows accessed to the ffmpeg options - input and output modifiers.
        /// </summary>
        public FFMPEGParams FFMPEGParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Used internally to track instances
        /// </summary>
        private string _request_id = string.Empty;
        #endregion
        #region Private Fields
        private Size _OutputSize = new Size(320, 240);
        #endregion
        #region Constructor
        public VideoBuilder()
        {
             // FFMPEGParameters has to exist before the property setters below run, because each
             // of them writes into its dictionaries. AllowUpscaling is set false before
             // OutputSize, so the default filter is the non-upscaling form.
             FFMPEGParameters = new FFMPEGParams();
            AllowUpscaling = false;
            this.VideoOutputFile = String.Empty;
            this.OutputSize = new Size(320, 240);
            this.FrameRate = 10;
            this.Codec = VideoBuilderCodec.MPEG4;
            FFMPEGParameters.InputSource = "pipe:";

            // Input is read from standard input as concatenated JPEG images (image2pipe with the
            // mjpeg decoder). analyzeduration is in microseconds, so ffmpeg probes about one
            // second of input.
            FFMPEGParameters.InputModifier["f"] = "image2pipe";
            FFMPEGParameters.InputModifier["vcodec"] = "mjpeg";
            FFMPEGParameters.InputModifier["analyzeduration"] = "1000000";
            // Output defaults: one encoding thread and no audio track.
            FFMPEGParameters.OutputModifier["threads"] = "1";

            FFMPEGParameters.OutputModifier["an"] = String.Empty;
            FFMPEGParameters.OutputModifier["q:v"] = "1";// 1 to 31 on some codecs  1 meaning best quality
        }
        #endregion

        #region public  Methods
        /// <summary>
        /// Builds video from PIPE:0 , supply all images , get frames incremented in bytes written, and call StreamBuildComplete() when all images are complete
        /// </summary>
        public bool BeginStreamBuild( out string requstid)
        {
            _console_output_line_count = 0;
            requstid = string.Empty;
            ErrorMessage = string.Empty;
            OutputLog = string.Empty;
            bool result = false;

            // After a successful start the busy flag stays set until StreamBuildComplete. Failures
            // here clear it immediately.
            if (_this_instance_busy == false)
            {
                _this_instance_busy = true;
                result = _ValidateForStream();
                if (result)
                {
                    _request_id = Guid.NewGuid().ToString().Substring(0, 8);
                    requstid = _request_id;
                    result = _BeginStreamBuild();
                    if (!result)
                    {
                        _this_instance_busy = false;
                    }
                }
                else
                {
                    _this_instance_busy = false;
                    // Appended after the specific reason set by _ValidateForStream.
                    ErrorMessage += " Videbuilder, Validation failed.";
                }
            }
            else
            {
                ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";
            }
            return result;
          
           
        }
        /// <summary>
        /// Returns true only with an output path set, no file left at that path, width and height
        /// each under 9000, and a frame rate from 1 to 30. If an existing output cannot be deleted,
        /// the exists check that follows fails and the delete error message is kept.
        /// </summary>
        private bool _ValidateForStream()
        {
            bool result = false;
            if (!String.IsNullOrEmpty(VideoOutputFile))
            {
                if (System.IO.File.Exists(VideoOutputFile))
                {
                    try
                    {
                        System.IO.File.Delete(VideoOutputFile);
                    }
                    catch (Exception)
                    {
                        ErrorMessage = "Output file already exists, failed to delete";
                    }
                }
                if (!System.IO.File.Exists(VideoOutputFile))
                {

                    if (OutputSize.Width < 9000 && OutputSize.Height < 9000)
                    {

                        if (FrameRate > 0 && FrameRate < 31)
                        {
                            result = true;
                            ErrorMessage = string.Empty;
                        }
                        else
                        {
                            ErrorMessage = "Invalid frame rate , " + FrameRate.ToString();
                        }
                    }
                    else
                    {
                        ErrorMessage = "Invalid output size, " + OutputSize.ToString();
                    }
                }

            }
            else
            {
                ErrorMessage = "No video output filename specified";

            }
            return result;

        }

        private bool _BeginStreamBuild()
        {
            bool result = false;
            FFMPEGResource _ffmpeg = new FFMPEGResource();
            string ffmpegexe = string.Empty;
            result = _ffmpeg.ExtractFFMPEG(out ffmpegexe);
            if (result)
            {
                try
                {
                    // A new, unsignaled event for each build. The reader thread sets it once
                    // ffmpeg's stderr ends, and StreamBuildComplete waits on it.
                    _auto_reset_error = new AutoResetEvent(false);
                    _nprocess01 = new Process();
                    _nprocess01.StartInfo.FileName = (ffmpegexe);

                    // threads is forced back to 1 on every start, overriding any value a caller
                    // put in OutputModifier.
                    FFMPEGParameters.OutputModifier["threads"] = "1";

                    _nprocess01.StartInfo.Arguments = FFMPEGParameters.GetCommandLine();
                    _WriteToLog(LogActivityType.DebugData, "ffmpeg command : " + _nprocess01.StartInfo.Arguments);
                    _nprocess01.EnableRaisingEvents = false;
                    _nprocess01.StartInfo.UseShellExecute = false;
                    _nprocess01.StartInfo.CreateNoWindow = true;
                    // stdin carries the image data and stderr the progress lines; stdout is not
                    // redirected.
                    _nprocess01.StartInfo.RedirectStandardInput = true;
                    _nprocess01.StartInfo.RedirectStandardError = true;
                    result = _nprocess01.Start();
                    if (result)
                    {
                        StreamReader _stdoutput = _nprocess01.StandardError;
                        // Images are written to the raw base stream through a BinaryWriter rather
                        // than the text writer, so the JPEG bytes pass through unchanged.
                        _bw = new BinaryWriter(_nprocess01.StandardInput.BaseStream);
                        Thread thrd = new Thread(_StreamBuildOutputReader);
                        thrd.Start(_stdoutput);
                        // The piped-frame counter restarts for the new build. The reader thread
                        // compares the encoded count against it at the end.
                        this._auto_reset_data_framecount = 0;
                    }
                    else
                    {
                        ErrorMessage = ("Failed to start ffmpeg.exe process");
                    }
                    if (result)
                    {
                        // The encoder runs at below-normal priority, which is set once the process
                        // exists.
                        _nprocess01.PriorityClass = ProcessPriorityClass.BelowNormal;

                    }


                }
                catch (Exception ex)
                {
                    ErrorMessage = (ex.Message);
                    result = false;
                    // If the exception came after Start, stop ffmpeg rather than leave it running.
                    try
                    {
                        // If the exception came before Start, Kill throws, and the empty catch
                        // absorbs that.
                        _nprocess01.Kill();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                ErrorMessage = ("Failed to create ffmpeg.exe instance.");
            }
            return result;
        }

        private AutoResetEvent _auto_reset_error;
        private BinaryWriter _bw;
        private string _auto_reset_data_string;


        /// <summary>
        /// Writes one complete image per call and flushes, so ffmpeg receives it at once, and
        /// counts only successful writes. Before a successful BeginStreamBuild the writer is null,
        /// so the write throws and the call returns false. frame_count returns the running total of
        /// images piped in this build, also when the call fails.
        /// </summary>
        public bool StreamBuildImagesAdd(byte[] image_data, out int frame_count)
        {
            bool result = false;
            try
            {
                _bw.Write(image_data);
                _bw.Flush();
                result = true;
                _auto_reset_data_framecount++;


            }
            catch (Exception ex)
            {
                result = false;
                _WriteToLog(LogActivityType.Error, "StreamBuildImagesAdd", ex.Message);
            }

            frame_count = _auto_reset_data_framecount;
            return result;
        }
        private int _auto_reset_data_framecount = 0;
        private bool _auto_reset_data_result = false;

        /// <summary>
        /// Ends the build. Closing the writer closes ffmpeg's stdin, which ends its input so it can
        /// finish the file and exit. That in turn ends stderr and lets the reader thread signal.
        /// Close on the Process only releases this object's resources; ffmpeg keeps running until
        /// it finishes.
        /// </summary>
        public bool StreamBuildComplete(out string message)
        {
            bool result = false;
            message = string.Empty;
            _WriteToLog(LogActivityType.DebugData, "StreamBuildComplete", "Closing Stream and FFMPEG process");
            if (_bw != null)
            {
                try
                {
                    _bw.Flush();
                    _bw.Close();
                }
                catch (Exception)
                {


                }
                _nprocess01.Close();
                // The wait is 10 s, or 30 s for H264. On timeout the result is false with a
                // timeout message; otherwise the result and message come from the reader thread's
                // verdict.
                int TimeOutPeriod_ms = 10000;
                if (Codec == VideoBuilderCodec.H264)
                {
                    TimeOutPeriod_ms = 30000;
                }
                result = _auto_reset_error.WaitOne(TimeOutPeriod_ms);
                if (!result)
                {
                    message = "StreamBuildComplete, Timeout";
                }
                else
                {
                    result = _auto_reset_data_result;
                    message = "StreamBuildComplete , " + this._auto_reset_data_string;
                }
                // After a successful start, the busy flag is cleared only here, and only when a
                // writer exists.
                _this_instance_busy = false;

            }
            else
            {
                message = "StreamBuildComplete, Binary Writer Null";
                _WriteToLog(LogActivityType.Error, "StreamBuildComplete", message);
            }

            return result;
        }
        #endregion
        #region Private methods
        public bool IsBuilding()
        {
            bool result = _this_instance_busy;
            return result;
        }

        /// <summary>
        /// Runs on its own thread until ffmpeg closes stderr, keeping the last frame number parsed
        /// from progress lines.
        /// </summary>
        private void _StreamBuildOutputReader(object state)
        {
            string ErrorBucket = string.Empty;
            int LAST_FRAME_COUNT = 0;
            StreamReader reader = (StreamReader)state;

            string output_data_line;
            do
            {
                output_data_line = reader.ReadLine();
                if (_console_output_line_count <= MAX_CONSOLE_OUTPUT_LOG_LINES)
                {
                    _console_output_line_count++;
                    _WriteToLog(LogActivityType.DebugData, "_StreamBuildOutputReader", output_data_line);
                }

                ErrorBucket += output_data_line + Environment.NewLine;

                int frame_number = 0;
                if (Utility.ParseFrameNumber(output_data_line, out frame_number))
                {
                    LAST_FRAME_COUNT = frame_number;
                    ErrorBucket = string.Empty;
                }

                // ErrorBucket keeps only the lines since the last frame line and is reset past 200
                // characters. When the stream ends, it is the tail that StreamBuildComplete
                // reports.
                if (ErrorBucket.Length > 200)
                {
                    ErrorBucket = string.Empty;
                }

            } while (!reader.EndOfStream);


            _auto_reset_data_string = ErrorBucket;

            _WriteToLog(LogActivityType.DebugData, "_StreamBuildOutputReader", "Frames piped : " + _auto_reset_data_framecount.ToString() + ", frames encoded : " + LAST_FRAME_COUNT.ToString());

            // A build succeeds when ffmpeg reports at least as many encoded frames as images were
            // written. Example: 50 images piped and a last progress line at frame 50 gives true.
            // Frame 48 gives false and the message Frames piped : 50, frames encoded : 48.
            if (LAST_FRAME_COUNT >= _auto_reset_data_framecount)
            {
                _auto_reset_data_result = true;
            }
            else
            {
                _auto_reset_data_result = false;
                _auto_reset_data_string = "Frames piped : " + _auto_reset_data_framecount.ToString() + ", frames encoded : " + LAST_FRAME_COUNT.ToString();
            }

            // Signalled last, after the verdict fields are written, so StreamBuildComplete reads
            // them only once they are set.
            _auto_reset_error.Set();
        }

        /// <summary>
        /// Raises BuildComplete with Success false and the current request ID. ErrorMessage is
        /// updated only when a handler is attached.
        /// </summary>
        private void _DoBuildProgressError(string error_message)
        {
            //Indicates Build Complete.
            if (BuildComplete != null)
            {
                BuildProgressEventArgs evnt = new BuildProgressEventArgs();
                evnt.Success = false;
                ErrorMessage = error_message;
                evnt.RequestID = _request_id;

                BuildComplete(this, evnt);
            }
        }
        private Process _nprocess01 = null;
        #endregion
        #region Build Progress Event
        /// <summary>
        /// Event data also used by FFMPEGSplitVideoFile: percent complete, a success flag and the
        /// request ID handed out by the Begin call.
        /// </summary>
        public class BuildProgressEventArgs : EventArgs
        {
            public int PercentDone { get; set; }
            public bool Success { get; set; }
            public string RequestID { get; set; }
        }
        #endregion
    }
}
