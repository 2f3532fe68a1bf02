/*
 * Joins two or more video files into one by running ffmpeg's concat demuxer with stream copy in a
 * child process. BeginJoin refuses the call while a job runs and checks the files through
 * _Validate. _BeginJoin then writes a temporary list naming each input, extracts ffmpeg, passes
 * the list as the input and starts the process with standard error redirected. _JoinOutputReader
 * reads that stream on its own thread, raises BuildProgress for each "frame=" line and, when the
 * stream ends, closes the process, clears the busy flag and raises BuildComplete. Each instance
 * runs one request at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.IO;
using ValriRen.Utilities;
using ValriRen.NVR.Logging;


namespace ValriRen.NVR.FFMPEG
{
    public class FFMPEGJoinVideoFiles : LoggingBase
    {
        /// <summary>
        /// The output path is stored in FFMPEGParameters.OutputTarget.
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
        /// The list order is the order of the clips in the joined file. The constructor creates the
        /// list empty.
        /// </summary>
        public List<string> InputVideoFiles { get; set; }

        /// <summary>
        /// Compared at completion with the last frame number ffmpeg reported for the joined output,
        /// so it should be the frame count of the whole result. It is also the total for progress
        /// percentages.
        /// </summary>
        public int KnownTotalFramesofInputSource { get; set; }
        public string ErrorMessage { get; set; }        
        public string OutputLog { get; set; }

        public FFMPEGParams FFMPEGParameters { get; set; }

        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildProgress;
        public event EventHandler<VideoBuilder.BuildProgressEventArgs> BuildComplete;

        /// <summary>
        /// Lines are logged while the count is &lt;= 200, so at most 201 lines per run.
        /// </summary>
        private int MAX_CONSOLE_OUTPUT_LOG_LINES                        = 200;
        private int _console_output_line_count                          = 0;
        /// <summary>
        /// Set by BeginJoin, cleared on a failed check or start, or by _JoinOutputReader when the
        /// output ends.
        /// </summary>
        private bool _this_instance_busy                                = false;
        /// <summary>
        /// Eight characters of a new GUID, handed to the caller and stamped on every event.
        /// </summary>
        private string _request_id                                      = string.Empty;
        private Process _nprocess01                                     = null;


        public FFMPEGJoinVideoFiles()
        {
            FFMPEGParameters = new FFMPEGParams();
            // "-f concat" makes the -i input a list of clips; "-safe 0" lets the list name them by
            // absolute path. "-c copy" joins them without re-encoding.
            FFMPEGParameters.InputModifier["f"] = "concat";
            FFMPEGParameters.InputModifier["safe"] = "0";
            FFMPEGParameters.OutputModifier["c"] = "copy";
            
            InputVideoFiles = new List<string>();
        }


        /// <summary>
        /// A true result only means ffmpeg started; whether the join worked is reported later by
        /// BuildComplete.
        /// </summary>
        public bool BeginJoin(out string requstid)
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
                    success = _BeginJoin();

                    if (!success)
                    {
                        _this_instance_busy = false;
                    }
                }
                else
                {
                    _this_instance_busy = false;

                    // Appended after any reason _Validate set, e.g. "No video output filename
                    // specified Validation failed."
                    ErrorMessage += " Validation failed.";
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
        /// Requires an output name and existing input files, then deletes any file already at the
        /// output path so ffmpeg writes to a free path.
        /// </summary>
        private bool _Validate()
        {
            bool isvalid = false;

            if (!string.IsNullOrEmpty(VideoOutputFile))
            {
                isvalid = InputVideoFiles.Count > 1;

                foreach (string filename in InputVideoFiles)
                {
                    isvalid = File.Exists(filename);

                    if (!isvalid)
                    {
                        break;
                    }
                }

                if(isvalid)
                {
                    if (File.Exists(VideoOutputFile))
                    {
                        try
                        {
                            File.Delete(VideoOutputFile);
                        }
                        catch(Exception ex)
                        {
                            ErrorMessage = "Output file already exists, failed to delete";
                            isvalid = false;
                        }
                    }
                }

            }
            else
            {
                ErrorMessage = "No video output filename specified";
            }

            return isvalid;
        }

        /// <summary>
        /// Builds the concat list in a new temp file, one "file '&lt;path&gt;'" line per input in
        /// list order. Each single quote in a path becomes '\'' (close the quote, an escaped quote,
        /// reopen), so C:\v\it's.mp4 is written as file 'C:\v\it'\''s.mp4'.
        /// </summary>
        private  string _CreateJoinFile()
        {
            string tmp_file = Path.GetTempFileName();

            ValriRen.Utilities.File.TextFile ftext = new ValriRen.Utilities.File.TextFile();
            string str_all = string.Empty;
            foreach(string input in InputVideoFiles)
            {
                str_all += "file '" + input.Replace("'", @"'\''") + "'" + Environment.NewLine;
            }
            
            // An empty return tells _BeginJoin that the list could not be written.
            if(!ftext.WriteAll(tmp_file,str_all))
            {
                tmp_file = string.Empty;
            }

            return tmp_file;
        }

        private bool _BeginJoin()
        {
            bool success = false;

            _WriteToLog(LogActivityType.DebugData, "_BeginJoin", "Starting");

            // The list is written first; if that fails, ffmpeg is never extracted and the same
            // failure message as for extraction is set.
            string join_filename = _CreateJoinFile();
            success = !string.IsNullOrEmpty(join_filename);

            string ffmpeg_fn = string.Empty;

            if (success)
            {
                FFMPEGResource ffres = new FFMPEGResource();
                success = ffres.ExtractFFMPEG(out ffmpeg_fn);
            }

            // start ffmpeg

            if (success)
            {
                try
                {
                    _nprocess01 = new Process();

                    _nprocess01.StartInfo.FileName = ffmpeg_fn;
                    // Set anew on every run, so a reused instance points at its newest list file.
                    FFMPEGParameters.InputModifier["i"] = "\"" + join_filename + "\"";
                    _nprocess01.StartInfo.Arguments = FFMPEGParameters.GetCommandLine();

                    System.Diagnostics.Debug.WriteLine("ffmpeg command : " + _nprocess01.StartInfo.Arguments);
                    _WriteToLog(LogActivityType.DebugData, "ffmpeg command : " + _nprocess01.StartInfo.Arguments);

                    _nprocess01.EnableRaisingEvents = false;
                    _nprocess01.StartInfo.UseShellExecute = false;
                    _nprocess01.StartInfo.CreateNoWindow = true;
                    // UseShellExecute must stay false for this redirect to be allowed.
                    _nprocess01.StartInfo.RedirectStandardError = true;                                          // note this param (getting ffmpeg output via error pipe)

                    success = _nprocess01.Start();

                    if (success)
                    {
                        // The error pipe is drained on a separate foreground thread, so ffmpeg
                        // does not stall on a full buffer and the application stays alive until
                        // the stream ends.
                        StreamReader error_output = _nprocess01.StandardError;

                        Thread thread02 = new Thread(new ParameterizedThreadStart(_JoinOutputReader));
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

            _WriteToLog(LogActivityType.DebugData, "_BeginJoin", string.IsNullOrEmpty(ErrorMessage) ? "Started Successfully" : "Error Starting : " + ErrorMessage);

            return success;
        }

        /// <summary>
        /// True while a request is between acceptance and the end of ffmpeg's output.
        /// </summary>
        public bool IsBuilding()
        {
            bool isbusy = _this_instance_busy;

            return isbusy;
        }

        /// <summary>
        /// Runs on the thread started by _BeginJoin with the error stream as its state; it ends the
        /// job and reports the result.
        /// </summary>
        private void _JoinOutputReader(object state)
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

                    _WriteToLog(LogActivityType.DebugData, "_JoinOutputReader", line);
                }

                full_output += line + Environment.NewLine;

                int found_frame = 0;
                // "frame=  137 fps=136 ..." yields 137: the text between the first '=' and the
                // next 'f', trimmed.
                if (Utility.ParseFrameNumber(line, out found_frame))
                {
                    frame = found_frame;

                    full_output = string.Empty;
                    _DoBuildProgress(found_frame);
                }
                
                if(full_output.Length > 200)      // lets not use this memory for now
                {
                    full_output = string.Empty;
                }

		        // Tested after the line is handled, so the last progress line still counts.
		        if(textstream.EndOfStream)      
		        {
                    break;		
		        }

	        }while (true);

            // Close frees the Process object's resources; ffmpeg's error stream has already ended
            // at this point.
            _nprocess01.Close();

            // Cleared before BuildComplete so a handler can start another join on this instance.
            _this_instance_busy = false;

            if (BuildComplete != null)
            {
                VideoBuilder.BuildProgressEventArgs e = new VideoBuilder.BuildProgressEventArgs();

                // With 3000 frames expected, a last frame of 3000 or more succeeds and 2990 fails.
                // A known total of 0 makes every run succeed.
                e.Success = frame >= KnownTotalFramesofInputSource; 
                e.PercentDone = 100;
                ErrorMessage = e.Success ? string.Empty : "Error segmenting video, frames expected : " + KnownTotalFramesofInputSource + ", frames copied : " + frame.ToString();
                e.RequestID = _request_id;

                _WriteToLog(LogActivityType.DebugData, "_JoinOutputReader", e.Success ? "Join Completed Successfully" : "Join Failed");

                BuildComplete(this, e);
            }         
        }

        /// <summary>
        /// Called on the reader thread for each frame line, so BuildProgress handlers run there as
        /// well.
        /// </summary>
        private void _DoBuildProgress(int frame)
        {
            if (BuildProgress != null)
            {               
                VideoBuilder.BuildProgressEventArgs e = new VideoBuilder.BuildProgressEventArgs();

                e.Success = true; 
                e.PercentDone = ValriRen.Utilities.Math.Percentage.CalculatePercentage(KnownTotalFramesofInputSource, frame);
                ErrorMessage = string.Empty;           
                e.RequestID = _request_id;                                                          

                BuildProgress(this, e);
            }
        }
    }
}
