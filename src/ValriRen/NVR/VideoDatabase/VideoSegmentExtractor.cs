/*
 * Builds one video clip from recorded camera files between a start and end time. Start picks the
 * first file through a CameraRecordCatalogDataLens, starts a VideoBuilderAndIndexer at the chosen
 * resolution and plays the file's frame index forward at full speed; each GotFrame at or after
 * StartTime fetches that frame with ffmpeg, optionally stamps the bookmark layout and caption on
 * it, adds it to the build and reports a percentage. AttemptToReadPast moves playback on to the
 * next file. Reaching EndTime, a failed write, running out of files or a stop signal stops the
 * player and goes through _DoProgressCompleted, which ends the build and raises the Completed
 * event. The stop flag is shared with Cancel callers under a lock.
 */
namespace ValriRen.NVR.VideoDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using System.IO;
    using System.Windows;
    using ValriRen.NVR.VideoCapture.VideoIndexing;
    using ValriRen.NVR.VideoDatabase.DataFileLenses;
    using ValriRen.NVR.FFMPEG;
    using System.Xml.Serialization;
    using static ValriRen.NVR.Database.LowLevel.IndexIO;
    using ValriRen.Utilities.UI;
    using ValriRen.Utilities;
    using ValriRen.Utilities.XML.Binary;
    using ValriRen.NVR.Database;
    using ValriRen.NVR.Utilities;

    public class VideoSegmentExtractor : LoggingBase
    {
        public string ID { get; set; }
        public int CameraID { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime StartTime { get; set; }

        public string OutputFolder { get; set; }
        public Size OutputResolution { get; set; }

        public VideoBookmark BookMark
        {
            get
            {
                return _bookmark;
            }
        }

        Dictionary<Int64, CameraRecordCatalog> _catalog; //key is the StartTime of the video file, CameraRecordCatalog contains filename and start/end time of video

        /// <summary>
        /// Created in Start; VideoOutputFile, GotFrame and _DoProgressCompleted all dereference it,
        /// so none of them may run before Start has got that far.
        /// </summary>
        VideoBuilderAndIndexer _videocreator = null;
        Constants _constants = new Constants();

        /// <summary>
        /// Used only when the index carries a resolution string that fails to parse.
        /// </summary>
        Size DEFAULT_RESOLUTION = new Size(640, 480);

        FramePlayer _player = new FramePlayer();
        DayTableCollection _day_collection = new DayTableCollection();
        DayTable _daytable = new DayTable();
        Dictionary<Int64, DayTable> _daytable_storage = new Dictionary<long, DayTable>(); //key is the StartTime of the video file, used to hold daytables while video segment extracting is occuring
        /// <summary>
        /// In the code shown this key picks the DataFilePath given to ffmpeg for every frame, so it
        /// must change together with _player.FrameIndextable or frames would be read from the wrong
        /// file.
        /// </summary>
        Int64 _current_catalog_index = -1; //key into _catalog, keeps track of whether daytable can be unloaded, (ex. should not be unloaded, if it has already has been loaded)

        string _ffmpeg_exe = string.Empty; //for getting data out of the video file, slower but delivers requested codec
        /// <summary>
        /// Written from Cancel callers and read from player callbacks, so every access goes through
        /// _sync_stop_extraction.
        /// </summary>
        bool _stop_extraction = false;
        object _sync_stop_extraction = new object();
        VideoBookmark _bookmark = null;
        ImageLayoutParameters _image_layout_parameters = null;
        /// <summary>
        /// Set only through SignalStopExtraction; when true the completion event reports "Cancelled
        /// By User." and Success false.
        /// </summary>
        bool _user_cancelled = false;

        IDatafileLens _datafilelens = null;

        ValriRen.Utilities.UI.Graphics _graphics = new ValriRen.Utilities.UI.Graphics();

        /// <summary>
        /// The bookmark is round-tripped through Serialize and the result kept; if that yields no
        /// bytes, _bookmark stays null and no layout is applied, though ID still comes from the
        /// caller's bookmark.
        /// </summary>
        public VideoSegmentExtractor(Dictionary<Int64, CameraRecordCatalog> catalog, VideoBookmark bookmark)
        {
            if (bookmark != null)
            {
                Serialize s = new Serialize();
                byte[] data = s.ToArray(bookmark);
                if (data.Length > 0)
                {
                    _bookmark = (VideoBookmark)s.FromArray(data);
                }
                ID = bookmark.ID;
            }

            // Defaults: the user's Personal folder, and a 0×0 resolution that tells
            // _GetOutputResolution to read the size from the file index.
            OutputFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            OutputResolution = new Size(0, 0);

            if (_bookmark != null)
            {
                _image_layout_parameters = _bookmark.GetImageLayoutParameters();
                OutputResolution = new Size(_image_layout_parameters.FrameResolution.Width, (double)_image_layout_parameters.FrameResolution.Height);
            }

            _catalog = catalog;

            // CameraID comes from whichever entry the dictionary enumerates first; with an empty
            // catalog the loop never runs and CameraID stays 0.
            foreach (Int64 start_time_key in _catalog.Keys)
            {
                CameraID = _catalog[start_time_key].DataFileInformation.CameraNumber;
                break;
            }

            _player.SetPlaySpeed(0); //setting to zero, plays back as fast as it can
            _player.GotFrame += new EventHandler<FramePlayer.FrameInformationEventArgs>(_player_GotFrame);
            _player.AttemptToReadPast += new EventHandler<FramePlayer.FrameInformationEventArgs>(_player_AttemptToReadPast);

            FFMPEGResource ffmpeg_resource = new FFMPEGResource();
            // Fills the ffmpeg path used by every GetFrame call.
            ffmpeg_resource.ExtractFFMPEG(out _ffmpeg_exe);
        }

        public string VideoOutputFile
        {
            get
            {
                return _videocreator.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile;
            }
        }

        /// <summary>
        /// The return value covers setup only: false when the output folder is missing, no file is
        /// found at or after start, or the builder fails to start. Frames, progress and completion
        /// all arrive later through the player's handlers.
        /// </summary>
        public bool Start(DateTime start, DateTime end)
        {
            string date_time_format = "dddd, MMMM d yyyy, HH:mm:ss.fff";
            _WriteToLog(LoggingBase.LogActivityType.Information, "Starting, Start Time : " + start.ToString(date_time_format) + ", End Time : " + end.ToString(date_time_format));
            _WriteToLog(LoggingBase.LogActivityType.Information, "Output path " + this.OutputFolder);

            StartTime = start;
            EndTime = end;

            // A new lens per run, bounded by this run's start and end.
            _datafilelens = new CameraRecordCatalogDataLens(_catalog, StartTime, EndTime);

            bool ok = false;
            // Cleared here so a stop or cancel from an earlier run does not block this one.
            _stop_extraction = false;
            _user_cancelled = false;

            if (Directory.Exists(this.OutputFolder))
            {
                VideoFileFrameIndexTable vindex = null;
                int framerate = 0;
                DatafileInfo info;
                Int64 new_catalog_index = -1;
                string new_video_filename = string.Empty;
                DatafileInfo new_info;
                bool attempt_to_read_past = false;

                //
                //first, find the initial video file
                //
                ok = _datafilelens.GetDatafile(ID, CameraID, start, out new_catalog_index, out new_video_filename, out info, out vindex, out framerate);
                if (ok)
                {
                    _current_catalog_index = new_catalog_index;
                }
                else
                {
                    // When no file covers the start time, e.g. start falls in a gap between
                    // recordings, the next file forward from start is used instead.
                    ok = _datafilelens.GetNextDatafile(ID, CameraID, start, FramePlayer.PlayDirection.Forward, out vindex, out new_catalog_index, out new_video_filename, out new_info, out attempt_to_read_past);
                    if (ok)
                    {
                        _current_catalog_index = new_catalog_index;
                    }
                }

                if (ok)
                {
                    //
                    //second, setup the video writer/image arranger
                    //
                    _videocreator = new VideoBuilderAndIndexer();

                    //last, do the actual play back to extract the frames from the span video file
                    _player.FrameIndextable = vindex;
                    // The resolution chosen here is stored in OutputResolution and reused by
                    // GetFrame, so builder and ffmpeg agree on frame size.
                    ok = _videocreator.Start(
                        this.CameraID,
                        _GetOutputResolution(vindex),
                        false, //user VFW build library
                        this.OutputFolder,
                        "");

                    // Playback begins only once the build has begun, so no frames reach a writer
                    // that is not started.
                    if (ok)
                    {
                        _player.Play(CameraID, FramePlayer.PlayDirection.Forward);
                    }
                }
            }
            else
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "Invalid output folder, " + this.OutputFolder);
            }

            return ok;
        }

        /// <summary>
        /// Resolution order: a non-zero OutputResolution (from the bookmark) wins; otherwise the
        /// index's "resolution" entry is parsed, and a parse failure falls back to 640×480. If the
        /// index has no such entry the 0×0 value is kept. For example, a bookmark of 1280×720 is
        /// used as is, while no bookmark and an unparseable entry give 640×480.
        /// </summary>
        private Size _GetOutputResolution(VideoFileFrameIndexTable index)
        {
            string resolution_key = "resolution"; //this must match ResolutionDictionary.RESOLUTION_KEY

            Size output_resolution = OutputResolution;
            if (output_resolution.Width == 0 || output_resolution.Height == 0)
            {
                //attempt to extract resolution from datafile
                if (index.ExtendedData.ContainsKey(resolution_key))
                {
                    if (!General.TryParseResolution(index.ExtendedData[resolution_key], out output_resolution))
                    {
                        //failed to parse resolution, use default
                        output_resolution = DEFAULT_RESOLUTION;
                    }
                }
            }

            // Stored back so later GetFrame calls pass the same width and height to ffmpeg.
            this.OutputResolution = output_resolution;
            return output_resolution;
        }

        //from VideoFileCreator
        public void SignalStopExtraction(bool user_cancel)
        {
            // Each call overwrites _user_cancelled; every call in this class passes false, and
            // only a caller such as the helper's Cancel passes true.
            lock (_sync_stop_extraction)
            {
                _user_cancelled = user_cancel;
                _stop_extraction = true;
            }
        }

        //from VideoFileCreator
        public bool IsStopExtractionSignalled()
        {
            bool stop_extraction = false;
            lock (_sync_stop_extraction)
            {
                stop_extraction = _stop_extraction;
            }

            return stop_extraction;
        }

        /// <summary>
        /// Frames before StartTime are skipped, which matters when the first file begins earlier
        /// than the requested start. Once stopped, later frames only stop the player and complete,
        /// and the IsPlaying check means that is done only while the player is still running.
        /// </summary>
        private void _player_GotFrame(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            if (!IsStopExtractionSignalled() && e.Frame.Time >= StartTime)
            {
                byte[] image_data = new byte[0];
                VideoFileFrameIndexTable index = ((FramePlayer)sender).FrameIndextable;

                _WriteToLog(LoggingBase.LogActivityType.DebugData, "_player_GotFrame", "Position :  " + e.Frame.Position + ", time : " + e.Frame.Time.ToString("HH:mm:ss.fff") + ", file : " + _catalog[_current_catalog_index].DataFilePath);

                string codec = string.Empty;
                // Codec comes from the file index and stays empty when the index has none; it is
                // passed on to ffmpeg.
                if (index.ExtendedData.ContainsKey("codec"))
                {
                    codec = index.ExtendedData["codec"];
                }

                // The frame is sought at the file's own frame rate.
                bool ok = GetFrame(_ffmpeg_exe, _catalog[_current_catalog_index].DataFilePath, codec, index.FPS, e.Frame.Position, out image_data);
                if (ok)
                {
                    // The bookmark's StartDate is moved to this frame's time before GetCaptionText
                    // is called, and the layout is applied to the image bytes in place.
                    if (_bookmark != null)
                    {
                        _bookmark.StartDate = e.Frame.Time;
                        _image_layout_parameters.ApplyToImage(ref image_data, _bookmark.GetCaptionText());
                    }

                    int _buffered_frames = 0;
                    ok = _videocreator.AddFrameToVideoBuild(image_data, e.Frame.Time, out _buffered_frames);

                    // A failed write ends extraction without a user cancel, and no progress is
                    // reported for this frame. The build is completed here, unless the end time
                    // check below completes it.
                    if (!ok)
                    {
                        _player.Play(CameraID, FramePlayer.PlayDirection.Stop);
                        this.SignalStopExtraction(false);
                        _WriteToLog(LoggingBase.LogActivityType.Error, "AddFrameToVideoBuild ERROR");
                        if (e.Frame.Time < EndTime)
                        {
                            _DoProgressCompleted(e);
                        }
                    }
                    else
                    {
                        EventHandler<ExtractionProgressEventArgs> handler = ExtractionProgress;
                        if (handler != null)
                        {
                            ExtractionProgressEventArgs progress = new ExtractionProgressEventArgs();
                            progress.ID = this.ID;
                            progress.StartTime = StartTime;
                            progress.EndTime = EndTime;
                            progress.CurrentTime = e.Frame.Time;
                            progress.Completed = false;
                            // Percentage is measured on the StartTime–EndTime span at this frame's
                            // time.
                            progress.Percentage = General.CalculateTimePercentage(StartTime, EndTime, e.Frame.Time);
                            progress.Message = "Creating Video Clip..." + progress.CurrentTime.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATE_SHORT_DISPLAYFORMATSTRING) + " " + progress.CurrentTime.ToString(_constants.APPLICATION.DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);
                            handler(this, progress);
                        }
                    }
                }

                // Checked even when ffmpeg failed for this frame, so a missing last frame still
                // ends the clip; a failed GetFrame otherwise just drops that frame and playback
                // continues.
                if (e.Frame.Time >= EndTime)
                {
                    this.SignalStopExtraction(false);
                    _player.Play(CameraID, FramePlayer.PlayDirection.Stop);
                    _DoProgressCompleted(e);
                }
            }
            else if(IsStopExtractionSignalled())
            {
                if (_player.IsPlaying())
                {
                    _player.Play(CameraID, FramePlayer.PlayDirection.Stop);
                    _DoProgressCompleted(e);
                }
            }
        }

        /// <summary>
        /// Success starts true and Completed false; in this class only _DoProgressCompleted sets
        /// Completed.
        /// </summary>
        public class ExtractionProgressEventArgs : ProgressEventArgs
        {
            public string ID { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public DateTime CurrentTime { get; set; }
            public bool Completed { get; set; }
            public bool Success { get; set; }

            public ExtractionProgressEventArgs()
            {
                Completed = false;
                Success = true;
            }
        }

        public event EventHandler<ExtractionProgressEventArgs> ExtractionProgress;

        /// <summary>
        /// Ends the build whether or not anyone listens, using the bookmark's extended data when
        /// there is one. Success reflects EndVideoBuild alone, while the message also flags a short
        /// clip: stopped at 10:08 with EndTime 10:10 it reads "Video segment created successfully,
        /// but end time mismatch." with Success still true. A user cancel overrides both.
        /// </summary>
        private void _DoProgressCompleted(FramePlayer.FrameInformationEventArgs e)
        {
            Dictionary<string, string> extended_data = _bookmark != null ? VideoBuilderAndIndexer.GetExtendedDataFromBookmark(_bookmark) : new Dictionary<string, string>();

            bool ok = _videocreator.EndVideoBuild(extended_data);

            EventHandler<ExtractionProgressEventArgs> handler = ExtractionProgress;
            if (handler != null)
            {
                ExtractionProgressEventArgs progress = new ExtractionProgressEventArgs();
                progress.ID = this.ID;
                progress.StartTime = StartTime;
                progress.EndTime = EndTime;
                progress.CurrentTime = e.Frame.Time;
                progress.Completed = true;
                progress.Percentage = 100;
                progress.Success = ok;
                if (ok)
                {
                    progress.Message = "Video segment created successfully";
                }
                else
                {
                    progress.Message = "Error creating video segment";
                }

                if (ok)
                {
                    // From here ok also carries the end-time check, so the closing log reports
                    // false for a mismatched clip even when the build succeeded; with no listener
                    // it reports the build result only.
                    ok = e.Frame.Time >= EndTime;
                    if (!ok)
                    {
                        progress.Message = progress.Message + ", but end time mismatch.";
                        _WriteToLog(LoggingBase.LogActivityType.Error, progress.Message);
                    }
                }

                if (_user_cancelled)
                {
                    progress.Message = "Cancelled By User.";
                    progress.Success = false;

                    _WriteToLog(LoggingBase.LogActivityType.Information, "Extraction Cancelled By User");
                }

                handler(this, progress);
            }

            _WriteToLog(LoggingBase.LogActivityType.Information, "Extraction Completed");
            _WriteToLog((ok ? LoggingBase.LogActivityType.Information : LoggingBase.LogActivityType.Error), "EndVideoBuild result : " + ok.ToString());
        }

        /// <summary>
        /// Raised when playback runs off the end of the current file: the lens is asked for the
        /// next file after this frame's time, and the player's index and _current_catalog_index are
        /// switched together.
        /// </summary>
        private void _player_AttemptToReadPast(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            if (!IsStopExtractionSignalled())
            {
                VideoFileFrameIndexTable vindex = null;
                Int64 new_catalog_index = -1;
                string new_video_filename = string.Empty;
                DatafileInfo new_info;
                bool attempt_to_read_past = false;
                bool ok = _datafilelens.GetNextDatafile(ID, CameraID, e.Frame.Time, FramePlayer.PlayDirection.Forward, out vindex, out new_catalog_index, out new_video_filename, out new_info, out attempt_to_read_past);
                if (ok)
                {
                    _current_catalog_index = new_catalog_index;
                    _player.FrameIndextable = vindex;

                    //for 'fast forward' mode, to start from beginning of video again, we pass -1 to reset current position
                    if (e.Direction == FramePlayer.PlayDirection.Forward || e.Direction == FramePlayer.PlayDirection.SingleForward)
                    {
                        _player.SetCurrentPosition(-1);
                    }
                }
                else
                {
                    // No further file ends the run; a clip cut short here gets the end-time
                    // mismatch message in _DoProgressCompleted. e.Cancel is set for the player.
                    this.SignalStopExtraction(false);
                    e.Cancel = true;
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "_player_AttemptToReadPast", "Frame Time : " + e.Frame.Time.ToString(_constants.APPLICATION.DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + ", End Time : " + EndTime.ToString(_constants.APPLICATION.DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));

                    _DoProgressCompleted(e);
                }
            }
            else
            {
                if (_player.IsPlaying())
                {
                    _player.Play(CameraID, FramePlayer.PlayDirection.Stop);
                    _DoProgressCompleted(e);
                }
            }
        }

        /// <summary>
        /// Maps a frame position to a seek time: at framerate 10, position 25 becomes 0.1 × 25 =
        /// 2.5 seconds, and at 25, 1 second.
        /// </summary>
        private bool GetFrame(string ffmpeg_exe, string video_file, string codec, int framerate, int position, out byte[] image_data)
        {
            bool ok = false;

            image_data = new byte[0];

            decimal seconds = FrameExtractor.ConvertPositionToSeconds(framerate, position);

            string ffmpeg_message = string.Empty;
            // Width and height come from OutputResolution as fixed by _GetOutputResolution.
            ok = FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec, seconds, Convert.ToInt32(this.OutputResolution.Width), Convert.ToInt32(this.OutputResolution.Height), out image_data, out ffmpeg_message);

            return ok;
        }
    }
}
