/*
 * Adds a subtitle track to a video by running ffmpeg in a child process, copying the video and
 * audio streams and converting the subtitles to mov_text. BeginEmbed refuses the call while a job
 * runs, checks the files through _Validate, then _BeginEmbed extracts the ffmpeg executable,
 * builds the command line and starts the process with standard error redirected. A separate
 * thread, _EmbedOutputReader, reads that error stream, turns each "frame=" line into a
 * BuildProgress event, and when the stream ends it closes the process, clears the busy flag and
 * raises BuildComplete. Each instance runs one request at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using ValriRen.Utilities;
using ValriRen.NVR.Logging;


namespace ValriRen.NVR.FFMPEG
{
    public class FFMPEGEmbedSubtitleFile : LoggingBase
    {
        /// <summary>
        /// The path is stored in FFMPEGParameters, not here, so replacing FFMPEGParameters also
        /// replaces the output path.
        /// </summary>
        public string VideoOutputFile
        {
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
        /// Forwards to FFMPEGParameters.InputSource; _Validate requires this file to exist.
        /// </summary>
        public string VideoInputFile
        {
            get
            {
                return FFMPEGParameters.InputSource;
            }
            set
            {
                FFMPEGParameters.InputSource = value;
            }
        }
        public string SubTitleFilename { get; set; }    
        /// <summary>
        /// At completion the last frame number ffmpeg reported is compared with this value to
        /// decide success; it is also the total for progress percentages.
        /// </summary>
        public int KnownTotalFramesofInputSource  { get; set; }
        /// <summary>
        /// Cleared by BeginEmbed, then set by a failed check, a failed start, or at completion; the
        /// reader thread also writes it.
        /// </summary>
        public string ErrorMessage { get; set; }        
        public string OutputLog { get; set; }

        public FFMPEGParams FFMPEGParameters { get; set; }

        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildProgress;
        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildComplete;

        /// <summary>
        /// The reader logs while the count is &lt;= 200, so up to 201 lines reach the log per run.
        /// </summary>
        private int MAX_CONSOLE_OUTPUT_LOG_LINES                        = 200;
        private int _console_output_line_count                          = 0;
        /// <summary>
        /// Set when BeginEmbed accepts a request; cleared on a failed check or start, or by the
        /// reader thread once ffmpeg's output ends.
        /// </summary>
        private bool _this_instance_busy                                = false;
        /// <summary>
        /// First 8 characters of a new GUID, returned to the caller and copied into every event's
        /// RequestID so handlers can match events to a request.
        /// </summary>
        private string _request_id                                      = string.Empty;
        private Process _nprocess01                                     = null;


        public FFMPEGEmbedSubtitleFile()
        {
            FFMPEGParameters = new FFMPEGParams();
            // Stream copy keeps video and audio without re-encoding; mov_text converts the
            // subtitle stream to the text format MP4 containers carry.
            FFMPEGParameters.OutputModifier["c:v"] = "copy";
            FFMPEGParameters.OutputModifier["c:a"] = "copy";
            FFMPEGParameters.OutputModifier["c:s"] = "mov_text";
        }


        /// <summary>
        /// Returns true only when the checks pass and ffmpeg has started; the result of the job
        /// arrives later through BuildComplete on the reader thread. requstid stays empty on any
        /// failure.
        /// </summary>
        public bool BeginEmbed(out string requstid)
        {
            _console_output_line_count = 0;

            requstid = string.Empty;
            ErrorMessage = string.Empty;
            OutputLog = string.Empty;

            bool success = false;

            if (!_this_instance_busy)
            {
                // Set before validation so a second call meanwhile is refused. Cleared again if
                // validation or start fails.
                _this_instance_busy = true;

                success = _Validate();

                if (success)
                {
                    _request_id = Guid.NewGuid().ToString().Substring(0,8);
                    requstid = _request_id;
                    success = _BeginEmbed();
                    if (!success)
                    {
                        _this_instance_busy = false;
                    }
                }
                else
                {
                    _this_instance_busy = false;

                    // Appended, so the specific reason from _Validate stays in front, e.g.
                    // "Subtitle file not found Videbuilder, Validation failed."
                    ErrorMessage += " Videbuilder, Validation failed.";
                }
            }
            else
            {
                ErrorMessage = "Cannot process request, this instance is busy. Create a seperate instance for each request";
            }
            _WriteToLog(LogActivityType.DebugData, "BeginJoin", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);


            return success;
        }

        /// <summary>
        /// Checks in order: output name set, input video exists, subtitle file exists, and then
        /// removes any existing output file. The first failing check sets ErrorMessage.
        /// </summary>
        private bool _Validate()
        {
            bool isvalid = false;

            if (!string.IsNullOrEmpty(VideoOutputFile))
            {
                isvalid = System.IO.File.Exists(VideoInputFile);           

                if (isvalid)
                {
                   isvalid = System.IO.File.Exists(SubTitleFilename);
                }
                else
                {
                    ErrorMessage = "Input video file not found";
                }        
                     
                if(isvalid)
                {
                    // The existing output is deleted during the check itself, so it is gone even
                    // if ffmpeg then fails to start.
                    if (System.IO.File.Exists(VideoOutputFile))
                    {
                        try
                        {
                            System.IO.File.Delete(VideoOutputFile);
                        }
                        catch(Exception ex)
                        {
                            ErrorMessage = "Output file already exists, failed to delete";
                            isvalid = false;
                        }
                    }
                }
                else
                {
                    ErrorMessage = "Subtitle file not found";
                }
            }
            else
            {
                ErrorMessage = "No video output filename specified";
            }

            return isvalid;
        }

        /// <summary>
        /// Returns once the process has started and does not wait for it to exit; the reader thread
        /// takes over from there.
        /// </summary>
        private bool _BeginEmbed()
        {
            bool success = false;

            _WriteToLog(LogActivityType.DebugData, "_BeginEmbed", "Starting");

            // extract ffmpeg to local

            string ffmpeg_fn = string.Empty;

            FFMPEGResource ffres = new FFMPEGResource();

            success = ffres.ExtractFFMPEG(out ffmpeg_fn);

           // start ffmpeg

            if (success)
            {
                try
                {
                    _nprocess01 = new Process();

                    _nprocess01.StartInfo.FileName = ffmpeg_fn;               
                    // The quoted subtitle path comes ahead of the text GetCommandLine returns,
                    // with no space added between them, so that text has to begin with a
                    // separator.
                    _nprocess01.StartInfo.Arguments = "-i \"" + SubTitleFilename + "\"" + FFMPEGParameters.GetCommandLine();

                    System.Diagnostics.Debug.WriteLine("ffmpeg command : " + _nprocess01.StartInfo.Arguments);
                    _WriteToLog(LogActivityType.DebugData, "ffmpeg command : " + _nprocess01.StartInfo.Arguments);

                    _nprocess01.EnableRaisingEvents = false;
                    // Redirecting a process stream in .NET requires UseShellExecute to be false.
                    _nprocess01.StartInfo.UseShellExecute = false;
                    _nprocess01.StartInfo.CreateNoWindow = true;
                    _nprocess01.StartInfo.RedirectStandardError = true;                                          // note this param (getting ffmpeg output via error pipe)
 
                    success = _nprocess01.Start();

                    if (success)
                    {
                        // ffmpeg writes its progress to standard error; the pipe is drained on its
                        // own thread so ffmpeg does not block on a full buffer. A new Thread is a
                        // foreground thread by default, so it keeps the application alive until
                        // the stream ends.
                        StreamReader error_output = _nprocess01.StandardError;

                        Thread thread02 = new Thread(new ParameterizedThreadStart(_EmbedOutputReader));
                        thread02.Start(error_output);
                    }
                    else
                    {
                        ErrorMessage = "Failed to start ffmpeg.exe process";
                    }
                }
                catch (Exception ex)
                {
                    ErrorMessage = ex.Message;
                    success = false;
                }
            }
            else
            {
                ErrorMessage = "Failed to create ffmpeg.exe instance.";
            }

            _WriteToLog(LogActivityType.DebugData, "_BeginEmbed", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);

            return success;

        }

        /// <summary>
        /// True from the moment BeginEmbed accepts a request until the reader thread has finished.
        /// </summary>
        public bool IsBuilding()
        {
            bool isbusy = _this_instance_busy;

            return isbusy;
        }

        /// <summary>
        /// Runs on the thread started by _BeginEmbed with ffmpeg's standard error stream as its
        /// state, and is the only code that ends a started job.
        /// </summary>
        private void _EmbedOutputReader(object state)
        {
            string full_output = string.Empty;
            int frame = 0;

	        StreamReader textstream = (StreamReader)state;

	        do 
	        {                
		        string line = textstream.ReadLine();

                if (_console_output_line_count <= MAX_CONSOLE_OUTPUT_LOG_LINES)            // limit the number of console output lines written to the log
                {
                    _console_output_line_count++;

                    _WriteToLog(LogActivityType.DebugData, "_EmbedOutputReader", line);
                }

                // Holds the text since the last frame line; it is cleared on each frame line and
                // once it passes 200 characters, so it stays small.
                full_output += line + Environment.NewLine;
                int found_frame = 0;
                // For "frame=  660 fps=134 ..." the text between the first '=' and the next 'f' is
                // "  660 ", which trims to 660.
                if(Utility.ParseFrameNumber(line, out found_frame))
                {
		            frame = found_frame;

                    full_output = string.Empty;
                    _DoBuildProgress(found_frame);
                }
                
                if(full_output.Length > 200)      // lets not use this memory for now
                {
                    full_output = string.Empty;
                }

		        // Checked after the line is handled, so the final line is still parsed; the loop
		        // ends when ffmpeg closes its error stream, which normally happens when it exits.
		        if(textstream.EndOfStream)      
		        {
                    break;		
		        }

	        }while (true);

            _nprocess01.Close();

            // Cleared before BuildComplete is raised, so a handler may start a new request on this
            // same instance.
            _this_instance_busy = false;

            if (BuildComplete != null)
            {
                VideoBuilder.BuildProgressEventArgs e = new VideoBuilder.BuildProgressEventArgs();

                // With 1500 frames expected, a last frame of 1500 succeeds and 1490 fails. With
                // the default of 0, any run succeeds, even one that reported no frames.
                e.Success = frame >= KnownTotalFramesofInputSource; 
                e.PercentDone = 100;
                ErrorMessage = e.Success ? string.Empty : "Error embedding subtitles, frames expected : " + KnownTotalFramesofInputSource + ", frames done : " + frame.ToString();
                e.RequestID = _request_id;

                _WriteToLog(LogActivityType.DebugData, "_EmbedOutputReader", e.Success ? "Completed Successfully" : "Failed" );
                BuildComplete(this, e);
            }         
        }

        /// <summary>
        /// Raised on the reader thread, so handlers that touch UI objects must marshal to the UI
        /// thread.
        /// </summary>
        private void _DoBuildProgress(int frame)
        {
            if (BuildProgress != null)
            {               
                VideoBuilder.BuildProgressEventArgs e = new VideoBuilder.BuildProgressEventArgs();

                e.Success = true; 
                e.PercentDone = ValriRen.Utilities.Math.Percentage.CalculatePercentage(KnownTotalFramesofInputSource,frame);
                ErrorMessage = string.Empty;           
                e.RequestID = _request_id;                                                            

                BuildProgress(this, e);
            }
        }
    }
    
}
