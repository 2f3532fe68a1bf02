/*
 * Pipeline stage that turns a stream of captured images into video files. Frames flagged
 * save_image, and frames inside a post-record window after the last flagged one, are fed to a
 * VideoBuilderAndIndexer. A video is closed when a flagged frame passes the duration deadline or
 * when the window runs out. A rolling pre-record buffer supplies the frames that came before the
 * trigger. Every image goes on to the output queue. Once a video ends, its file, time span, frame
 * count and resolution are stored and added to this image and every later one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.VideoDatabase;
using System.Security;
using System.Windows;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoCapture
{
    public class VideoBuildCompartment : ImageProcessingCompartmentBase
    {
        /// <summary>
        /// Lower bound for the post-record window: a smaller PostRecordSeconds value is raised to
        /// 5.
        /// </summary>
        int MINIMUM_POSTRECORD_SECONDS = 5;
        private VideoBuilderAndIndexer _video_filecreator;
        /// <summary>
        /// Deadline for the current video: a flagged frame received after it ends the video. It is
        /// reset to now plus VideoDurationSeconds whenever a video starts, fails or ends.
        /// </summary>
        private DateTime _video_stoptime;
        /// <summary>
        /// Pre-record buffer, oldest first, trimmed to frames within the pre-record span of the
        /// newest one.
        /// </summary>
        private List<ImageData> buffered_images = new List<ImageData>();
        /// <summary>
        /// Receive time of the most recent save_image frame. The post-record window is measured
        /// from this time.
        /// </summary>
        private DateTime _post_saveimage_countdown = new DateTime();
        /// <summary>
        /// These working copies of the public settings are refreshed only when a new video starts,
        /// so changes made during a video apply from the next one.
        /// </summary>
        private int _internal_postrecordseconds = 5;
        private int _internal_prerecordmilliseconds = 0;
        private Size? _internal_videoencoderesolution = null;

        //Parameters
        public int VideoDurationSeconds { get; set; }
        public int PostRecordSeconds { get; set; }

        public string VideoOutputPath { get; set; }
        public Size? VideoEncodeResolution { get; set; }
        public int PreRecordMilliseconds { get; set; }
        public bool AllowUpscaling { get; set; }

        /// <summary>
        /// Contains the description of the last video finished and written to queue
        /// </summary>
        BasicPropertyBag _last_vfile_info = new BasicPropertyBag();

        public VideoBuildCompartment() : base()
        {
            AllowUpscaling = false;
            VideoOutputPath = string.Empty;
            VideoDurationSeconds = 30;
            _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds);
            PostRecordSeconds = 5;
            VideoEncodeResolution = null;
            PreRecordMilliseconds = 0;
            _post_saveimage_countdown = DateTime.Now;

            _internal_postrecordseconds = PostRecordSeconds;
            _internal_prerecordmilliseconds = PreRecordMilliseconds;
            _internal_videoencoderesolution = VideoEncodeResolution;
        }

        protected override void ProcessImage(ImageData image_data)
        {
            image_data.Properties.Set("buffercount_videobuildcompartmentINPUT", InputQueue.Count);
            // Every image carries the details of the most recently finished video. These are empty
            // until the first video ends.
            image_data.Properties.Add(_last_vfile_info);
            bool b;

            // The builder is created lazily and dropped after a failed frame, so it is rebuilt
            // here on the next image.
            if (_video_filecreator == null)
            {
                _video_filecreator = new VideoBuilderAndIndexer();
            }

            // Three cases follow. If the frame belongs in a video, it is added, and a build is
            // started if needed. If it does not belong but a build is running, that video is
            // finished. Otherwise the frame only fills the pre-record buffer.
            b = image_data.IsCapturedImage();
            if (b)
            {
                b = _SaveFrame(_video_stoptime, image_data);
            }

            if (b)
            {
                // Starting a build snapshots the settings and sizes the video from this frame's
                // resolution text.
                if (!_video_filecreator.IsBuilding)
                {
                    _internal_postrecordseconds = PostRecordSeconds;
                    _internal_prerecordmilliseconds = PreRecordMilliseconds;
                    _internal_videoencoderesolution = VideoEncodeResolution;


                    b = _video_filecreator.Start(image_data.ImageKey,_GetSize(image_data,_video_filecreator.OutputSize), AllowUpscaling, VideoOutputPath, "");
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "ProcessImage", image_data.ImageKey.ToString() + " , Video file creator Started");
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "ProcessImage", image_data.ImageKey.ToString() + " , Prerecord :" + _internal_prerecordmilliseconds.ToString() + " , PostRecord :" + _internal_postrecordseconds.ToString());
                    // The duration deadline counts from the moment the build starts. If starting
                    // fails, nothing is added and the next qualifying frame tries again.
                    if (b) { _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds); }
                    else { _WriteToLog(LoggingBase.LogActivityType.Error, "ProcessImage", image_data.ImageKey.ToString() + " , Video file creator failed to start"); }
                }

                if (b)
                {

                    // The current frame joins the pre-record buffer first, so the loop below
                    // writes the older frames and then this one, in order. For example, with a
                    // 2000 ms pre-record and buffered frames at 0, 500 and 1500 ms, a trigger at
                    // 2200 ms drops the 0 ms frame and writes 500, 1500 and 2200. With pre-record
                    // at 0 nothing is buffered, and the else branch adds the frame directly.
                    _BufferImageForPreRecord(image_data);

                    int num_filled = 0;
                    if (buffered_images.Count > 0)
                    {
                        while (b && buffered_images.Count > 0)
                        {
                            ImageData historic_image;
                            historic_image = buffered_images[0];
                            b = _video_filecreator.AddFrameToVideoBuild(historic_image.Data.ToArray(), historic_image.TimeReceived, out num_filled);
                            if (b)
                            {
                                buffered_images.RemoveAt(0);
                            }
                            else
                            {
                                // On failure the whole buffer is discarded, which also ends the
                                // loop.
                                buffered_images.Clear();
                            }
                        }
                   }else
                    {
                        b = _video_filecreator.AddFrameToVideoBuild(image_data.Data.ToArray(), image_data.TimeReceived, out num_filled);
                    }
                   
                    // A failed write abandons the video. The builder is dropped and recreated on
                    // the next image, and the deadline is reset.
                    if (!b) 
                    {
                        _WriteToLog(LoggingBase.LogActivityType.Error, "_video_filecreator.AddFrameToVideoBuild", "Error adding frame");
                        _video_filecreator.TerminateVideoBuild();
                        _video_filecreator = null;

                        _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds);
                    }
                }
            }
            else if(_video_filecreator.IsBuilding)
            {
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "ProcessImage", image_data.ImageKey.ToString() + " , Save ended on PostRecordSeconds criteria , if no preceeding log entry  for _SaveFrame:Save ended on VideoDurationSeconds criteria.");
                // This frame closes the video. If it is a captured image it is written as the last
                // frame; if not, the build is ended without it.
                int num_filled = 0;
                bool b2 = image_data.IsCapturedImage();
                if (b2) { b = _video_filecreator.AddFrameToVideoBuild(image_data.Data.ToArray(), image_data.TimeReceived, out num_filled); }
                else { b = true; }
                if (b) //send only the frame that exceeds the video time limit and has the save_image flag set. So if another frame arrives it is placed in a new DVR entry.
                {
                    // The index built here supplies the first and last frame times used below,
                    // read as TimeIndex[0] and TimeIndex[Count - 1].
                    b = _video_filecreator.EndVideoBuild();
                    if (b)
                    {
                        //The last known video written is set to the property BasicPropertyBag _last_vfile_info such that each resultant image in the queue made by this compartment will have this info
                        //and can duplicate the info and file to other repositoryies.
                        image_data.Properties.Set("vfile_outputname", _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile);
                        image_data.Properties.Set("vfile_starttime", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex[0]);
                        image_data.Properties.Set("vfile_endtime", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex[_video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex.Count - 1]);
                        image_data.Properties.Set("vfile_frames", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TotalFrames);
                        image_data.Properties.Set("vfile_codec", _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.Codec.ToString());
                        image_data.Properties.Set("vfile_resolution", _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.OutputSize.Width.ToString() + "x" + _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.OutputSize.Height.ToString());
                        image_data.Properties.Set("vfile_cameraid", image_data.ImageKey);

                        // resolution_record is copied from the vfile_resolution value just set,
                        // for example "1280x720". The database_ values come from the same index
                        // and builder as the vfile_ keys.
                        _last_vfile_info.Set("resolution_record", image_data.Properties.Get<string>("vfile_resolution",string.Empty));
                        _last_vfile_info.Set("database_entrystarttime", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex[0]);
                        _last_vfile_info.Set("database_entryendtimetime", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex[_video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TimeIndex.Count - 1]);
                        _last_vfile_info.Set("database_entryframes", _video_filecreator.VideoFileCreatorWorkingSet.VideoIndexTable.TotalFrames);
                        _last_vfile_info.Set("database_entrytempfile", _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile);

                        // Adds the updated info to this image as well, because the Add at the top
                        // of ProcessImage ran before the info changed.
                        image_data.Properties.Add(_last_vfile_info);

                        _WriteToLog(LoggingBase.LogActivityType.DebugData, "ProcessImage", image_data.ImageKey.ToString() + " , Put on queue , " + _video_filecreator.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile);
                    }
                    else { _WriteToLog(LoggingBase.LogActivityType.Error, "ProcessImage", image_data.ImageKey.ToString() + " , Video index failed"); }
                }
                else
                {
                    _video_filecreator.TerminateVideoBuild(); //if adding a frame fails , end video but go to next image
                }

                // Whether the video ended cleanly or not, a fresh builder and deadline are set up
                // so the next qualifying frame starts a new video.
                _video_filecreator = null;
                _video_filecreator = new VideoBuilderAndIndexer();
                _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds);
            }
            else
            {
                // Frames outside any video only feed the pre-record buffer, ready for the next
                // trigger.
                if(image_data.IsCapturedImage()) { _BufferImageForPreRecord(image_data); }
            }

            // Every image is forwarded, whether or not it went into a video.
            OutputQueue.Enqueue(image_data);
            image_data.Properties.Set("buffercount_videobuildcompartmentOUTPUT", OutputQueue.Count);
        }

        /// <summary>
        /// Decides whether this image belongs in a video. A save_image frame qualifies until
        /// stop_time passes, and each one restarts the post-record window. An unflagged frame
        /// qualifies if it arrives within that window, and nothing qualifies without an output
        /// path. For example, with a 5 s window and the last flagged frame at 10:00:00, an
        /// unflagged frame at 10:00:04 qualifies but one at 10:00:06 does not.
        /// </summary>
        bool _SaveFrame(DateTime stop_time, ImageData image_data)
        {

            bool b = !string.IsNullOrWhiteSpace(VideoOutputPath);
            if (b)
            {
                b = image_data.Properties.Get<bool>("save_image", false);
                if (b)
                {
                    // The window restarts on every flagged frame, even one rejected for passing
                    // the deadline.
                    _post_saveimage_countdown = image_data.TimeReceived;
                    if (image_data.TimeReceived > stop_time) { b = false; }
                    if (Math.Abs(stop_time.Subtract(image_data.TimeReceived).TotalSeconds) < 0) { b = false; }

                    // A flagged frame past the deadline returns false, which makes ProcessImage
                    // close the running video with this frame.
                    if (!b)
                    {
                        _video_stoptime = DateTime.Now.AddSeconds(VideoDurationSeconds);
                        _WriteToLog(LoggingBase.LogActivityType.DebugData, "_SaveFrame", image_data.ImageKey.ToString() + " , Save ended on VideoDurationSeconds criteria");
                    }
                }
                else
                {
                    // Raised here as well as at start, so the working value is never below 5 s
                    // when the window is checked.
                    if (_internal_postrecordseconds < MINIMUM_POSTRECORD_SECONDS) { _internal_postrecordseconds = MINIMUM_POSTRECORD_SECONDS; }

                    // Because the difference is absolute, a frame timestamped slightly before the
                    // last flagged one also counts as inside the window.
                    if(Math.Abs(image_data.TimeReceived.Subtract(_post_saveimage_countdown).TotalSeconds) < _internal_postrecordseconds)
                    {
                        b = true;
                    }
                }
            }
            else
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "_SaveFrame", "Video file output buffer path no set");
            }

            return b;
        }

        /// <summary>
        /// Picks the encode size. The captured size comes from the frame's resolution_decoded text,
        /// else resolution_source, else default_size. When an encode resolution is set, its width
        /// is kept and the height is scaled to the captured aspect ratio. For example, captured
        /// 1920x1080 with an encode size of 1280x960 gives scale 1920/1280 = 1.5, height 1080/1.5 =
        /// 720, so the result is 1280x720.
        /// </summary>
        Size _GetSize(ImageData image_data, Size default_size)
        {
            Size size = default_size;
            Size captured_size = default_size;

            string size_text = image_data.Properties.Get<string>("resolution_decoded", string.Empty);
            if (string.IsNullOrWhiteSpace(size_text)) { size_text = image_data.Properties.Get<string>("resolution_source", string.Empty); }

            if (!string.IsNullOrWhiteSpace(size_text))
            {
                Size s;
                if (_ParseSize(size_text, out s))
                {
                    captured_size = s;
                }
            }

            if (_internal_videoencoderesolution.HasValue)
            {
                size = _internal_videoencoderesolution.Value;

                //PROPORTIONATE SIZES TO PREVENT STRETCHING
                double scale = captured_size.Width / size.Width;
                double new_height = Math.Round(captured_size.Height / scale);
                size = new Size(size.Width, new_height);
            }
            else
            {
                size = captured_size;
            }

            return size;
        }

        bool _ParseSize(string size_text,out Size size)
        {
            bool b = false;
            size = new Size();

            // Accepts only a lowercase-x pair of integers, such as "640x480". Anything else leaves
            // size empty and returns false.
            string[] parts = size_text.Split('x');
            if (parts.Length == 2)
            {
                int width = 0, height = 0;

                if (int.TryParse(parts[0], out width))
                {
                    if (int.TryParse(parts[1], out height))
                    {
                        size = new System.Windows.Size(width, height);
                        b = true;
                    }
                }
            }

            return b;
        }

        /// <summary>
        /// Trims buffered_images to frames no older than the pre-record span before the new frame,
        /// then appends the new frame. When the span is 0 or less, nothing is buffered.
        /// </summary>
        void _BufferImageForPreRecord(ImageData image_data)
        {
            if (_internal_prerecordmilliseconds > 0)
            {
                if (buffered_images.Count > 0)
                {
                    // Walking backwards lets RemoveAt run without skipping entries. A buffered
                    // frame newer than the incoming one gives a negative difference and is also
                    // dropped.
                    for (int i = buffered_images.Count - 1; i >= 0; i--)
                    {
                        if (image_data.TimeReceived.Subtract(buffered_images[i].TimeReceived).TotalMilliseconds > _internal_prerecordmilliseconds || image_data.TimeReceived.Subtract(buffered_images[i].TimeReceived).TotalMilliseconds < 0)
                        {
                            buffered_images.RemoveAt(i);
                        }
                    }
                }

                buffered_images.Add(image_data);
                image_data.Properties.Set("buffercount_prerecord", buffered_images.Count);
            }
        }
    }
}
