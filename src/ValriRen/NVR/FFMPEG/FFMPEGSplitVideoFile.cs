/*
 * Copies a frame range out of an existing video file into a new file by running ffmpeg once with a
 * trim filter. BeginSplit validates the paths, marks the instance busy, builds the command from
 * FFMPEGParameters and starts ffmpeg with only its error stream redirected. A separate thread
 * reads that stream line by line, and each line that parses as a frame count raises BuildProgress.
 * When the stream ends, that thread closes the process handle, clears the busy flag and raises
 * BuildComplete with a success verdict. One instance runs one split at a time, and a second
 * BeginSplit while busy is rejected.
 */
using NAudio.Wave;
using ValriRen.Utilities.Math;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace ValriRen.NVR.FFMPEG
{
    public class FFMPEGSplitVideoFile:LoggingBase
    {
        #region Public Properties

        
        /// <summary>
        /// Both path properties read and write through the current FFMPEGParameters object, so
        /// assigning a new FFMPEGParams afterwards discards paths set earlier.
        /// </summary>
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
                
        public string VideoInputFile
        {
            //Source location of the input video file.
            get
            {
                return FFMPEGParameters.InputSource;
            }
            set
            {
                FFMPEGParameters.InputSource = value;
            }

        }
               
       
                       
        /// <summary>
        /// Start Frame  . 0 is first frame.
        /// </summary>
        public int StartFrame { get; set; }
        /// <summary>
        /// End Frame. Set to 0 (default) to  for the last frame.
        /// </summary>
        public int EndFrame { get; set; }

        /// <summary>
        /// Required for progress report, as progress report only shows in % of frame count.
        /// </summary>
        public int KnownTotalFramesofInputSource { get; set; }


        public string ErrorMessage { get; set; }
        public string OutputLog { get; set; }
        #endregion
        #region Private Fields
        /// <summary>
        /// Caps how many stderr lines are logged per run. The count is reset in BeginSplit, and
        /// because the check is &lt;=, up to 201 lines are written.
        /// </summary>
        private int MAX_CONSOLE_OUTPUT_LOG_LINES = 200;
        private int _console_output_line_count = 0;
        /// <summary>
        /// Made true on start and false in functions that mark end. 
        /// </summary>
        private bool _this_instance_busy = false;
        #endregion

        #region Events
        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildProgress;
        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildComplete;
        #endregion      

        #region Public Methods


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


        /// <summary>
        /// ffmpeg process of the current run. It is created in _BeginSplit and closed by the reader
        /// thread once stderr ends.
        /// </summary>
        private Process _nprocess01 = null;
        #endregion
        #region Constructor
        public FFMPEGSplitVideoFile()
        {
            // Defaults: no audio in the output (-an), and mpeg4 both for the output encoder and,
            // as an input option, for decoding the source.
            FFMPEGParameters = new FFMPEGParams();
            FFMPEGParameters.OutputModifier["an"] = String.Empty;
             FFMPEGParameters.OutputModifier["vcodec"]= "mpeg4";
            FFMPEGParameters.InputModifier["vcodec"] = "mpeg4";
            KnownTotalFramesofInputSource = 0;
        }
        #endregion

        #region public  Methods

        /// <summary>
        /// returns false for error.
        /// </summary>
        public bool BeginSplit(out string requstid)
        {
            // These resets run before the busy check, so they also apply when the call is
            // rejected.
            _console_output_line_count = 0;
            requstid = string.Empty;
            ErrorMessage = string.Empty;
            OutputLog = string.Empty;
            bool result = false;
            // After a successful start the busy flag stays set and is cleared only by the reader
            // thread when ffmpeg's error stream ends. Every failure path here clears it at once.
            if (_this_instance_busy == false)
            {
                _this_instance_busy = true;
                result = _Validate();
                if (result)
                {
                    // The request ID is the first eight characters of a new GUID string. It is
                    // carried in every progress and completion event of this run.
                    _request_id = Guid.NewGuid().ToString().Substring(0, 8);
                    requstid = _request_id;
                    result = _BeginSplit();
                    if (!result)
                    {
                        _this_instance_busy = false;
                    }
                }
                else
                {
                    _this_instance_busy = false;
                    // Appended, so the specific reason set by _Validate stays in front.
                    ErrorMessage += " Validation failed.";
                }
            }
            else
            {
                ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";
            }

            _WriteToLog(LogActivityType.DebugData, "BeginSplit",string.IsNullOrEmpty( ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage );
            return result;
        }
        /// <summary>
        /// Returns true only when an output path is set, the input file exists and any existing
        /// output file could be deleted. With no output path, the input is not checked.
        /// </summary>
        private bool _Validate()
        {
            bool result = false;
            if (!String.IsNullOrEmpty(VideoOutputFile))
            {
               
                    result = System.IO.File.Exists(VideoInputFile);
                if (result)
                {
                    if (System.IO.File.Exists(VideoOutputFile))
                    {
                        try
                        {
                            // An existing output is deleted beforehand so the run starts with no
                            // file at that path. If deletion throws, validation fails.
                            System.IO.File.Delete(VideoOutputFile);
                        }
                        catch (Exception)
                        {
                            ErrorMessage = "Output file already exists, failed to delete";
                            result = false;
                        }
                    }
                }
            }
            else
            {
                ErrorMessage = "No video output filename specified";

            }
            return result;

        }

        private bool _BeginSplit()
        {
            bool result = false;           
            _WriteToLog(LogActivityType.DebugData, "_BeginSplit", "Starting");
            FFMPEGResource _ffmpeg = new FFMPEGResource();
            string ffmpegexe = string.Empty;
            // ExtractFFMPEG supplies the executable path. If it returns false, no process is
            // created.
            result = _ffmpeg.ExtractFFMPEG(out ffmpegexe);
            if (result)
            {
                try
                {
                    _nprocess01 = new Process();
                    _nprocess01.StartInfo.FileName = (ffmpegexe);

                    // The trim filter is rebuilt on every start from StartFrame and EndFrame and
                    // replaces any existing "vf" entry. ffmpeg's end_frame is the first frame
                    // dropped, hence EndFrame+1: StartFrame 10 and EndFrame 20 give
                    // trim=start_frame=10:end_frame=21, keeping frames 10 through 20. EndFrame 0
                    // omits end_frame, so trimming runs to the end of the input.
                    FFMPEGParameters.OutputModifier["vf"] = "trim=start_frame=" + this.StartFrame .ToString () + ( EndFrame != 0 ? ":end_frame=" + (EndFrame+1 ).ToString () :  String.Empty);
                    _nprocess01.StartInfo.Arguments = FFMPEGParameters.GetCommandLine();
                    _WriteToLog(LogActivityType.DebugData, "ffmpeg command : " + _nprocess01.StartInfo.Arguments);
                    _nprocess01.EnableRaisingEvents = false;
                    _nprocess01.StartInfo.UseShellExecute = false;
                    _nprocess01.StartInfo.CreateNoWindow = true;
                 
                    // Only stderr is redirected, because that is where ffmpeg writes its progress
                    // lines.
                    _nprocess01.StartInfo.RedirectStandardError = true;
                    
                    result = _nprocess01.Start();
                    if (result)
                    {
                        StreamReader _stdoutput = _nprocess01.StandardError;
                        // Reading happens on a dedicated thread so BeginSplit returns at once. The
                        // end of the run is reported only through BuildComplete.
                        Thread thrd = new Thread(_FFMPEGSSplitOutputReader);
                        thrd.Start(_stdoutput);

                    }
                    else
                    {                      
                        ErrorMessage = ("Failed to start ffmpeg.exe process");
                    }

                }
                catch (Exception ex)
                {
                    ErrorMessage = (ex.Message);
                    result = false;
                }
            }
            else
            {
                ErrorMessage = ("Failed to create ffmpeg.exe instance.");
            }
            _WriteToLog(LogActivityType.DebugData, "_BeginSplit", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);
            return result;
        }



        #endregion
        #region Private methods
        /// <summary>
        /// True from a successful BeginSplit until the reader thread sees the end of ffmpeg's error
        /// stream.
        /// </summary>
        public bool IsBuilding()
        {
            bool result = _this_instance_busy;
            return result;
        }

        
        /// <summary>
        /// Runs on its own thread until ffmpeg closes stderr. LAST_FRAME_COUNT keeps the most
        /// recent frame number parsed from a progress line and drives both the progress events and
        /// the final verdict.
        /// </summary>
        private void _FFMPEGSSplitOutputReader(object state)
        {
            string ErrorBucket = string.Empty;
            int LAST_FRAME_COUNT = 0;
            StreamReader reader = (StreamReader)state;

            string output_data_line;
            do
            {
                output_data_line = reader.ReadLine();
                if (_console_output_line_count <= this.MAX_CONSOLE_OUTPUT_LOG_LINES)
                {
                    _console_output_line_count++;
                    _WriteToLog(LogActivityType.DebugData, "_FFMPEGSSplitOutputReader", output_data_line);
                }

                // ErrorBucket holds the lines since the last frame line and is emptied once it
                // passes 200 characters.
                ErrorBucket += output_data_line + Environment.NewLine;

                int frame_number = 0;
                if (Utility.ParseFrameNumber(output_data_line, out frame_number))
                {
                    LAST_FRAME_COUNT = frame_number;
                    ErrorBucket = string.Empty;
                    _DoBuildProgress(frame_number);
                }

                if (ErrorBucket.Length > 200)
                {
                    ErrorBucket = string.Empty;
                }

            } while (!reader.EndOfStream);


            _nprocess01.Close();
            // The busy flag is cleared before BuildComplete is raised, so a handler may start
            // another split on this same instance.
            _this_instance_busy = false;
            //Indicates Build Complete.
            if (BuildComplete != null)
            {
                VideoBuilder.BuildProgressEventArgs evnt = new VideoBuilder.BuildProgressEventArgs();
                // Success requires at least as many frames as the requested range holds. Example:
                // StartFrame 10 and EndFrame 20 need 10 or more. With EndFrame 0,
                // KnownTotalFramesofInputSource 500 and StartFrame 100, 400 are needed. When the
                // known total and StartFrame are both 0, any count passes.
                evnt.Success = this.EndFrame > 0 ? LAST_FRAME_COUNT >= EndFrame - StartFrame : LAST_FRAME_COUNT >= KnownTotalFramesofInputSource - StartFrame;
                evnt.PercentDone = 100;
                // ErrorMessage is set from the verdict only when a BuildComplete handler exists.
                // With no handler, it is left as it was.
                ErrorMessage = evnt.Success ? string.Empty : "Error segmenting video, frames needed : " + (this.EndFrame > 0 ? (EndFrame - StartFrame).ToString() : (KnownTotalFramesofInputSource - StartFrame).ToString()) + ", frames copied : " + LAST_FRAME_COUNT.ToString();
                evnt.RequestID = _request_id;

                if ( string.IsNullOrEmpty (ErrorMessage))
                {
                    _WriteToLog(LogActivityType.DebugData, "_FFMPEGSSplitOutputReader", "Completed Successfully");
                }
                else
                {
                    _WriteToLog(LogActivityType.DebugData, "_FFMPEGSSplitOutputReader", ErrorMessage );
                }
                BuildComplete(this, evnt);
            }

        }

        /// <summary>
        /// Raised once per parsed frame line. PercentDone compares the frame number with the same
        /// frames-needed figure the final verdict uses, through Percentage.CalculatePercentage.
        /// Each progress event also clears ErrorMessage.
        /// </summary>
        private void _DoBuildProgress(int frame)
        {
            if (BuildProgress != null)
            {
                VideoBuilder.BuildProgressEventArgs evnt = new VideoBuilder.BuildProgressEventArgs();
                evnt.Success = true;
                int frames_needed = this.EndFrame > 0 ? EndFrame - StartFrame : KnownTotalFramesofInputSource - StartFrame;

                evnt.PercentDone = Percentage.CalculatePercentage(frames_needed, frame);
                ErrorMessage = string.Empty;
                evnt.RequestID = _request_id;
                BuildProgress(this, evnt);

            }

        }

        #endregion




    }
}
