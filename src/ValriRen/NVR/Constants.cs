/*
 * Holds fixed strings and numbers as readonly fields in nested classes reached from one Constants
 * object, for example new Constants().DATABASE.FILENAMES.DATAFILENAMEMASK. These include format
 * strings, file and folder names, property keys, schema field names, size limits and PTZ protocol
 * labels. Each Constants builds its own nested objects. The folder properties, however, read and
 * write static fields, so a folder set through one instance is seen by every instance in the
 * process. The default log, config and database folders sit under the user's local application
 * data in ValriRen\NVR. The init folder defaults to the application's base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRen.NVR
{
    /// <summary>
    /// Names, formats and limits shared across the NVR code, read through nested upper-case groups.
    /// Folders are settable; a set folder is kept statically, so every new Constants sees it.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Static and computed once per process; the default log, config and database folders are
        /// built from it.
        /// </summary>
        static readonly string _root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ValriRen", "NVR");

        /// <summary>
        /// The group fields are readonly, so a group cannot be replaced, although its settable
        /// folders can still change.
        /// </summary>
        public readonly ApplicationConstants APPLICATION = new ApplicationConstants();
        public readonly PlayerConstants PLAYER = new PlayerConstants();
        public readonly DatabaseConstants DATABASE = new DatabaseConstants();
        public readonly BookmarkingConstants BOOKMARKING = new BookmarkingConstants();
        public readonly VideoCaptureConstants VIDEOCAPTURE = new VideoCaptureConstants();
        public readonly PTZConstants PTZ = new PTZConstants();

        public class ApplicationConstants
        {
            public readonly DateTimeDisplayConstants DATETIMEDISPLAY = new DateTimeDisplayConstants();
            public readonly FoldersConstants FOLDERS = new FoldersConstants();
            public readonly FilenamesConstants FILENAMES = new FilenamesConstants();
            public readonly WCFServiceConstants WCFSERVICE = new WCFServiceConstants();

            public class DateTimeDisplayConstants
            {
                /// <summary>
                /// .NET custom date formats: dddd and MMMM print the full weekday and month names
                /// in the current culture, and MMM prints the short month name.
                /// </summary>
                public readonly string DATE_LONG_DISPLAYFORMATSTRING = "dddd, dd MMMM yyyy";
                public readonly string DATE_SHORT_DISPLAYFORMATSTRING = "dd MMM yyyy";
                /// <summary>
                /// HH is a 24-hour clock and fff adds milliseconds.
                /// </summary>
                public readonly string DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING = "dd MMMM yyyy HH:mm:ss.fff";
                public readonly string TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING = "HH:mm:ss.fff";
                /// <summary>
                /// The FILESAFE formats use only digits and hyphens, with no ':' or '/', so their
                /// output can be part of a Windows file name.
                /// </summary>
                public readonly string DATE_SHORT_FILESAFE_FORMATSTRING = "yyyy-MM-dd";
                public readonly string TIME_WITH_SECONDS_FILESAFE_FORMATSTRING = "HH-mm-ss";
            }

            public class FoldersConstants
            {
                /// <summary>
                /// Static initialisers run once, when the class is first used. The setters below
                /// change these fields for every instance.
                /// </summary>
                static string _application_init_folder = AppDomain.CurrentDomain.BaseDirectory;
                static string _application_logs_folder = Path.Combine(_root, "Logs", "Application");
                static string _system_logs_folder = Path.Combine(_root, "Logs", "System");
                static string _system_config_folder = Path.Combine(_root, "Config");

                /// <summary>
                /// No validation: any string, including null, is stored as given.
                /// </summary>
                public string APPLICATION_INIT_FOLDER { get { return _application_init_folder; } set { _application_init_folder = value; } }
                public string APPLICATION_LOGS_FOLDER { get { return _application_logs_folder; } set { _application_logs_folder = value; } }
                public string SYSTEM_LOGS_FOLDER { get { return _system_logs_folder; } set { _system_logs_folder = value; } }
                public string SYSTEM_CONFIG_FOLDER { get { return _system_config_folder; } set { _system_config_folder = value; } }
            }

            public class FilenamesConstants
            {
                public readonly string APPLICATION_INIT_FILENAME = "application.ini";
            }

            public class WCFServiceConstants
            {
                /// <summary>
                /// Stored as an int port number; nothing here checks it against a configured port.
                /// </summary>
                public readonly int DEFAULT_NETWORK_PORT = 8100;
                // Compared with an upper-cased host name, so it is upper case.
                public readonly string GATEWAY_SUFFIX = "@GATEWAY";
            }
        }

        public class PlayerConstants
        {
            public readonly string KEY_EXTENDEDDATA = "exdata";
            public readonly ExtendedDataKeysConstants EXTENDEDDATAKEYS = new ExtendedDataKeysConstants();
            public readonly FolderPlayerConstants FOLDERPLAYER = new FolderPlayerConstants();

            public class ExtendedDataKeysConstants
            {
                /// <summary>
                /// Keys into a player's ExtendedData. DatabaseFolderPlayerUIHelper returns "N/A"
                /// for a key that has no value.
                /// </summary>
                public readonly string CAMERANAMES = "cameranames";
                public readonly string CODEC = "codec";
                public readonly string RESOLUTION = "resolution";
                public readonly string CREATEDBYUSER = "user";
                public readonly string DATECREATED = "created";
                public readonly string NOTES = "notes";
                public readonly string SITENAME = "sitename";
            }

            public class FolderPlayerConstants
            {
                /// <summary>
                /// The three INDEX_KEY values name the same three kinds of item that
                /// DatabaseFolderClipTables.Load builds for a database folder: a day-table
                /// collection, day-table records and data-file references.
                /// </summary>
                public readonly string FILENAME_INDEX = "folder.index";
                public readonly string BACKUP_CAMERAID_LIST = "backupcameraidlist";
                public readonly string DATE_RANGE = "daterange";
                public readonly string INDEX_KEY_DATAFILEREFERENCE = "datafilereference";
                public readonly string INDEX_KEY_DAYTABELRECORDS = "daytablerecords";
                public readonly string INDEX_KEY_DAYTABLECOLLECTION = "daytablecollection";
            }
        }

        public class DatabaseConstants
        {
            /// <summary>
            /// 5242880 = 5 × 1024 × 1024.
            /// </summary>
            public readonly int DATA_FILESIZE = 5242880;
            /// <summary>
            /// 104857600 = 100 × 1024 × 1024. DATAPATH_MINIMUM_SIZE below uses the same value, so
            /// the two limits are equal unless one is edited.
            /// </summary>
            public readonly int DATAPATH_MINIMUM_FREE_SPACE = 104857600;
            public readonly int DATAPATH_MINIMUM_SIZE = 104857600;
            /// <summary>
            /// Every value in this group is an instance field, so each Constants object holds its
            /// own copy, unlike the static folder fields.
            /// </summary>
            public readonly int MAXIMUMDATAFOLDERCOUNT = 1000;
            public readonly FilenamesConstants FILENAMES = new FilenamesConstants();
            public readonly BasicAttachedPropertiesConstants BASIC_ATTACHED_PROPERTIES = new BasicAttachedPropertiesConstants();
            public readonly DatabaseSchemasConstants DATABASESCHEMAS = new DatabaseSchemasConstants();
            public readonly VideoBufferingConstants VIDEO_BUFFERING = new VideoBufferingConstants();

            public class FilenamesConstants
            {
                /// <summary>
                /// Static like the application folders, so setting either database folder on one
                /// instance changes it for all.
                /// </summary>
                static string _masterrecord_folder = Path.Combine(_root, "Database", "Master");
                static string _video_database_folder = Path.Combine(_root, "Database", "Video");

                public string MASTERRECORD_FOLDER { get { return _masterrecord_folder; } set { _masterrecord_folder = value; } }
                public string VIDEO_DATABASE_FOLDER { get { return _video_database_folder; } set { _video_database_folder = value; } }

                // Two characters before '*' and a five-character extension: the file-name parsers count on both.
                public readonly string DATAFILENAMEMASK = "DF*.data";
                /// <summary>
                /// A number padded to 20 characters between the mask's two-character prefix and
                /// five-character extension gives a 27-character data file name (2 + 20 + 5).
                /// </summary>
                public readonly int DATAFILENAMEPADDINGCOUNT = 20;
                // Starts with DATAPATH_FOLDER_PREFIX, so the datapath search finds the folders it makes.
                public readonly string DATAFOLDERMASK = "DP*";
                /// <summary>
                /// DATAFOLDERMASK above depends on this prefix, so the two change together.
                /// </summary>
                public readonly string DATAPATH_FOLDER_PREFIX = "DP";
                public readonly string DATAPATH_SYSTEM_FILENAME = "system.cfg";
                public readonly string DATAFILE_INDEX_FILENAME = "index.mdb";
                /// <summary>
                /// The master record and its backup differ only in extension (.bin and .bak), so a
                /// search on the base name matches both.
                /// </summary>
                public readonly string MASTERRECORD_FILENAME = "masterindex.bin";
                public readonly string MASTERRECORD_BACKUPFILENAME = "masterindex.bak";
            }

            public class BasicAttachedPropertiesConstants
            {
                public readonly ResultConstants RESULT = new ResultConstants();
                public readonly SystemTableConstants SYSTEMTABLE = new SystemTableConstants();

                // IOResult reads and writes "data".
                public class ResultConstants
                {
                    /// <summary>
                    /// Same text as SYSTEMTABLE.DATA but a separate field, so the two keys can
                    /// diverge without touching each other's users.
                    /// </summary>
                    public readonly string DATA = "data";
                }

                public class SystemTableConstants
                {
                    public readonly string DATA = "data";
                }
            }

            public class DatabaseSchemasConstants
            {
                public readonly TblDatapathFileInfoConstants TBL_DATAPATHFILEINFO = new TblDatapathFileInfoConstants();

                public class TblDatapathFileInfoConstants
                {
                    /// <summary>
                    /// Each start and end time has a companion field name for milliseconds, so time
                    /// columns come in pairs.
                    /// </summary>
                    public readonly string NAME = "tbl_datapathfileinfo";
                    public readonly string FLD_ID = "ID";
                    public readonly string FLD_CAMERANUMBER = "CameraNumber";
                    public readonly string FLD_STARTTIME = "StartTime";
                    public readonly string FLD_STARTTIME_MILLISECONDS = "StartTimeMilliseconds";
                    public readonly string FLD_ENDTIME = "EndTime";
                    public readonly string FLD_ENDTIME_MILLISECONDS = "EndTimeMilliseconds";
                    public readonly string FLD_TOTALFRAMES = "TotalFrames";
                    public readonly string FLD_CODEC = "Codec";
                    public readonly string FLD_FRAMESIZE = "FrameSize";
                    public readonly string FLD_FILESIZE = "FileSize";
                    public readonly string FLD_DATAFILENAME = "DataFileName";
                    public readonly string FLD_DATAFILE_TYPE = "DataFileType";
                }
            }

            // The names VideoBuildCompartment gives a finished video file's properties.
            public class VideoBufferingConstants
            {
                /// <summary>
                /// Every name carries the "vfile_" prefix.
                /// </summary>
                public readonly string BUFFER_DB_ID = "vfile_bufferdbid";
                public readonly string OUTPUT_FILENAME = "vfile_outputname";
                public readonly string STARTTIME = "vfile_starttime";
                public readonly string ENDTIME = "vfile_endtime";
                public readonly string TOTAL_FRAMES = "vfile_frames";
                public readonly string RESOLUTION = "vfile_resolution";
                public readonly string CAMERAID = "vfile_cameraid";
                public readonly string CODEC = "vfile_codec";
                public readonly string FILESIZE = "vfile_filesize";
            }
        }

        public class BookmarkingConstants
        {
            /// <summary>
            /// Bookmark property keys, all in lower case.
            /// </summary>
            public readonly string COPY_TO_PATH = "copytopath";
            public readonly string CREATE_DELAY = "createdelay";
            public readonly string DOWNLOAD_DELAY = "downloaddelay";
            public readonly string DOWNLOAD_ONLY = "downloadonly";
            public readonly string UPLOAD_ONLY = "uploadonly";
            public readonly string HANDLER_TYPE = "handlertype";
            public readonly string ONCOMPLETED_HANDLER_TYPE = "oncompletedhandlertype";
            public readonly string LOCAL_PATH = "localpath";
            public readonly string OUTPUT_FILENAME = "outputfilename";
            /// <summary>
            /// This key is paired with the "v2" value on the next line.
            /// </summary>
            public readonly string VERSION2_BOOKMARK_XFER_IDENT_KEY = "xferident";
            public readonly string VERSION2_BOOKMARK_XFER_IDENT_VALUE = "v2";
            public readonly InterfaceConstants INTERFACE = new InterfaceConstants();

            public class InterfaceConstants
            {
                /// <summary>
                /// The ALLOW_ and CAN_BE_ entries and the two BUTTON_ACTION_KEY entries are
                /// property keys. The DISPLAYTEXT values are the button captions themselves.
                /// </summary>
                public readonly string ALLOW_COPY_TO = "allowcopyto";
                public readonly string ALLOW_GOTO_INCIDENT = "allowgotoincident";
                public readonly string ALLOW_MULTIPLE_CAMERAS = "allowmultiplecameras";
                public readonly string ALLOW_VIEW_CONTAININGFOLDER = "allowviewcontainingfolder";
                public readonly string ALLOW_VIEW_DEFAULTPLAYER = "allowviewdefaultplayer";
                public readonly string ALLOW_VIEW_SGPLAYER = "allowviewsgplayer";
                public readonly string CAN_BE_DOWNLOADED = "canbedownloaded";
                public readonly string BUTTON_ACTION_KEY_STARTMESSAGE = "buttonstartmessage";
                public readonly string BUTTON_ACTION_KEY_CANCELMESSAGE = "buttoncancelmessage";
                public readonly string DISPLAYTEXT_START = "Start";
                public readonly string DISPLAYTEXT_GETCLIP = "Get Clip";
                public readonly string DISPLAYTEXT_CANCEL = "Cancel";
            }
        }

        public class VideoCaptureConstants
        {
            /// <summary>
            /// Device and image-frame groups; each has its own nested PropertiesConstants class
            /// with a separate set of keys.
            /// </summary>
            public readonly DeviceConstants DEVICE = new DeviceConstants();
            public readonly ImageFrameConstants IMAGEFRAME = new ImageFrameConstants();

            public class DeviceConstants
            {
                // Post-record in whole seconds, pre-record in seconds; the first item of each is none.
                public readonly List<int> VALUES_POSTRECORD_SECONDS = new List<int>() { 0, 1, 2, 5, 10, 15, 20, 30, 60 };
                /// <summary>
                /// Half-second steps up to 2, then whole seconds up to 5, which is why the list
                /// holds doubles. Each instance builds its own lists, and the lists can be changed,
                /// so adding to one instance's list leaves the others unchanged.
                /// </summary>
                public readonly List<double> VALUES_PRERECORD_SECONDS = new List<double>() { 0, 0.5, 1, 1.5, 2, 3, 4, 5 };
                public readonly PropertiesConstants PROPERTIES = new PropertiesConstants();

                // WindowCameraSetup reads "active", "cameranumber", "keepaspect" and "encoder" as literals.
                public class PropertiesConstants
                {
                    public readonly string ACTIVE = "active";
                    public readonly string CAMERA_NUMBER = "cameranumber";
                    public readonly string CAMERA_NAME = "cameraname";
                    public readonly string MAINTAIN_ASPECT_RATIO = "keepaspect";
                    public readonly string ENCODER = "encoder";
                    public readonly string ENCODER_CHANNEL = "encoderchannel";
                    public readonly string MAC_ADDRESS = "macaddress";
                    public readonly string ONVIF_URI = "onvifuri";
                    /// <summary>
                    /// The key under which a protocol label from PTZConstants.PROTOCOLS is stored
                    /// for a device.
                    /// </summary>
                    public readonly string PTZ = "ptzprotocol";
                    public readonly string PTZ_ADDRESS = "ptzaddress";
                    /// <summary>
                    /// Has the PTZ key as its prefix, so code that matches keys by prefix rather
                    /// than whole name would see both.
                    /// </summary>
                    public readonly string PTZ_PROTOCOL_CONFIG = "ptzprotocolconfig";
                    public readonly string SNAPSHOT = "snapshot";
                    public readonly string AUDIO_RECORDINGON = "audiorecordingon";
                }
            }

            public class ImageFrameConstants
            {
                public readonly PropertiesConstants PROPERTIES = new PropertiesConstants();

                // Lower case: ImageStatisticsFilter compares lower-cased names, FPSFilter reads "fps".
                public class PropertiesConstants
                {
                    public readonly string FPS = "fps";
                    /// <summary>
                    /// FPS_ALL and CONNECTIONATTEMPTS_ALL extend their base names with "_all", and
                    /// CONNECTIONATTEMPTS_SINCELAST with "_sincelast".
                    /// </summary>
                    public readonly string FPS_ALL = "fps_all";
                    public readonly string FRAMESIZE = "framesize";
                    public readonly string BITRATE_FROMFFMPEG = "bitrate_ffmpeg";
                    public readonly string CONNECTIONATTEMPTS_ALL = "connectionattempts_all";
                    public readonly string CONNECTIONATTEMPTS_SINCELAST = "connectionattempts_sincelast";
                    public readonly string MOTION_CAMERASLIST = "motion_cameraslist";
                    public readonly string MOTION_DETECTED = "motion_detected";
                    public readonly string PRE_MASKED_IMAGE = "pre_masked_image";
                    public readonly string RESOLUTION_VIRTUAL_DECODED = "resolution_virtual_decoded";
                    public readonly string VIDEOLOSS = "videoloss";
                    public readonly string VIRTUAL_CAMERA_RESTART = "virtual_camera_restart";
                }
            }
        }

        public class PTZConstants
        {
            public readonly ProtocolsConstants PROTOCOLS = new ProtocolsConstants();
            public readonly ConfigurationFileExtentionsConstants CONFIGURATION_FILE_EXTENTIONS = new ConfigurationFileExtentionsConstants();

            // Shown in the camera setup list and stored as the device's PTZ property; each must be distinct.
            public class ProtocolsConstants
            {
                /// <summary>
                /// These labels are also the stored values, so renaming one would make it differ
                /// from the value already stored on devices set up earlier.
                /// </summary>
                public readonly string PTZ_PROTOCOL_NONE = "None";
                public readonly string PTZ_PROTOCOL_ONVIF = "ONVIF";
                /// <summary>
                /// The Pelco RS485 and IP variants differ only in their bracketed suffix, which is
                /// what keeps them distinct.
                /// </summary>
                public readonly string PTZ_PROTOCOL_RS485PELCOD = "Pelco D (RS485)";
                public readonly string PTZ_PROTOCOL_RS485PELCOP = "Pelco P (RS485)";
                public readonly string PTZ_PROTOCOL_RS485PELCOD_IP = "Pelco D (IP)";
                public readonly string PTZ_PROTOCOL_RS485PELCOP_IP = "Pelco P (IP)";
                public readonly string PTZ_PROTOCOL_ACTI_IP = "ACTi (IP)";
                public readonly string PTZ_PROTOCOL_HTTP_GENERIC = "HTTP Generic";
            }

            // Without the dot: the caller builds "*." + extension.
            public class ConfigurationFileExtentionsConstants
            {
                /// <summary>
                /// Prefixed as the note above says, this gives the pattern "*.httpptz".
                /// </summary>
                public readonly string HTTP_PTZ = "httpptz";
            }
        }
    }
}
