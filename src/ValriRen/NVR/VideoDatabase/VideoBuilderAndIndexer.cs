/*
 * Wraps a VideoBuilder stream build together with a frame-time index so that an MP4 file and its
 * index are produced side by side. Start creates a fresh VideoFileCreatorSet, names the output
 * file and opens the stream build. AddFrameToVideoBuild then pushes each encoded frame to the
 * builder and records its timestamp. EndVideoBuild closes the stream, fills the index table's
 * totals and extended data, and hands the output path and table to VideoFileIndexer.AppendIndex,
 * while TerminateVideoBuild closes the stream without the index step. The set created by Start is
 * shared state that every later call reads, so Start must come first.
 */
namespace ValriRen.NVR.VideoDatabase
{
    #region Using Directives

    using static ValriRen.NVR.Database.LowLevel.IndexIO;
    using Database.LowLevel;
    using ValriRen.NVR.Database;
    using ValriRen.NVR.FFMPEG;
    using ValriRen.NVR.VideoCapture.VideoIndexing;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;

    #endregion Using Directives

    public class VideoBuilderAndIndexer: LoggingBase
    {
        #region Statics 

        /// <summary>
        /// Builds the string map that becomes index extended data. It starts with a "created" stamp
        /// from the local clock in the current culture's format, then adds each non-empty text
        /// field under its own key, then the camera number. Entries from the "exdata" property are
        /// copied last, so a key there such as "created" or "id" replaces the value set above.
        /// </summary>
        public static Dictionary<string, string> GetExtendedDataFromBookmark(VideoBookmark bookmark)
        {
            //get bookmark extended data from bookmark object
            //the process is done this way becaue Bookmark extended data should be in Dictionary<string,string> format for VideoIndexing module
            //but Bookmark fills the exdata property as Dictionary<string, object>

            Dictionary<string, string> eddata = new Dictionary<string, string>();
            eddata["created"] = DateTime.Now.ToString();

            if(!string.IsNullOrEmpty( bookmark.CameraName ))
            {
                eddata["cameraname"] = bookmark.CameraName;
            }
            if(!string.IsNullOrEmpty( bookmark.SiteName ))
            {
                eddata["sitename"] = bookmark.SiteName;
            }
            if(!string.IsNullOrEmpty( bookmark.CreatedbyUsername ))
            {
                eddata["user"] = bookmark.CreatedbyUsername;
            }
            if(!string.IsNullOrEmpty( bookmark.ID ))
            {
                eddata["id"] = bookmark.ID;
            }
            if(!string.IsNullOrEmpty( bookmark.Notes ))
            {
                eddata["notes"] = bookmark.Notes;
            }
            // A CameraNumber of -1 means no single camera, so the backup camera ID list from the
            // properties is used instead, joined with commas; for example [3, 7] gives "3,7". An
            // empty or absent list leaves the "cameranumber" key out.
            if(bookmark.CameraNumber != -1)
            {
                eddata["cameranumber"] = bookmark.CameraNumber.ToString();
            }
            else
            {
                if(bookmark.Properties.Get<List<int>>( new Constants().PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, new List<int>() ).Count > 0)
                {
                    eddata["cameranumber"] = string.Join( ",", bookmark.Properties.Get<List<int>>( new Constants().PLAYER.FOLDERPLAYER.BACKUP_CAMERAID_LIST, new List<int>() ).Select( i => i.ToString() ).ToList() );
                }
            }
            if(bookmark.Properties.Exists( "exdata" ))
            {
                Dictionary<string, string> exdata = bookmark.Properties.Get<Dictionary<string, string>>( "exdata", new Dictionary<string, string>() );
                foreach(KeyValuePair<string, string> kvp in exdata)
                {
                    eddata[kvp.Key] = kvp.Value;
                }
            }
            return eddata;
        }

        #endregion Statics

        #region Fields

        /// <summary>
        /// Builder, index table and indexer for the build in progress. It is null until Start runs,
        /// and each Start call replaces it.
        /// </summary>
        private VideoFileCreatorSet _video_creator;

        #endregion Fields

        #region Properties 

        public VideoFileCreatorSet VideoFileCreatorWorkingSet { get => _video_creator; }

        /// <summary>
        /// False while no build set exists, otherwise whatever the builder reports.
        /// </summary>
        public bool IsBuilding
        {
            get
            {
                bool is_building = false;
                if(_video_creator != null)
                {
                    is_building = _video_creator.VideoFileBuilder.IsBuilding();
                }
                return is_building;
            }
        }

        /// <summary>
        /// Reads 320x240 before Start, and setting it before Start has no effect because there is
        /// no builder yet. Start then overwrites the size with its own argument.
        /// </summary>
        public Size OutputSize
        {
            get
            {
                Size size = new Size( 320, 240 );
                if(_video_creator != null)
                {
                    size = _video_creator.VideoFileBuilder.OutputSize;
                }
                return size;
            }
            set
            {
                if(_video_creator != null)
                {
                    _video_creator.VideoFileBuilder.OutputSize = value;
                }
            }
        }

        #endregion Properties

        #region Classes

        /// <summary>
        /// Groups the three objects that one build needs, so they are created and replaced
        /// together.
        /// </summary>
        public class VideoFileCreatorSet
        {
            public VideoBuilder VideoFileBuilder { get; set; }
            public VideoFileFrameIndexTable  VideoIndexTable { get; set; }
            public VideoFileIndexer VideoIndexer { get; set; }

            public VideoFileCreatorSet()
            {
                VideoFileBuilder = new VideoBuilder();
                VideoIndexTable = new VideoFileFrameIndexTable();
                VideoIndexer = new VideoFileIndexer();
            }
        }
        #endregion Classes

        #region Constructors, Destructors, Initializers


        public VideoBuilderAndIndexer()
        {

        }



        #endregion Constructors, Destructors, Initializers

        #region Public Methods

        /// <summary>
        /// if filename is not provided a guid name will be generated
        /// the filename will be appened with an .mp4 extension
        /// </summary>
        public bool Start( int cameraid, Size size, bool allow_upscaling, string output_path, string filename = "" )
        {
            // Replaces any earlier set, so a build still open on the old set can no longer be
            // reached through this instance.
            _video_creator = new VideoFileCreatorSet();

            bool success = _StartVideoBuild( cameraid, _video_creator, size, allow_upscaling, output_path, filename );

            return success;
        }

        private bool _StartVideoBuild( int cameraid, VideoFileCreatorSet video_creator, Size size, bool allow_upscaling, string output_path, string filename )
        {
            bool success = false;

            // The camera ID travels on the index table that EndVideoBuild later appends.
            video_creator.VideoIndexTable.CameraID = cameraid;

            // With no filename, the name is the camera ID, an underscore and the first 12
            // characters of a new GUID's default format. For camera 5 that is "5_" plus 8 hex
            // digits, a hyphen and 3 more hex digits, then ".mp4". A supplied name keeps only its
            // base name, so "clips/a.avi" becomes "a.mp4" inside output_path.
            if(string.IsNullOrEmpty( filename ))
            {
                filename = Path.Combine( output_path, cameraid.ToString() + "_" + Guid.NewGuid().ToString().Substring( 0, 12 ) + ".mp4" );
            }
            else
            {
                filename = Path.Combine( output_path, Path.GetFileNameWithoutExtension( filename ) + ".mp4" );
            }
            video_creator.VideoFileBuilder.VideoOutputFile = filename;
            video_creator.VideoFileBuilder.Codec = VideoBuilder.VideoBuilderCodec.MPEG4;
            _WriteToLog( LogActivityType.Information, "Begin build , " + video_creator.VideoFileBuilder.VideoOutputFile );
            video_creator.VideoFileBuilder.AllowUpscaling = allow_upscaling;
            video_creator.VideoFileBuilder.OutputSize = size;
            string error = string.Empty;
            success = video_creator.VideoFileBuilder.BeginStreamBuild( out error );
            return success;
        }

        /// <summary>
        /// Start must have run first, because _video_creator is null before that. The time is added
        /// to TimeIndex on every call after the builder call, and EndVideoBuild takes TotalFrames
        /// from that list's count, so each call counts as one frame in the index.
        /// </summary>
        public bool AddFrameToVideoBuild( byte[] image_data, DateTime frame_time, out int frame_count )
        {
            bool success = _video_creator.VideoFileBuilder.StreamBuildImagesAdd( image_data, out frame_count );
            _video_creator.VideoIndexTable.TimeIndex.Add( frame_time );
            return success;
        }

        public bool EndVideoBuild()
        {
            bool success = EndVideoBuild( new Dictionary<string, string>() );
            return success;
        }

        /// <summary>
        /// The index data is only written when the builder reports a clean finish; otherwise the
        /// builder's error text is logged and false is returned.
        /// </summary>
        public bool EndVideoBuild( Dictionary<string, string> additional_extended_data )
        {
            string error = string.Empty;
            bool success = _video_creator.VideoFileBuilder.StreamBuildComplete( out error );

            if(!success)
            {
                _WriteToLog( LogActivityType.Error, "Videobuilder error, " + error );
            }
            else
            {
                _video_creator.VideoIndexTable.TotalFrames = _video_creator.VideoIndexTable.TimeIndex.Count;
                _video_creator.VideoIndexTable.FPS = _video_creator.VideoFileBuilder.FrameRate;
                // Duration is frames divided by the builder's frame rate, rounded to one decimal;
                // for example 253 frames at a rate of 10 gives 25.3 seconds. A frame rate of zero
                // makes the decimal division throw DivideByZeroException.
                _video_creator.VideoIndexTable.DurationInSeconds = decimal.Round( (decimal)_video_creator.VideoIndexTable.TotalFrames / (decimal)_video_creator.VideoFileBuilder.FrameRate, 1 );
                _video_creator.VideoIndexTable.ExtendedData[new Constants().PLAYER.EXTENDEDDATAKEYS.CODEC] = _video_creator.VideoFileBuilder.Codec.ToString();
                _video_creator.VideoIndexTable.ExtendedData[new Constants().PLAYER.EXTENDEDDATAKEYS.RESOLUTION] = _video_creator.VideoFileBuilder.OutputSize.Width.ToString() + "x" + _video_creator.VideoFileBuilder.OutputSize.Height.ToString();
                _video_creator.VideoIndexTable.ExtendedData["fps"] = "10";
                // Caller entries are applied after the fixed keys, so they can replace codec,
                // resolution or fps.
                foreach(KeyValuePair<string, string> pair in additional_extended_data)
                {
                    _video_creator.VideoIndexTable.ExtendedData[pair.Key] = pair.Value;
                }
                // The overall result becomes the append's result, so a finished video whose index
                // fails to append still returns false.
                success = _video_creator.VideoIndexer.AppendIndex( _video_creator.VideoFileBuilder.VideoOutputFile, _video_creator.VideoIndexTable);
                if(!success)
                {
                    _WriteToLog( LogActivityType.Error, "Video index failed" );
                }
            }
            return success;
        }


        /// <summary>
        /// Closes the stream build but skips the whole index step, so no frame-time index is
        /// appended. Only a failing close writes a second log entry.
        /// </summary>
        public void TerminateVideoBuild()
        {
            _WriteToLog(LogActivityType.Error, "_TerminateVideoBuild", "Videobuilder Terminating");
            string error = string.Empty;
            bool success = _video_creator.VideoFileBuilder.StreamBuildComplete(out error);

            if (!success)
            {
                _WriteToLog(LogActivityType.Error, "_TerminateVideoBuild", _video_creator.VideoFileBuilder.VideoOutputFile + ", Videobuilder error, " + error);
            }
        }
        #endregion Public Methods
    }
}
