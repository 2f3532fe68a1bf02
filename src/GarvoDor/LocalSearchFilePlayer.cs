/*
 * Plays back one recorded video data file frame by frame for search. A FramePlayer walks the
 * file's frame index table, and FFmpeg extracts each image. SetDataFileName loads the index.
 * GetStartImage seeks the player to the first indexed frame at or after a time and records the
 * camera id, and only after that does Play do anything. Each frame the player reports goes through
 * _player_GotFrame, which extracts the image bytes, stores them as the last image and raises them
 * again as GotFrame. Bookmarks and extended data live in the same index and are written back
 * through the indexer, while nested classes serialize bookmarks and keep a two-buffer frame cache
 * used by a separate extraction path.
 */
using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.VideoDatabase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace GarvoDor
{
    /// <summary>
    /// Holds one index table and one player at a time; choosing a new data file replaces the file
    /// name and index rather than adding to them.
    /// </summary>
    public class LocalSearchFilePlayer
    {
        #region Public Events


        #endregion Public Events

        public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;
        /// <summary>
        /// Raised for every frame result, failures included; in the error case the args carry only
        /// the error-state image, without camera number, file name or position.
        /// </summary>
        public event EventHandler<SearchFrameInformationArgs> GotFrame;


        

        #region Private Fields

        /// <summary>
        /// -1 means no start image has loaded yet, and Play ignores calls until GetStartImage
        /// succeeds.
        /// </summary>
        private int _current_camera_id = -1;

        /// <summary>
        /// Path of the FFmpeg executable, filled in by the constructor and passed to every frame
        /// extraction call.
        /// </summary>
        private String _ffmpeg_exe = string.Empty;

        private FramePlayer _player = new FramePlayer();

        private string _datafilename = string.Empty;

        /// <summary>
        /// Most recent frame result, success or error; it becomes null when Play starts in a
        /// direction, and LastImage turns that null into an error image until the next frame
        /// arrives.
        /// </summary>
        private SearchImage _last_image_data;

        private readonly object _sync_last_res = new object();

        /// <summary>
        /// Serializes GetStartImage calls only; other members read and replace _vindex and drive
        /// the player without taking it.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Frame index for _datafilename, holding positions, times, FPS, bookmarks and extended
        /// data such as the codec; null when none is loaded.
        /// </summary>
        private VideoFileFrameIndexTable _vindex;

        #endregion Private Fields

        #region Public Constructors

        public LocalSearchFilePlayer()
        {
            ValriRen.NVR.FFMPEG.FFMPEGResource ffmpeg_resource_extractor = new ValriRen.NVR.FFMPEG.FFMPEGResource();
            // Fills _ffmpeg_exe with the path of the extracted executable, which every later
            // extraction uses.
            ffmpeg_resource_extractor.ExtractFFMPEG(out _ffmpeg_exe);

            _player.ServingToRemote = false;
            _player.SetPlaySpeed(0);
            // Every frame the player steps to comes back through _player_GotFrame, which does the
            // actual image extraction.
            _player.GotFrame += _player_GotFrame;
            _player.AttemptToReadPast += _player_AttemptToReadPast;




        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Switches to a new data file and loads its index at once. If loading leaves _vindex null,
        /// _GetDatafile tries again on the next GetStartImage. The camera id and player position
        /// are not reset here.
        /// </summary>
        public void SetDataFileName(String filename)
        {
            _datafilename = filename;
            _vindex = null;
            _LoadIndex(_datafilename, out _vindex);
        }

        public String GetDataFileName()
        {
            return _datafilename;
        }

        /// <summary>
        /// Marks every read-past notification from the player as cancelled.
        /// </summary>
        private void _player_AttemptToReadPast(object sender, FramePlayer.FrameInformationEventArgs e)
        {
            e.Cancel = true;
        }

        /// <summary>
        /// Shared load path for SetDataFileName and _GetDatafile; the return value is the indexer's
        /// success flag.
        /// </summary>
        private bool _LoadIndex(string datafile_name, out VideoFileFrameIndexTable vindex)
        {
            vindex = null;
            return GetIndexFromFile(datafile_name, out vindex);
        }

        /// <summary>
        /// Converts a frame position to a seek time in seconds. At 10 fps, 1/10 = 0.1 s per frame,
        /// so position 25 seeks to 2.5 s; at 15 fps it seeks to 1.667 s.
        /// </summary>
        private bool GetFrame(string ffmpeg_exe, string video_file, string codec, int framerate, int position, out byte[] image_data)
        {
            image_data = new byte[0];


            // The conversion is left to FrameExtractor, with no local rounding of the per-frame
            // time, unlike GetFrame_buffertest and GetFrame_orig.
            decimal position_secs = ValriRen.NVR.FFMPEG.FrameExtractor.ConvertPositionToSeconds(framerate, position);

            String error = String.Empty;
            // The error text from the extractor is discarded; only the success flag and image
            // bytes reach the caller.
            return ValriRen.NVR.FFMPEG.FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec, position_secs, 0, 0, out image_data, out error);
        }
        #region Reading Frames Buffer Tests

        /// <summary>
        /// Two-buffer cache shared by every GetFrame_buffertest call and by the background fill
        /// threads it starts.
        /// </summary>
        FrameBufferHandler _buffer_handler = new FrameBufferHandler();

        /// <summary>
        /// 0 when no fill thread is running and 1 while one is; Interlocked.CompareExchange takes
        /// it so that at most one fill runs at a time.
        /// </summary>
        private int _is_busy = 0;
        
        /// <summary>
        /// Tries the frame cache first and falls back to a single-frame FFmpeg extraction. Each
        /// call configures both buffers for this file and direction with 320 frames each, which
        /// clears a buffer whose file or direction changed.
        /// </summary>
        private bool GetFrame_buffertest(string ffmpeg_exe, string video_file, string codec, int framerate, int position, FramePlayer.PlayDirection direction, out byte[] image_data)
        {
            bool success = false;
            
            _buffer_handler.SetupBuffers(video_file, direction, 320);

            // Pop returns an empty array on a miss; a miss also clears the read buffer and may
            // swap the buffers and mark the write side busy.
            image_data = _buffer_handler.Pop(position);
            success = image_data.Length > 0;

            // True once Pop has swapped buffers and set the busy flag, so a fill thread is started
            // only after a miss.
            if(_buffer_handler.IsWriteBufferReady())
            {
                Thread extract_frames_thread = new Thread(() =>
                {
                    // A thread arriving while a fill runs skips the fill and exits; the winning
                    // thread clears the flag when its fill returns.
                    if(Interlocked.CompareExchange(ref (_is_busy),1,0)==0)
                    {
                        FillFrameBuffer(_buffer_handler, ffmpeg_exe, video_file, codec, framerate, position);
                        _is_busy = 0;
                    }

                });

                extract_frames_thread.Start();
            }
            
            if(success)
            {
                Thread.Sleep(10);
            }

            // On a cache miss the frame is extracted directly. Seconds per frame are rounded to
            // one decimal place, so at 15 fps 1/15 = 0.0667 becomes 0.1, and position 25 seeks to
            // 2.5 s.
            if(success == false)
            {

                byte[] image_data_2;
                decimal fr = framerate;
                decimal secs_per_frame = Decimal.One / fr;

                secs_per_frame = Math.Round(secs_per_frame, 1);

                decimal position_secs = position * secs_per_frame;

                String error = String.Empty;
                success = ValriRen.NVR.FFMPEG.FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec, position_secs, 0, 0, out image_data_2, out error);
                image_data = image_data_2;

            }
            return success;
        }

       

        /// <summary>
        /// Adds frames to the shared frame buffer, starting at the next position after the last frame written.
        /// </summary>
        private bool FillFrameBuffer(FrameBufferHandler buffer_handler, string ffmpeg_exe, string video_file, string codec, int framerate, int start_position)
        {
            bool success = false;

            // Runs only while the busy flag set by a buffer swap is on; the flag is cleared at the
            // end whether or not extraction succeeded.
            if(buffer_handler.IsWriteBufferReady())
            {
                byte[] frames_data = new byte[0];
                decimal fr = framerate;
                decimal secs_per_frame = Decimal.One / fr;

                secs_per_frame = Math.Round(secs_per_frame, 1);

                // Resumes one after the last position pushed into either buffer. For example,
                // after 100 to 419 were pushed, reading starts at 420; before any push it is 1.
                int position = buffer_handler.GetNextFileReadPosition();

                decimal position_secs = position * secs_per_frame;


                string error = string.Empty;

                Stopwatch sw = new Stopwatch();
                sw.Start();
                // Asks FFmpeg for as many frames as the write buffer size (320 from
                // GetFrame_buffertest), starting at that time, returned as one combined byte
                // stream.
                success = ValriRen.NVR.FFMPEG.FrameExtractor.ExtractFrames(ffmpeg_exe, video_file, codec, position_secs, 0, 0, buffer_handler.GetBufferSize(), out frames_data, out error);
                if (success==true)
                {
                   
                    // Splits the stream into frames and stores them at consecutive positions from
                    // the start position; a short result fills only the first positions.
                    List <byte[]> frames = ValriRen.NVR.FFMPEG.FrameExtractor.ParseFrames(frames_data);
                    for(int i=0; i < frames.Count; i++)
                    {
                        buffer_handler.Push(frames[i], position + i);
                    }
                    
                }
                
                sw.Stop();

                // Cleared even when extraction failed, so the next miss can swap buffers again.
                buffer_handler.SetWriteBufferFinished();
               
            }

            return success;
        }
        #endregion Reading Frames Buffer Tests

        /// <summary>
        /// Uses the same seek-time rule as the fallback in GetFrame_buffertest: seconds per frame
        /// are rounded to one decimal place before multiplying by the position.
        /// </summary>
        private bool GetFrame_orig(string ffmpeg_exe, string video_file, string codec, int framerate, int position, out byte[] image_data)
        {
            image_data = new byte[0];
            decimal fr = framerate;
            decimal secs_per_frame = Decimal.One / fr;

            secs_per_frame = Math.Round(secs_per_frame, 1);

            decimal position_secs = position * secs_per_frame;

            string error = string.Empty;

            Stopwatch sw = new Stopwatch();
            sw.Start();
            bool r = ValriRen.NVR.FFMPEG.FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec, position_secs, 0, 0, out image_data, out error);
            sw.Stop();

            return r;
        }

        /// <summary>
        /// Creates a new indexer for each call and reads the index out of the named data file, the
        /// same file that UpdateIndex writes when saving.
        /// </summary>
        private bool GetIndexFromFile(string filename, out VideoFileFrameIndexTable index)
        {
            index = null;
            ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer vindexer = new ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer();
            return vindexer.ExtractIndex(filename, out index);
        }

        /// <summary>
        /// Raised by the player for each frame position. The image is fetched at the index's frame
        /// rate, 0.1 s per position at 10 fps. The codec comes from the index's "codec" entry and is
        /// empty when that entry is absent.
        /// </summary>
        private void _player_GotFrame(Object sender, ValriRen.NVR.VideoDatabase.FramePlayer.FrameInformationEventArgs e)
       {
            byte[] r = new byte[0];
            // Reads the index from the sending player instead of _vindex; _GetDatafile gives the
            // player the same table.
            VideoFileFrameIndexTable vindex = ((ValriRen.NVR.VideoDatabase.FramePlayer)sender).FrameIndextable;

            String codec = String.Empty;

            if(vindex.ExtendedData.ContainsKey("codec"))
            {
                codec = vindex.ExtendedData["codec"];
            }
            // Uses the source file name that _GetDatafile set on the player and the position
            // carried by the event.
            bool success = GetFrame(_ffmpeg_exe, _player.FrameIndextableSourceFile, codec, vindex.FPS, e.Frame.Position, out r);
            
            SearchImage img = new SearchImage();
            
            if (success==true)
            {
                img.State = ImageState.ImageData;
                img.Data = r;
                img.Time = e.Frame.Time;
                _last_image_data = img;
       

                SearchFrameInformationArgs infoargs = new SearchFrameInformationArgs(img);
                // Only the success path attaches camera, file and position, so listeners can tell
                // which frame they received.
                infoargs.CameraNumber = _current_camera_id;
                infoargs.DataFilename = _player.FrameIndextableSourceFile;
                infoargs.CurrentFramePosition = e.Frame.Position;
                GotFrame.Invoke(this, infoargs);
            }
            else
            {
                img.State = ImageState.Error;
                _last_image_data = img;
                GotFrame.Invoke(this, new SearchFrameInformationArgs(img));
            }


            _last_image_data = img;
        }

        public bool IsPlaying()
        {
            return _player.IsPlaying();
        }

        public void SetPlaySpeed(int speed)
        {
            _player.SetPlaySpeed(speed);
        }

        /// <summary>
        /// Ignored until GetStartImage has set a camera id. Any direction other than Stop clears
        /// the last image, so LastImage reports an error state until the player delivers the next
        /// frame.
        /// </summary>
        public void Play(ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection direction)
        {
            if (_current_camera_id != -1)
            {
                if (direction != ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection.Stop)
                {
                    _last_image_data = null;
                }
                _player.Play(_current_camera_id, direction);
            }
        }

        public void Stop()
        {
            // Unlike Play, sends Stop even when no camera has been set, passing -1 in that case.
            _player.Play(_current_camera_id, ValriRen.NVR.VideoDatabase.FramePlayer.PlayDirection.Stop);

        }

        /// <summary>
        /// Never returns null: with no stored image it returns a new image in the Error state.
        /// </summary>
        public SearchImage LastImage()
        {
            if(_last_image_data!=null)
            {
                return _last_image_data;
            }
            else
            {
                return new SearchImage() { State = ImageState.Error };
            }
          
        }

        /// <summary>
        /// Seeks to the first indexed frame at or after selected_date in the current data file and
        /// makes camera_id current. On failure the camera id stays as it was, and an error image is
        /// raised through GotFrame. SetDataFileName must have chosen the file first.
        /// </summary>
        public void GetStartImage(int camera_id, DateTime selected_date)
        {

            SearchImage img = new SearchImage();
            lock (_sync)
            {
                bool success = _GetDatafile(_datafilename, camera_id, selected_date);
                
                if (success==true)
                {
                    _current_camera_id = camera_id;
                }
                else
                {
                    img.State = ImageState.Error;
                    _last_image_data = img;
                    

                    GotFrame.Invoke(this, new SearchFrameInformationArgs(img));
                }
            }
        }

        /// <summary>
        /// Uses the loaded index, or tries once more to load it when none is held, and returns true
        /// whenever an index is available. The player receives both the source file name and the
        /// index before GetFrame, so its frame handler can read them.
        /// </summary>
        private bool _GetDatafile(string datafile_name, int camera_id, DateTime time)
        {
            bool success = false;

            VideoFileFrameIndexTable vindex_opt = null;
            if((_vindex==null)&& _LoadIndex(datafile_name, out vindex_opt))
            {
                _vindex = vindex_opt;            
            }

            if(_vindex!=null)
            {
                success = true;
                int position = 0;
                bool success_position =_vindex.GetEqualOrGreaterThanPosition(time, out position);
                // When no indexed frame matches the time, playback starts from position 0.
                if(success_position==false)
                {
                    position = 0;
                }

                _player.FrameIndextableSourceFile = datafile_name;
                _player.FrameIndextable = _vindex;
                _player.GetFrame(position);
            }
            return success;
        }


        /// <summary>
        /// Returns null when no index is loaded. The bookmark holds the frame information for the
        /// player's current position, and CameraID and Description stay at their defaults.
        /// </summary>
        public InFileBookmark GetBookmarkForCurrentPosition()
        {
            InFileBookmark x = null;
            if(_vindex!=null)
            {
                int position = _player.GetCurrentPosition();
                ValriRen.NVR.VideoDatabase.FramePlayer.FrameInformation f = _player.GetFrameInformation(position);

                x = new InFileBookmark();
                x.FrameInformation = f;
            }

            return x;
        }

        /// <summary>
        /// Parses the index's stored bookmark strings with InFileBookmark.FromString. Empty entries
        /// and entries that fail to parse are skipped, so the list can be shorter than the stored
        /// array; the list is empty when there is no index.
        /// </summary>
        public List<InFileBookmark> GetBookmarks()
        {
            List<InFileBookmark> x = new List<InFileBookmark>();

            if(_vindex != null)
            {
                string[] bookmark_data = _vindex.GetBookmarks();
                for(int i=0; i < bookmark_data.Length; i++)
                {
                    if(!string.IsNullOrEmpty(bookmark_data[i]))
                    {
                        InFileBookmark b = new InFileBookmark();
                        if(b.FromString(bookmark_data[i])==true)
                        {
                            x.Add(b);
                        }
                    }
                }
            }

            return x;
        }

        /// <summary>
        /// Adds the given bookmarks to the in-memory index and rewrites the data file's index; a
        /// null list still triggers the rewrite. Returns false with no index, otherwise the
        /// indexer's result.
        /// </summary>
        public bool SaveBookmarks(List<InFileBookmark> bookmarks)
        {
            if(_vindex!=null)
            {
                if(bookmarks!=null)
                {
                    _vindex.AddBookmarks(bookmarks);
                }
                ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer vindexer = new ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer();  

                return vindexer.UpdateIndex(_datafilename, _vindex);
            }

            return false;
        }

        /// <summary>
        /// Sets or replaces one extended-data entry and writes the whole index back. Setting the
        /// key "codec" changes the codec that _player_GotFrame passes to FFmpeg for later frames.
        /// Returns false for a null, empty or whitespace key, or when no index is loaded.
        /// </summary>
        public bool UpdateExtendedData(String key, String data)
        {
            if ((_vindex != null) && (!String.IsNullOrWhiteSpace(key)))
            {
                _vindex.ExtendedData[key] = data;
                ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer vindexer = new ValriRen.NVR.VideoCapture.VideoIndexing.VideoFileIndexer();

                return vindexer.UpdateIndex(_datafilename, _vindex);
            }

            return false;
        }
        #endregion Public Methods

        #region Internal Classes

        #region InFileBookmark Class
        /// <summary>
        /// Bookmark on one frame of a data file. It has a text form for storage in the index and
        /// display properties for binding, and PropertyChanged signals when the description
        /// changes.
        /// </summary>
        public class InFileBookmark : INotifyPropertyChanged
        {
            /// <summary>
            /// 17-character storage timestamp that _TryParseDateTime reads back by fixed offsets.
            /// </summary>
            private const String DATETIME_FORMAT = "yyyyMMddHHmmssfff";
            private const String DISPLAY_DATETIME_FORMAT1 = "MMM dd yyyy, HH:mm:ss.fff";
            private const String DISPLAY_ERROR_MESSAGE = "Error";
            private String _Description = String.Empty;
            /// <summary>
            /// FromString expects one fewer field than this value, so exactly three: position,
            /// timestamp and description.
            /// </summary>
            private int _TotalCustomColumns = 4;
            /// <summary>
            /// Fields are separated by a one-character string with code 2; a description containing
            /// that character splits into extra fields and fails FromString.
            /// </summary>
            private string _field_delimiter = System.Text.Encoding.ASCII.GetString(new byte[] { 2 });
            public int CameraID { get; set; }

            public ValriRen.NVR.VideoDatabase.FramePlayer.FrameInformation FrameInformation { get; set; }



            public String Description
            {

                get
                {
                    return _Description;
                }

                // Raises the change for DisplayName, because DisplayName is derived from the
                // description.
                set
                {
                    _Description = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }

            private void NotifyPropertyChanged(String info)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Returns "Error" with no frame information. With no description it returns a prompt
            /// naming the frame, such as "Frame # 42, Click edit to add a description."; otherwise
            /// it returns the frame time in display format.
            /// </summary>
            public string ToolTipText
            {
                get
                {
                    String s = DISPLAY_ERROR_MESSAGE;
                    if (FrameInformation != null)
                    {
                        if (String.IsNullOrEmpty(_Description))
                        {
                            s = "Frame # " + FrameInformation.Position + ", Click edit to add a description.";
                        }
                        else
                        {
                            s = FrameInformation.Time.ToString(DISPLAY_DATETIME_FORMAT1);
                        }
                    }

                    return s;
                }
            }

            public String DisplayTime { get { return FrameInformation.Time.ToString(DISPLAY_DATETIME_FORMAT1); } set { _DisplayTime = value; } }

            /// <summary>
            /// Serializes as position, delimiter, timestamp, delimiter, description, the form
            /// FromString reads back; a null description becomes empty. The result is an empty
            /// string without frame information, and GetBookmarks skips such entries.
            /// </summary>
            public override string ToString()
            {
                String s = String.Empty;
                if (FrameInformation != null)
                {
                    if (String.IsNullOrEmpty(_Description))
                    {
                        _Description = String.Empty;
                    }

                    s = FrameInformation.Position.ToString() + _field_delimiter + FrameInformation.Time.ToString(DATETIME_FORMAT) + _field_delimiter + _Description;
                }

                return s;
            }

            public String ToDisplayString()
            {
                return DisplayTime + " - " + DisplayName;
            }

            private string _DisplayTime=String.Empty;

            /// <summary>
            /// Shows the description when set, otherwise the frame time in display format, and is
            /// empty without frame information. The setter writes the description without raising
            /// PropertyChanged.
            /// </summary>
            public string DisplayName
            {
                get
                {
                    if (FrameInformation != null)
                    {
                        String s = String.Empty;
                        if (!String.IsNullOrEmpty(_Description))
                        {
                            s = _Description;
                        }
                        else
                        {
                            if (FrameInformation != null)
                            {
                                s = FrameInformation.Time.ToString(DISPLAY_DATETIME_FORMAT1);
                            }
                            else
                            {
                                s = DISPLAY_ERROR_MESSAGE;
                            }
                        }

                        return s;
                    }
                    else
                    {
                        return String.Empty;
                    }
                }

                set
                {
                    _Description = value;
                }
            }
            private int _SelectedValue = -1;
            public int SelectedValue
            {
                get
                {
                    int value = -1;
                    if (FrameInformation != null)
                    {
                        value = FrameInformation.Position;
                    }
                    return value;
                }
                set
                {
                    _SelectedValue = value;
                }
            }

            /// <summary>
            /// Accepts exactly three fields with an integer position and a non-empty timestamp. If
            /// the timestamp is not a valid 17-digit value, FrameInformation is not set, or keeps
            /// any earlier value, yet the call still succeeds and takes the description. CameraID
            /// is not part of the text.
            /// </summary>
            public bool FromString(String data)
            {
                bool success = false;

                if (!String.IsNullOrEmpty(data))
                {
                    String[] b = data.Split(new String[] { _field_delimiter }, StringSplitOptions.None);
                    if (b.Length == _TotalCustomColumns - 1)
                    {
                        int p = 0;
                        if (Int32.TryParse(b[0], out p))
                        {
                            if (!String.IsNullOrEmpty(b[1]))
                            {
                                DateTime t;
                                if (_TryParseDateTime(b[1], out t))
                                {
                                    FrameInformation = new ValriRen.NVR.VideoDatabase.FramePlayer.FrameInformation(t, p);
                                }
                                _Description = b[2];
                                success = true;
                            }
                        }
                    }
                }

                return success;
            }

            /// <summary>
            /// Parses by fixed offsets: a 4-digit year, then month, day, hour, minute and second as
            /// two digits each, and 3-digit milliseconds. Non-digit text or out-of-range values
            /// throw inside the try and yield false with a default DateTime.
            /// </summary>
            private bool _TryParseDateTime(string sdatetime, out DateTime datetime)
            {
                bool success = false;
                datetime = new DateTime();
                if (sdatetime.Length == 17)
                {
                    try
                    {
                        datetime = new DateTime(Convert.ToInt32(sdatetime.Substring(0, 4)),
                            Convert.ToInt32(sdatetime.Substring(4, 2)),
                            Convert.ToInt32(sdatetime.Substring(6, 2)),
                            Convert.ToInt32(sdatetime.Substring(8, 2)),
                            Convert.ToInt32(sdatetime.Substring(10, 2)),
                            Convert.ToInt32(sdatetime.Substring(12, 2)),
                            Convert.ToInt32(sdatetime.Substring(14, 3)));

                        success = true;
                    }
                    catch (Exception ex)
                    {

                    }
                }

                return success;
            }
        }
        #endregion InFileBookmark Class

        #region FrameBufferHandler

        /// <summary>
        /// Pairs two FrameBuffers, one read from while the other is filled, with _read telling
        /// which is which. A miss in Pop swaps them and marks the write side busy, which signals
        /// that a fill should start, and SetWriteBufferFinished ends that state. The flag and index
        /// are read and written by both the caller and the fill thread without a lock.
        /// </summary>
        class FrameBufferHandler
        {
            private FrameBuffer[] _buffer = new FrameBuffer[2];
            private int _read;
            private bool _write_buffer_busy;

            /// <summary>
            /// Last position pushed into either buffer. It carries across swaps so fills continue
            /// in sequence, and it is 0 before any push.
            /// </summary>
            private int _last_position_added;

            public FrameBufferHandler()
            {
                _buffer[0] = new FrameBuffer();
                _buffer[1] = new FrameBuffer();
            }

            /// <summary>
            /// Applies the same file, direction and size to both buffers; each buffer clears itself
            /// when its file or direction differs from its previous setup.
            /// </summary>
            public void SetupBuffers(string filename, FramePlayer.PlayDirection direction,  int buffer_size)
            {
                
                _GetReadBuffer().SetupBuffer(filename, direction, buffer_size);
                _GetWriteBuffer().SetupBuffer(filename, direction, buffer_size);
            }

            public int GetBufferSize()
            {
                return _GetWriteBuffer().BufferSize;
            }

            /// <summary>
            /// A hit removes and returns the frame. A miss empties the read buffer and, if no fill
            /// is pending, swaps roles: the filled write buffer becomes readable and the emptied
            /// one becomes the next write target.
            /// </summary>
            public byte[] Pop(int position)
            {
                byte[] data = new byte[0];
                
                FrameBuffer read_buffer = _GetReadBuffer();
                if (read_buffer.Exists(position))
                {
                    // Passing true also drops the frames that playback has already passed in its
                    // direction.
                    data = read_buffer.Pop(position, true);
                }
                else
                {
                    read_buffer.Clear();
                    if (_write_buffer_busy == false)
                    {
                        _read = _read==0 ? 1 : 0;
                        _write_buffer_busy = true;
                    }
                }
                return data;
            }

            public void Push(byte[] frame, int position)
            {
                _GetWriteBuffer().Add(frame, position);
                _last_position_added = position;
            }

            private FrameBuffer _GetReadBuffer()
            {
                return _buffer[_read];
            }

            /// <summary>
            /// Always the slot other than _read.
            /// </summary>
            private FrameBuffer _GetWriteBuffer()
            {
                int write = 0;
                if (_read == 0)
                {
                    write = 1;
                }
                return _buffer[write];
            }

            public void SetWriteBufferFinished()
            {
                _write_buffer_busy = false;
            }

            /// <summary>
            /// Returns the busy flag itself, which is true from a swap in Pop until
            /// SetWriteBufferFinished.
            /// </summary>
            public bool IsWriteBufferReady()
            {
                return _write_buffer_busy;
            }

            public int GetNextFileReadPosition()
            {
                return _last_position_added + 1;
            }


        }


        /// <summary>
        /// Position-to-frame map for one file and direction, backed by a concurrent dictionary.
        /// BufferSize only sets how far GetNextFileReadPosition steps back in reverse; Add does not
        /// enforce it.
        /// </summary>
        class FrameBuffer
        {
            private System.Collections.Concurrent.ConcurrentDictionary<int, byte[]> _frames = new System.Collections.Concurrent.ConcurrentDictionary<int, byte[]>();
            private int _buffer_size_max = 120;

            public int BufferSize
            {
                get { return _buffer_size_max; }
                set { _buffer_size_max = value; }
            }

            private String _filename = String.Empty;
            private int _last_position_popped = -1;
            private FramePlayer.PlayDirection _direction = FramePlayer.PlayDirection.Stop;
            public FramePlayer.PlayDirection Direction()
            {
                return _direction;
            }

            /// <summary>
            /// Changing either the file or the direction discards all buffered frames.
            /// </summary>
            private void SetFilename(string filename, FramePlayer.PlayDirection direction)
            {
                if (filename != _filename || direction != _direction)
                {
                    _frames.Clear();
                }

                _filename = filename;
                _direction = direction;
            }

            public void SetupBuffer(string filename, FramePlayer.PlayDirection direction, int size)
            {
                BufferSize = size;
                SetFilename(filename, direction);
            }

            public int Count()
            {
                return _frames.Count();
            }
            public void Add(byte[] frame, int position)
            {
                _frames[position] = frame;
            }

            public void Clear()
            {
                _frames.Clear();
            }
     
            public bool Exists(int position)
            {
                return _frames.ContainsKey(position);            
            }

            /// <summary>
            /// Forward starts just past the last popped position and moves past any key above it.
            /// Reverse steps back one full buffer from the lowest buffered position, so a lowest
            /// key of 500 with size 120 gives 380. With nothing buffered, both return last popped +
            /// 1, which is 0 at the start.
            /// </summary>
            public int GetNextFileReadPosition()
            {
                int position = _last_position_popped + 1;

                if (_frames.Count > 0)
                {

                    if (_direction == FramePlayer.PlayDirection.Forward)
                    {
                        foreach (int p in _frames.Keys)
                        {
                            if (p > position)
                            {
                                position = p + 1;
                            }
                        }
                    }
                    if (_direction == FramePlayer.PlayDirection.Reverse)
                    {
                        position = GetFirstPosition() - GetFrameCountToRead();
                    }
                }

                return position;
            }

            /// <summary>
            /// Lowest buffered position, or 0 when the buffer is empty.
            /// </summary>
            public int GetFirstPosition()
            {
                int pos = 0;

                if (_frames.Count > 0)
                {
                    pos = Int32.MaxValue;
                    foreach (int p in _frames.Keys)
                    {
                        if (p < pos)
                        {
                            pos = p;
                        }
                    }
                }

                return pos;
            }

            public int GetFrameCountToRead()
            {
                
                return _buffer_size_max;
            }

            /// <summary>
            /// Removes and returns the frame at position, or an empty array if absent. With
            /// remove_notneeded, frames behind playback go too: forward removes every key at or
            /// below position and reverse every key at or above it. For example, popping 50 forward
            /// with keys 48 to 53 leaves 51 to 53; a Stop direction drops nothing extra.
            /// </summary>
            public byte[] Pop(int position, bool remove_notneeded = true)
            {
                byte[] frame = new byte[0];
                if (Exists(position))
                {
                    frame = _frames[position];
                    byte[] dropped_frame;
                    _frames.TryRemove(position, out dropped_frame);
                    _last_position_popped = position;

                    // Keys are copied first so that removing entries does not disturb the loop
                    // over them.
                    List<int> positions = _frames.Keys.ToList();
                    
                    if (remove_notneeded && (_direction == FramePlayer.PlayDirection.Forward))
                    {
                        foreach (int key in positions)
                        {
                            if (key <= position)
                            {
                                _frames.TryRemove(key, out dropped_frame);
                            }
                        }
                    }

                    if (remove_notneeded && (_direction == FramePlayer.PlayDirection.Reverse))
                    {
                        foreach (int key in positions)
                        {
                            if (key >= position)
                            {
                                _frames.TryRemove(key, out dropped_frame);
                            }
                        }
                    }
                }

                return frame;
            }

            
        }
        #endregion FrameBufferHandler

        #endregion Internal Classes

    }
}
