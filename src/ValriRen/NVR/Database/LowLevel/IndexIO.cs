/*
 * Keeps OleDb connections to an index database file, one per data path, and adds, edits, deletes
 * and lists data file records through them, next to a newer on-disk format handled by
 * V2DataFileFormat. Each public call takes a data path, which _ValidatDataPath trims and
 * upper-cases so it can serve as the key for both the connection cache and the add-query cache.
 * _BeginAction then returns the cached connection, or opens one if the index file exists. Adding a
 * record also needs _InitializeDataPathTable, which loads the insert query and field schema for
 * the table onto that shared connection. Listings merge legacy index entries with files found in
 * the newer format.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using ValriRen.Database;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.XML.Binary;

namespace ValriRen.NVR.Database.LowLevel
{
    public partial class IndexIO : LoggingBase
    {
        /// <summary>
        /// One data file record as stored in the file info table. _ConvertFromDataRow fills it from
        /// a row, and _ConvertToHastableRecord turns it back into a record that leaves DBRecordID
        /// out.
        /// </summary>
        [Serializable]
        public class DatafileInfo
        {
            public int DBRecordID { get; set; }
            public DatafileTypes FileType { get; set; }
            public int CameraNumber { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public int TotalFrames { get; set; }
            public byte Codec { get; set; }
            public string FrameSize { get; set; }
            public long FileSize { get; set; }
            public string Datafilename { get; set; }
            public string FreeSpaceReservationKey { get; set; }
            /// <summary>
            /// One-line text for logs. Camera number, frame count, codec and frame size are left
            /// out, and both times use the shared display format with milliseconds.
            /// </summary>
            public override string ToString()
            {
                string strstr = "RecordID : " + DBRecordID + ", " +
                                "Datafile name : " + Datafilename + ", " +
                                "Filesize : " + FileSize + " , " +
                                "File Type : " + FileType + ", " +
                                "StartTime : " + StartTime.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + ", " +
                                "EndTime : " + EndTime.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);

                return strstr;
            }
            /// <summary>
            /// Maps display labels to text values, without FileSize. Codec MPEG4 shows as "MPEG4"
            /// and every other byte value shows as "H264", so an unknown codec is also reported as
            /// H264.
            /// </summary>
            public Dictionary<string, string> ToDictionary()
            {
                Dictionary<string, string> info = new Dictionary<string, string>();
                info["RecordID"] = DBRecordID.ToString();
                info["File Type"] = FileType.ToString();
                info["CameraID"] = CameraNumber.ToString();
                info["Start Time"] = StartTime.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);
                info["End Time"] = EndTime.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);
                info["Total Frames"] = TotalFrames.ToString();
                info["Codec"] = Codec == DatafileCodecs.MPEG4 ? "MPEG4" : "H264";
                info["Frame Size"] = FrameSize;
                info["File Name"] = Datafilename;
                return info;
            }
        }
        [Serializable]
        public class SystemTable
        {
            public string DatabaseID { get; set; }
            public int DatapathID { get; set; }
            public long MaximumSize { get; set; }
            public long UsedSpace { get; set; }
            public long PlaceHoldersExist { get; set; }
            public BasicPropertyBag Properties { get; set; }
            /// <summary>
            /// Properties starts as an empty bag so values can be set without a null check.
            /// DatabaseID stays null until it is assigned.
            /// </summary>
            public SystemTable()
            {
                DatapathID = 0;
                Properties = new BasicPropertyBag();
            }
            /// <summary>
            /// Returns the object produced by Serialize.CloneObject, cast to SystemTable. A result
            /// of any other type throws InvalidCastException.
            /// </summary>
            public SystemTable Copy()
            {
                Serialize sclient = new Serialize();
                SystemTable ret = (SystemTable) sclient.CloneObject(this);
                return ret;
            }
            public override string ToString()
            {
                string ret = "DatabaseID:" + DatabaseID + ", " +
                             "DatapathID:" + DatapathID + ", " +
                             "MaximumSize:" + MaximumSize + ", " +
                             "UsedSpace:" + UsedSpace;
                return ret;
            }
        }
        /// <summary>
        /// Snapshot of one insert query and its field-to-OleDbType schema, stored per table and
        /// data path so BuildAddQuery runs once per key. The constructor copies the schema entries
        /// into its own dictionary, so later changes to the caller's dictionary do not reach the
        /// cache.
        /// </summary>
        private class OleDBAddQueryCache
        {
            public string QueryString { get; set; }
            public Dictionary<string, OleDbType> FieldsSchema
            {
                // Adds or overwrites the given keys but never removes existing ones. Assigning a
                // smaller schema therefore leaves the old fields in place.
                set
                {
                    foreach (string key in value.Keys)
                    {
                        _FieldsSchema[key] = value[key];
                    }
                }
                // Hands out the internal dictionary itself, not a copy. Changes made through the
                // returned reference change the cached schema.
                get
                {
                    Dictionary<string, OleDbType> ret = _FieldsSchema;
                    return ret;
                }
            }
            Dictionary<string, OleDbType> _FieldsSchema = new Dictionary<string, OleDbType>();
            public OleDBAddQueryCache(string query, Dictionary<string, OleDbType> schema)
            {
                QueryString = query;
                foreach (string key in schema.Keys)
                {
                    _FieldsSchema[key] = schema[key];
                }
            }
        }
        private class OpenedDataConnection
        {
            public OleDbWrapperEx Database { get; set; }
        }
        public string DatabaseIdentification { get; set; }
        /// <summary>
        /// When this is empty, GetDatapathIndexDBFileNamePath falls back to the default index file
        /// name from the constants.
        /// </summary>
        public string CustomDBIndexFilename { get; set; }
        Constants _constants = new Constants();
        /// <summary>
        /// Open connections keyed by the normalized data path. _OpenDataPathConnection adds entries
        /// and only CloseConnection removes them.
        /// </summary>
        Dictionary<string, OpenedDataConnection> _dbconnection_paths = new Dictionary<string, OpenedDataConnection>();
        /// <summary>
        /// Insert query snapshots keyed by "[table type]" plus the normalized path. Entries are
        /// never removed, so they outlive CloseConnection and are reused when the path is opened
        /// again.
        /// </summary>
        Dictionary<string, OleDBAddQueryCache> _query_cache = new Dictionary<string, OleDBAddQueryCache>();
        public IndexIO()
        {
            DatabaseIdentification = string.Empty;
            CustomDBIndexFilename = string.Empty;
        }
        /// <summary>
        /// The order of steps matters. The path is normalized and the connection opened first,
        /// because _InitializeDataPathTable looks the connection up by the normalized path and
        /// fails if none is cached. The normalized path is handed back through ref.
        /// </summary>
        bool _BeginAdd(ref string datapath, Type table, out OleDbWrapperEx db)
        {
            db = null;
            bool ret = false;

            ret = _BeginAction(ref datapath, out db);

            if (ret)
            {
                ret = _InitializeDataPathTable(datapath, table);
            }

            if (!ret)
            {
                _WriteToLog(LogActivityType.Error, "_BeginAdd, Failed");
            }
            return ret;
        }
        /// <summary>
        /// Inserts one file info row. The DatafileInfo query and schema are loaded onto the shared
        /// connection just before db.Add, so a query left there for another table is not used. On
        /// failure it returns false and logs the wrapper's error text. The argument's DBRecordID is
        /// not updated; GetLastAutoIncrementedIDValue reads the new ID.
        /// </summary>
        public bool Add(string datapath, DatafileInfo datafile_info)
        {
            OleDbWrapperEx db;
            bool ret = _BeginAdd(ref datapath, datafile_info.GetType(), out db);
            if (ret)
            {
                Hashtable record = _ConvertToHastableRecord(datafile_info);
                ret = db.Add(record);
                if (!ret)
                {
                    _WriteToLog(LogActivityType.Error, "Add, OleDBError[DatafileInfo], " + db.ErrorMessage);
                }
            }
            return ret;
        }
        /// <summary>
        /// Closes and forgets the cached connection, so the next call for this path opens the index
        /// file again. Empty paths and paths with no connection are ignored. Cached add queries for
        /// the path are kept.
        /// </summary>
        public void CloseConnection(string datapath)
        {
            bool ret = _ValidatDataPath(ref datapath);
            if (ret)
            {
                if (_dbconnection_paths.ContainsKey(datapath))
                {
                    OleDbWrapperEx db = _dbconnection_paths[datapath].Database;
                    db.CloseConnection();
                    _dbconnection_paths.Remove(datapath);
                }
            }
        }
        /// <summary>
        /// Example: " d:\video " becomes "D:\VIDEO", so differently spelled paths share one
        /// connection and one query cache entry. Null or empty input logs an error and leaves the
        /// string unchanged.
        /// </summary>
        bool _ValidatDataPath(ref string datapath)
        {
            bool ret = false;
            if (!string.IsNullOrEmpty(datapath))
            {
                datapath = datapath.Trim().ToUpper(); //<< this is important to keep caches
                ret = true;
            }
            else
            {
                _WriteToLog(LogActivityType.Error, "_ValidatDataPath, DataPath parameter empty");
            }
            return ret;
        }
        /// <summary>
        /// The validation result is overwritten; an empty path still reaches Directory.Exists,
        /// which returns false for it. The folder is checked as spelled: the upper-cased cache key
        /// names no folder on a case-sensitive file system.
        /// </summary>
        public bool Exists(string datapath)
        {
            string key = datapath;
            bool ret = _ValidatDataPath(ref key);
            try
            {
                ret = Directory.Exists(datapath);
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Expects an already normalized path and returns its cached connection, or opens a new
        /// one. A connection is cached only after OpenConnection returns without throwing. A
        /// missing index file or an exception returns null and caches nothing, so the next call
        /// tries again.
        /// </summary>
        OleDbWrapperEx _OpenDataPathConnection(string datapath)
        {
            OleDbWrapperEx db = null;
            try
            {
                if (!_dbconnection_paths.ContainsKey(datapath))
                {
                    db = new OleDbWrapperEx();
                    db.DatabaseFile = GetDatapathIndexDBFileNamePath(datapath);
                    if (File.Exists(db.DatabaseFile))
                    {
                        db.OpenConnection();
                        _dbconnection_paths[datapath] = new OpenedDataConnection();
                        _dbconnection_paths[datapath].Database = db;
                    }
                    else
                    {
                        _WriteToLog(LogActivityType.Error, "_OpenDataPathConnection, Index file not found.");
                        db = null;
                    }
                }
                else
                {
                    db = _dbconnection_paths[datapath].Database;
                }
            }
            catch (Exception ex)
            {
                _WriteToLog(LogActivityType.Error, "_OpenDataPathConnection, " + ex.Message);
                db = null;
            }
            return db;
        }
        /// <summary>
        /// Loads a table's insert query onto the path's cached connection. The first call for a key
        /// builds it: for DatafileInfo, BuildAddQuery gets a record filled with filler values, and
        /// the resulting query text and field types are stored in _query_cache. For SystemTable an
        /// empty entry is stored without touching the database. Later calls copy the stored query
        /// and schema back onto the connection. Any other type returns false.
        /// </summary>
        bool _InitializeDataPathTable(string datapath, Type table)
        {
            bool ret = false;
            OleDbWrapperEx cached_conn = null;
            if (_dbconnection_paths.ContainsKey(datapath))
            {
                cached_conn = _dbconnection_paths[datapath].Database;
            }
            else
            {
                _WriteToLog(LogActivityType.Error, "_InitializeDataPathTable, No existing OleDb connection found, " + table);
            }

            if (cached_conn != null)
            {
                // Key example: "[ValriRen.NVR.Database.LowLevel.IndexIO+DatafileInfo]D:\VIDEO",
                // since Type.ToString gives the full name of the nested class.
                string key = "[" + table + "]" + datapath;
                if (!_query_cache.ContainsKey(key))
                {
                    if (table == typeof(SystemTable))
                    {
                        ret = true;
                    }
                    else if (table == typeof(DatafileInfo))
                    {
                        // Every column gets a typed value, so the record passed to BuildAddQuery
                        // has the same column set that _ConvertToHastableRecord produces for real
                        // rows.
                        DatafileInfo d = new DatafileInfo();
                        d.Codec = DatafileCodecs.MPEG4;
                        d.Datafilename = "NA";
                        d.StartTime = new DateTime(1900, 1, 1, 0, 0, 1);
                        d.FileSize = _constants.DATABASE.DATA_FILESIZE;
                        d.FrameSize = "NA";
                        d.TotalFrames = 0;
                        d.EndTime = new DateTime(1900, 1, 1, 0, 0, 1);
                        Hashtable record = _ConvertToHastableRecord(d);
                        ret = cached_conn.BuildAddQuery(_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME, record);
                    }

                    if (ret && table == typeof(SystemTable))
                    {
                        _query_cache[key] = new OleDBAddQueryCache(string.Empty,
                            new Dictionary<string, OleDbType>());
                    }
                    else if (ret)
                    {
                        _query_cache[key] = new OleDBAddQueryCache(cached_conn.QueryString, cached_conn.FieldsSchema);
                    }
                    if (!ret)
                    {
                        _WriteToLog(LogActivityType.Error,
                            "_InitializeDataPathTable, BuildAddQuery failed, " + table + ", " +
                            cached_conn.ErrorMessage);
                    }
                }
                else
                {
                    // Restoring on every call keeps the connection's query matched to this table,
                    // even if another table's query was loaded onto the same connection since the
                    // last add.
                    cached_conn.QueryString = _query_cache[key].QueryString;
                    cached_conn.FieldsSchema = _query_cache[key].FieldsSchema;
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Maps a DatafileInfo to column name/value pairs for Add and Edit. Times are written with
        /// DateTime.ToString(), which uses the current culture and drops fractions of a second, so
        /// the milliseconds go to their own columns as "fff" text. For 10:15:30.250 the time column
        /// gets the culture's text for 10:15:30 and the milliseconds column gets "250". DBRecordID
        /// is not included.
        /// </summary>
        Hashtable _ConvertToHastableRecord(DatafileInfo datafile_info)
        {
            Hashtable record = new Hashtable();
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CAMERANUMBER] = datafile_info.CameraNumber;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME] = datafile_info.StartTime.ToString();
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME_MILLISECONDS] = datafile_info.StartTime.ToString("fff");
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME] = datafile_info.EndTime.ToString();
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME_MILLISECONDS] = datafile_info.EndTime.ToString("fff");
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_TOTALFRAMES] = datafile_info.TotalFrames;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CODEC] = datafile_info.Codec;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FRAMESIZE] = datafile_info.FrameSize;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FILESIZE] = datafile_info.FileSize;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILENAME] = datafile_info.Datafilename;
            record[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE] = (byte) datafile_info.FileType;
            return record;
        }
        /// <summary>
        /// _BeginCreate, _BeginFind, _BeginEdit and _BeginDelete only wrap _BeginAction; they
        /// differ only in the message logged when it fails.
        /// </summary>
        bool _BeginCreate(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;
            bool ret = false;

            ret = _BeginAction(ref datapath, out db);

            if (!ret)
            {
                _WriteToLog(LogActivityType.Error, "_BeginCreate, Failed");
            }
            return ret;
        }
        /// <summary>
        /// Normalizes the path, which the caller sees through ref, and gets the cached or newly
        /// opened connection. Returns false with db set to null when the path is empty or the index
        /// file cannot be opened.
        /// </summary>
        bool _BeginAction(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;
            bool ret = false;
            ret = _ValidatDataPath(ref datapath);

            if (ret)
            {
                db = _OpenDataPathConnection(datapath);
                if (db != null)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                    _WriteToLog(LogActivityType.Error, "_BeginAction, DB Error");
                }
            }
            return ret;
        }
        /// <summary>
        /// Checks the file directly, without opening or caching a connection. Any exception from
        /// File.Exists counts as absent.
        /// </summary>
        public bool DataPathIndexDBFileExists(string datapath)
        {
            bool ret = false;
            string filenamepath = GetDatapathIndexDBFileNamePath(datapath);
            try
            {
                ret = File.Exists(filenamepath);
            }
            catch (Exception)
            {
            }
            return ret;
        }
        /// <summary>
        /// Uses the path as given, not normalized. With no custom name, "D:\VIDEO" gives D:\VIDEO
        /// combined with the default index file name from the constants.
        /// </summary>
        public string GetDatapathIndexDBFileNamePath(string datapath)
        {
            string filenamepath = Path.Combine(datapath, string.IsNullOrEmpty(CustomDBIndexFilename)
                ? _constants.DATABASE.FILENAMES.DATAFILE_INDEX_FILENAME
                : CustomDBIndexFilename);
            return filenamepath;
        }
        bool _BeginFind(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;
            bool ret = false;

            ret = _BeginAction(ref datapath, out db);

            if (!ret)
            {
                _WriteToLog(LogActivityType.Error, "_BeginFind, Failed");
            }
            return ret;
        }
        bool _BeginEdit(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;
            bool ret = false;
            ret = _BeginAction(ref datapath, out db);
            if (!ret)
            {
                _WriteToLog(LogActivityType.Error, "_BeginEdit, Failed");
            }
            return ret;
        }
        bool _BeginDelete(ref string datapath, out OleDbWrapperEx db)
        {
            db = null;
            bool ret = false;

            ret = _BeginAction(ref datapath, out db);

            if (!ret)
            {
                _WriteToLog(LogActivityType.Error, "_BeginDelete, Failed");
            }
            return ret;
        }
        /// <summary>
        /// Reads the wrapper's last auto-increment value on this path's connection and casts it to
        /// int. Only a value above zero counts as success; otherwise record_id holds that value and
        /// false is returned. When the connection cannot be opened, record_id stays -1.
        /// </summary>
        public bool GetLastAutoIncrementedIDValue(string data_path, out int record_id)
        {
            OleDbWrapperEx db = null;
            record_id = -1;
            bool ret = _BeginAction(ref data_path, out db);
            if (ret)
            {
                record_id = (int)db.GetLastAutoIncrement();
                if (record_id > 0)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                    _WriteToLog(LogActivityType.Error, "GetLastAutoIncrementedIDValue, Failed, " + db.ErrorMessage);
                }
            }
            else
            {
                _WriteToLog(LogActivityType.Error, "GetLastAutoIncrementedIDValue, Failed");
            }
            return ret;
        }
        /// <summary>
        /// Collects record IDs with legacy entries first. A legacy file adds the first row's ID
        /// only when its lookup succeeds and returns at least one row; failed lookups are skipped
        /// without a log entry. The IDs found in the newer format follow.
        /// </summary>
        public int[] GetDataFileRecordID(string data_pathname, DatafileTypes[] datafiletypes)
        {
            V2DataFileFormat datafilelocator = new V2DataFileFormat();

            // get legacy files
            string[] legacy_datafiles = datafilelocator.FindLegacyFiles(data_pathname);
            List<int> legacy_records = new List<int>();
            foreach (string datafile in legacy_datafiles)
            {
                IOResult ioresult = GetDataFileByNameFromLegacyIndex(data_pathname, datafile);
                if (ioresult.IsSuccess)
                {
                    DatafileInfo[] data_info = ioresult.GetDataProperty(new DatafileInfo[0]);
                    if (data_info.Length > 0)
                    {
                        legacy_records.Add(data_info[0].DBRecordID);
                    }
                }
            }

            List<int> all_datafile_id = new List<int>();
            if (legacy_records.Count > 0)
            {
                all_datafile_id.AddRange(legacy_records.ToArray());
            }
            all_datafile_id.AddRange(datafilelocator.FindDataFileID(data_pathname, datafiletypes));
            return all_datafile_id.ToArray();
        }
        /// <summary>
        /// Lists data files from both storage styles and totals their sizes. Placeholders add to
        /// "freespace" and every other type to "usedspace": a 100-byte data file plus a 50-byte
        /// placeholder gives usedspace 100 and freespace 50. The type filter goes only to the
        /// newer-format search, so legacy files are listed whatever their type. The result is
        /// marked successful even when nothing was found.
        /// </summary>
        public IOResult GetDataFile(string data_pathname, DatafileTypes[] datafiletypes)
        {
            DatafileInfo[] final_datafile_info = new DatafileInfo[0];
            V2DataFileFormat datafilelocator = new V2DataFileFormat();
            IOResult ioresult = new IOResult();
            long used_space = 0;
            long free_space = 0;

            // collect file names
            List<string> filenames = new List<string>();


            // get legacy files
            string[] legacy_datafiles = datafilelocator.FindLegacyFiles(data_pathname);
            List<DatafileInfo> all_datafile_info = new List<DatafileInfo>();
            foreach (string datafile in legacy_datafiles)
            {
                ioresult = GetDataFileByNameFromLegacyIndex(data_pathname, datafile);
                if (ioresult.IsSuccess)
                {
                    DatafileInfo[] data_info = ioresult.GetDataProperty(new DatafileInfo[0]);
                    if (data_info.Length > 0)
                    {
                        all_datafile_info.Add(data_info[0]);
                        filenames.Add(data_info[0].Datafilename);
                        if (data_info[0].FileType == DatafileTypes.Placeholder)
                        {
                            free_space += data_info[0].FileSize;
                        }
                        else
                        {
                            used_space += data_info[0].FileSize;
                        }
                    }
                }
            }

            // scan for new format
            final_datafile_info = new DatafileInfo[0];
            datafilelocator.FindDataFile(data_pathname, datafiletypes, out final_datafile_info);
            if (final_datafile_info.Length > 0)
            {
                all_datafile_info.AddRange(final_datafile_info);
                foreach (DatafileInfo fileinfo in final_datafile_info)
                {
                    filenames.Add(fileinfo.Datafilename);
                    if (fileinfo.FileType == DatafileTypes.Placeholder)
                    {
                        free_space += fileinfo.FileSize;
                    }
                    else
                    {
                        used_space += fileinfo.FileSize;
                    }
                }
            }
            ioresult.Properties.Set(_constants.DATABASE.BASIC_ATTACHED_PROPERTIES.RESULT.DATA, all_datafile_info.ToArray());
            ioresult.Properties.Set("usedspace", used_space);
            ioresult.Properties.Set("freespace", free_space);
            ioresult.Properties.Set("filenames", filenames);
            ioresult.Set(true);
            return ioresult;
        }
        /// <summary>
        /// Answers from LegacyDateCache without opening a connection. A null or empty path gives
        /// false.
        /// </summary>
        public bool FindDateExists(string data_pathname, DateTime date)
        {
            bool ret = false;
            if (!string.IsNullOrEmpty(data_pathname))
            {
                ret = LegacyDateCache.Exists(data_pathname, date);
            }
            return ret;
        }
        /// <summary>
        /// Builds a DatafileInfo from a file info row and adds the milliseconds columns to the
        /// start and end times, reversing _ConvertToHastableRecord. A null camera number becomes
        /// -1. Any other null, or a column of an unexpected type, throws inside the try, which logs
        /// the error and returns false with datafile_info partly filled rather than null.
        /// </summary>
        bool _ConvertFromDataRow(DataRow dr, out DatafileInfo datafile_info)
        {
            datafile_info = null;
            bool ret = false;
            try
            {
                datafile_info = new DatafileInfo();
                datafile_info.DBRecordID = (int)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID];
                datafile_info.CameraNumber =
                    (int)
                        (dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CAMERANUMBER] ==
                         DBNull.Value
                            ? -1
                            : dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CAMERANUMBER]);
                datafile_info.Codec = (byte)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_CODEC];
                datafile_info.Datafilename =
                    (string)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILENAME];
                datafile_info.EndTime = (DateTime)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME];
                datafile_info.FileSize =
                    Convert.ToInt64(dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FILESIZE]);
                datafile_info.FileType =
                    (DatafileTypes)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_DATAFILE_TYPE];
                datafile_info.FrameSize =
                    (string)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_FRAMESIZE];
                datafile_info.StartTime =
                    (DateTime)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME];
                datafile_info.TotalFrames =
                    (int)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_TOTALFRAMES];
                datafile_info.StartTime = datafile_info.StartTime.AddMilliseconds(
                    (int)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_STARTTIME_MILLISECONDS]);
                datafile_info.EndTime = datafile_info.EndTime.AddMilliseconds(
                    (int)dr[_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ENDTIME_MILLISECONDS]);
                ret = true;
            }
            catch (Exception ex)
            {
                _WriteToLog(LogActivityType.Error, "_ConvertFromDataTable[DatafileInfo], " + ex.Message);
            }
            return ret;
        }
        /// <summary>
        /// Deletes the legacy index row with this ID only when V2DataFileFormat reports no
        /// newer-format file with that ID. If such a file exists, true is returned and the index is
        /// not touched.
        /// </summary>
        public bool DeleteDataFileEntry(string data_pathname, int datafile_dbrecordid)
        {
            bool ret = false;
            V2DataFileFormat datafilelocator = new V2DataFileFormat();
            ret = datafilelocator.DataFileExists(data_pathname, datafile_dbrecordid);
            if (!ret)
            {
                OleDbWrapperEx db;
                ret = _BeginDelete(ref data_pathname, out db);
                if (ret)
                {
                    ret = db.Delete(_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME,
                        _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID, datafile_dbrecordid);
                    if (!ret)
                    {
                        _WriteToLog(LogActivityType.Error, "DeleteDataFileEntry[by id], DB Error, " + db.ErrorMessage);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Writes every mapped column of datafile_info to the row whose ID equals DBRecordID.
        /// Unlike Add, this path does not call _InitializeDataPathTable.
        /// </summary>
        public bool ModifyDataFileEntry(string data_pathname, DatafileInfo datafile_info)
        {
            OleDbWrapperEx db;
            bool ret = _BeginEdit(ref data_pathname, out db);
            if (ret)
            {
                int record_id = datafile_info.DBRecordID;
                Hashtable editdata = _ConvertToHastableRecord(datafile_info);
                ret = db.Edit(_constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.NAME,
                    _constants.DATABASE.DATABASESCHEMAS.TBL_DATAPATHFILEINFO.FLD_ID, record_id, editdata);
                if (!ret)
                {
                    _WriteToLog(LogActivityType.Error, "ModifyDataFileEntry[by id], DB Error, " + db.ErrorMessage);
                }
            }
            return ret;
        }
    }
}
