/*
 * Writes recorded video files into the NVR video database and keeps the shared daytable cache in
 * step with it. Add converts a property bag into a DatafileInfo and saves it through a
 * SynchronousDatabaseHandler. On success it records the new data id in DayTableCache and raises
 * write-state notifications. When the store reports insufficient space, it deletes records from
 * the oldest day and tries the save again. Results and delete progress are written back into the
 * caller's property bag under database_* keys, and a lazily created buffer table holds pending
 * records.
 */
using System;
using System.Collections.Generic;

using Constants = ValriRen.NVR.Constants;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.Database.LowLevel;
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

using System.IO;

using System.Linq;
using ValriRen.Utilities.StringManipulation;

namespace ValriRen.NVR.VideoDatabase
{
    public class VideoDatabaseHandler : LoggingBase, IVideoDatabaseHandler
    {
        /// <summary>
        /// New in V014  : We dont want to add thousands of records to the database if they cannot be saved because an I/O problem like no free space so now we will retry and error out
        /// </summary>
        public Int32 RetryAttempts { get; set; }
        /// <summary>
        /// The request group used to make IO Requests
        /// </summary>
        private IORequestGroup _iogroup = null;

        /// <summary>
        /// Key under which AddData reports the new record's id; _SaveToDB also reads the same
        /// literal directly when copying the id into the bag.
        /// </summary>
        private string RESULT_PROPERTIE_KEY_DATAID = "data_id";
        /// <summary>
        /// Key under which DeleteData reports the bytes freed; a missing value counts as 0, which
        /// makes Add's free-space loop run another pass.
        /// </summary>
        private string RESULT_PROPERTIE_KEY_SIZEDELETED = "size_deleted";

        /// <summary>
        /// Supplies the video database folder used by the constructor and the date format used in
        /// delete progress.
        /// </summary>
        private Constants _constants = new Constants();

        /// <summary>
        /// All database reads, writes and deletes go through this handler, which the constructor
        /// builds from the request group.
        /// </summary>
        private SynchronousDatabaseHandler _database_handler = null;

        private DayTable _current_daytable = null;

        /// <summary>
        /// In V006 we added video buffering to the nvr so we could recover from power outages, this table
        /// is used to in the writer service to store pending data until the action is successfull
        /// </summary>
        IVideoBufferTable _video_buffer_table = null;
        /// <summary>
        /// Video Database State Notifications, these are used to notify out of process listeners that the Video Database changed in someway, 
        /// such as when a new file is added, or the data has been removed.
        /// This is mainly used by the Camera Busy indicator on the GUI
        /// </summary>
        VideoDatabaseWriteStateNotification _db_state_notification = new VideoDatabaseWriteStateNotification();

        public bool ForceDaytableCollectionRebuild { get; set; }
        /// <summary>
        /// The daytable collection queried from the daytable cache, an empty collection when none is available
        /// </summary>
        public DayTableCollection DayTableCollection
        {
            // Never returns null. When the cache yields no collection, a new empty one is built on
            // each call and is not stored anywhere here.
            get
            {
                DayTableCollection collection = null;
                DayTableCache.GetDayTableCollection(out collection);

                if (collection == null)
                    collection = new DayTableCollection();

                return collection;
            }
        }

        public VideoDatabaseHandler(IORequestGroup iogroup)
        {
            ForceDaytableCollectionRebuild = false;
            // With 10, Add may call _SaveToDB up to 11 times, because the loop keeps going while
            // function_calls <= RetryAttempts.
            RetryAttempts = 10;

            _iogroup = iogroup;

            _database_handler = new SynchronousDatabaseHandler(_iogroup);

            // Daytable files live in a subfolder of the video database folder, named after the
            // request group's DatabaseID.
            DayTableFileManager file_manager = new DayTableFileManager(Path.Combine(_constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER, _iogroup.DatabaseID));
            // DayTableCache is used only through static calls, so these callbacks are registered
            // on the type rather than on this instance; _GetDatapaths becomes the cache's datapath
            // source.
            DayTableCache.SetCallbacks(new DiscreteDatapathDayTableManager(),new Func<List<DatapathInformation>>(_GetDatapaths),file_manager ,false);
        }
        /// <summary>
        /// Method used by the Daytable cache to enumerate all the database datapaths
        /// </summary>
        /// <returns>list of datapatyh information objects for the database in this request group</returns>
        private List<DatapathInformation> _GetDatapaths()
        {
            // The caller always gets a list, which is empty when GetDatapaths does not succeed.
            List<DatapathInformation> datapaths = new List<DatapathInformation>();
            List<DatapathInformation> info = null;

            if (_database_handler.GetDatapaths(out info).IsSuccess == true)
            {
                datapaths.AddRange(info);
            }
            return datapaths;
        }
        /// <summary>
        /// Add the image file to the database
        /// </summary>
        /// <param name="image_properties">Image to be written</param>
        /// <returns>Result object containing the result, if the write wiped out a datafile then the properties will contain the datafile that was lost when the write was successfull,
        /// this lets the user of this class clean up imagery on the harddrive that is no longer in the database</returns>
        public IOResult Add(BasicPropertyBag image_properties)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "Request to add file to db, " + image_properties.Get<String>("vfile_outputname", string.Empty));

            IOResult result_overall = new IOResult();
            Int32 function_calls = 0;
            long? data_id = null;
            DatafileInfo dfi = null;

            // The Starting notification is sent once, before any retry, keyed by the bag's camera
            // id or by -1 when that key is absent.
            _db_state_notification.NotifyAddState(image_properties.Get<int>("vfile_cameraid", -1), VideoDatabaseWriteStateNotification.DatabaseWriteDataState.Starting, image_properties);

            // Each pass makes one save attempt. An Error result pushes the counter past
            // RetryAttempts so the loop stops at once. InsufficientSpace frees space and lets the
            // loop try again, and any other failure is simply retried.
            do
            {
                function_calls++;

                result_overall = _SaveToDB(image_properties,out data_id, out dfi);

                // A failed save whose copyerror is source gets result.Set(true) instead of staying
                // a failure. If that turns it into Success, the Success branch below still skips
                // the daytable update, because the copyerror property exists.
                if (result_overall.Result != IOResult.DatabaseResult.Success && result_overall.Properties.GetAsString("copyerror", string.Empty) == "source")
                    result_overall.Set(true);

                if (result_overall.Result == IOResult.DatabaseResult.Error)
                {
                    // Pushing the counter above RetryAttempts makes the loop condition false, so a
                    // plain Error is not retried.
                    function_calls = RetryAttempts + 1;
                    _WriteToLog(LoggingBase.LogActivityType.Error, "Add", "Failed to add file to db, " + image_properties.Get<String>("vfile_outputname", string.Empty));

                }
                else if (result_overall.Result == IOResult.DatabaseResult.InsufficientSpace)
                {
                    // out of space, remove old data from database and return failure
                    _WriteToLog(LoggingBase.LogActivityType.Information, "Add", "Starting delete of daytable info to free space");
                    // Deletion repeats until some bytes are reported freed or 100 passes have run.
                    // A pass frees nothing when there are no daytables, or when the oldest
                    // daytable cannot be loaded, has no date, or has a date not in the database;
                    // in those last cases it is removed from the cache first.
                    long total_size_deleted = 0;
                    int loop_limit = 100;
                    Int32 attempts = 1;
                    do
                    {
                        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                        sw.Start();
                        _DeleteOldestDateInfomation(image_properties, out total_size_deleted);
                        image_properties.Set("database_lastdeletespeed", sw.ElapsedMilliseconds);
                        image_properties.Set("database_lastdeletetime", DateTime.Now);
                        // Records the pass number, which is 1 on the first pass because attempts
                        // is only incremented afterwards.
                        image_properties.Set("database_lastdeleteattemptcount", attempts);
                        loop_limit--;
                        attempts++;
                        if(attempts > 1)
                        {
                            _WriteToLog(LoggingBase.LogActivityType.Error, string.Format("Delete retries : {0}", attempts));
                        }
                    }
                    while (total_size_deleted == 0 && loop_limit > 0);

                    // attempts is one more than the number of passes run; for example, a single
                    // pass that frees space logs 2.
                    _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "Out of space, amount of old data deleted : " + SizeMeasurementToStringConversions.FileSizeToString(total_size_deleted) + ", delete attempts : " + attempts);
                }
                else if (result_overall.Result == IOResult.DatabaseResult.Success)
                {
                    // we written to db so there should be room we need to add the file to the daytable, for now always refresh in memory daytable
                    if (result_overall.Properties.Exists("copyerror") == false)
                    {
                        // Runs only when no copyerror was reported. Both notifications share this
                        // dictionary, and the daytable entry is added between them, after the
                        // database write has succeeded.
                        Dictionary<String, object> properties = new Dictionary<string, object>();
                        properties["datafileinfo"] = dfi;
                        properties["dataid"] = data_id;
                        _db_state_notification.NotifyAddState(dfi.CameraNumber, VideoDatabaseWriteStateNotification.DatabaseWriteDataState.WrittenToDB, properties);

                        // data_id has a value here because _SaveToDB sets it whenever AddData
                        // succeeds.
                        bool successful = DayTableCache.AddDataFileInfo(data_id.Value, dfi, result_overall.Properties.Get<String>("datapath", string.Empty), true);

                        _db_state_notification.NotifyAddState(dfi.CameraNumber, VideoDatabaseWriteStateNotification.DatabaseWriteDataState.WrittenToDaytable, properties);
                        // Stores a readable size string, not a byte count.
                        image_properties.Set("database_entrysize", SizeMeasurementToStringConversions.FileSizeToString(dfi.FileSize));
                    }
                }

                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "File Add Result : " + result_overall.Result.ToString() + ", file : " + image_properties.Get<String>("vfile_outputname", string.Empty));
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "Retries : " + function_calls);
            }
            while (result_overall.IsSuccess == false && function_calls <= RetryAttempts);

            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Add", "Request result : " + result_overall.IsSuccess);
            return result_overall;
        }
        /// <summary>
        /// Committing data to database, either request or server.
        /// </summary>
        /// <param name="image_properties"></param>
        /// <param name="data_id"></param>
        /// <param name="dfi"></param>
        /// <returns></returns>
        private IOResult _SaveToDB(BasicPropertyBag image_properties, out long? data_id, out DatafileInfo dfi)
        {
            IOResult result = new IOResult();

            // data_id stays null on any failure; dfi holds whatever ConvertToDataFileInfo built,
            // even when conversion reports failure.
            dfi = null;
            data_id = null;

            // Conversion fails when the start time, end time or camera id is missing from the bag,
            // and then the database is not touched.
            result.Set(ConvertToDataFileInfo(image_properties, out dfi));
            if (result.IsSuccess == true)
            {
                result = _database_handler.AddData(dfi);

                if (result.IsSuccess == true)
                {
                    // A missing data_id key yields 0.
                    data_id = result.Properties.Get<long>(RESULT_PROPERTIE_KEY_DATAID, 0);
                    string daypath = result.Properties.Get<String>("datapath", string.Empty);
                    // Copies the record's location back into the caller's bag as
                    // database_datapath, database_datafile and database_dataid, with the id stored
                    // as a string.
                    image_properties.Set("database_datapath", daypath);
                    image_properties.Set("database_datafile", result.Properties.Get<String>("datafile", string.Empty));
                    image_properties.Set("database_dataid", Convert.ToString(result.Properties.Get<long>("data_id", 0)));

                    LegacyDateCache.Add(daypath, dfi.StartTime);
                    LegacyDateCache.Add(daypath, dfi.EndTime);

                }
                else
                {
                    // The log line carries the copyerror value, or nocopyerror when none was
                    // reported.
                    string copyerror_code = ",copyerror : nocopyerror";
                    if (result.Properties.Exists("copyerror"))
                    {
                        copyerror_code = ",copyerror : " + result.Properties.Get<String>("copyerror", "n/a");
                    }

                    _WriteToLog(LoggingBase.LogActivityType.Information, "_SaveToDB", "Failed to save datafile to db, error : " + result.Message + copyerror_code + ", datafile : " + dfi.Datafilename);
                    _WriteToLog(LoggingBase.LogActivityType.Information, "_SaveToDB", "Not an error unless free space cannot be made available");
                }

            }
            else
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "_SaveToDB", "Failed to convert propertybag to datafileinfo, " + result.Message);
            }

            return result;
        }

        /// <summary>
        /// Days confirmed to exist in the database, keyed by DateTime.Date, each holding the local
        /// time at which it was confirmed.
        /// </summary>
        Dictionary<DateTime, DateTime> _dates_in_db = new Dictionary<DateTime, DateTime>();
        
        /// <summary>
        /// Only positive answers are cached, so a missing day is queried every time. Entries older
        /// than 24 hours are dropped and queried again; for example, a day confirmed at 10:00 and
        /// checked at 11:00 the next day is 25 hours old and goes back to the database.
        /// </summary>
        private Boolean DateExistInDB(DateTime date)
        {
            bool date_exist = false;

            if(_dates_in_db.Keys.Contains(date.Date) == true)
            {
                if (DateTime.Now.Subtract(_dates_in_db[date.Date]).TotalHours > 24)
                {
                    _dates_in_db.Remove(date.Date);
                }
                else
                {
                    date_exist = true;
                }
            }

            if (date_exist == false)
            {
                IOResult result = _database_handler.DateExists(date.Date);

                date_exist = result.IsSuccess;

                if (date_exist == true)
                {
                    _dates_in_db[date.Date] = DateTime.Now;
                }
            }

            return date_exist;
        }
        /// <summary>
        /// Delete the oldest day and all its assocated information removing all data in its directories and the database entries
        /// </summary>
        /// <returns>total size of all file in the day folder on completion</returns>
        private void _DeleteOldestDateInfomation(BasicPropertyBag image_properties, out long size_of_deleted_items)
        {
            size_of_deleted_items = 0;

            DayTable table = null;
            long? oldest_dayid = null;

            DayTableCollection collection = null;
            // When the cache has no collection, oldest_dayid stays null, nothing is deleted and
            // the size stays 0.
            if (DayTableCache.GetDayTableCollection(out collection) == true)
            {                                
                oldest_dayid = collection.GetOldestDateID();
            }

            if (oldest_dayid.HasValue == true)
            {

                _WriteToLog(LoggingBase.LogActivityType.Information, "_DeleteOldestDateInfomation", "oldest date id from daytable collection : " + oldest_dayid.Value);


                IOResult result = new IOResult(IOResult.DatabaseResult.Success, string.Empty);

                // The daytable must load, must have a date, and that date must exist in the
                // database. If any check fails, the else branch below removes the daytable id from
                // the cache instead of deleting data.
                result.Set(LoadDayTable(oldest_dayid.Value, out table));

                if (result.IsSuccess == true)
                {
                    result.Set(table.Date.HasValue);

                    if (result.IsSuccess == true)
                    {
                        result.Set(DateExistInDB(table.Date.Value));

                        if (result.IsSuccess == false)
                        { 
                            _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "Oldest Daytable date not found in database, " + table.Date.Value.ToString());
                        }
                    }
                }
                
                if (result.IsSuccess == true)
                {                    
                    // Ids of the oldest records in this daytable, selected with the argument 5;
                    // each is checked, deleted and removed from the cache in turn.
                    List<long> datafileids = table.GetOldestMinuteDataIDs(5);
                    _WriteToLog(LoggingBase.LogActivityType.Information, "_DeleteOldestDateInfomation", "# of Id's selected to delete : " + datafileids.Count);

                    // Every selected id is removed from DayTableCache whatever the outcome: after
                    // a delete, after a failed delete, or when Exists reports it missing. Only a
                    // successful delete adds to the freed size.
                    foreach (long datafileid in datafileids)
                    {
                        // Progress for whoever reads the bag: the record's start time in the
                        // application's long date format, or Unknown when the daytable has no
                        // record for that id.
                        image_properties.Set("database_deletingfiledated", table.GetCameraRecord(datafileid)?.StartTime.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) ?? "Unknown");
                        image_properties.Set("database_deletingfileid", datafileid);
                        // this is in the loop to allow at least 1 loop then the result can be moved outside of the loop
                        result.Set(_database_handler.Exists(datafileid));
                        
                       
                        if (result.IsSuccess == true)
                        {
                            result = _database_handler.DeleteData(datafileid, true);

                            if (result.IsSuccess == true)
                            {
                                // wanted the total size so we can balance out the database usage
                                size_of_deleted_items += result.Properties.Get<Int64>(RESULT_PROPERTIE_KEY_SIZEDELETED, 0);

       
                                DayTableCache.RemoveDataID(table.DataID.Value, datafileid);

                                _WriteToLog(LoggingBase.LogActivityType.Information, "_DeleteOldestDateInfomation", "deleted daytable id : " + datafileid.ToString());

                                
                                // Date is known to have a value here, since it was checked before
                                // the loop.
                                image_properties.Set("database_deletingdatafromday", table.Date.HasValue?  table.Date.Value:new DateTime());
                                image_properties.Set("database_sizedeleted", SizeMeasurementToStringConversions.FileSizeToString(size_of_deleted_items));
                            }
                            else
                            {
                                _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "Delete failed, " + result.Message);
                                DayTableCache.RemoveDataID(table.DataID.Value, datafileid);

                                _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "file find in index/delete failed, but removed daytable id : " + datafileid.ToString());
                            }
                        }
                        else
                        {
                            DayTableCache.RemoveDataID(table.DataID.Value, datafileid);
                            _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "Daytable id : " + datafileid.ToString() + ", not found in database, removed from daytable");
                            // try again to find another id to delete
                            result.Set(true);
                        }
                    }  

                    // The result is set to true whether or not the day still has data.
                    if (table.DayHasData() == false)
                    {
                        result.Set(true); // call this a success so we exit the loop
                    }
                    else
                    {
                        result.Set(true); // consider this a success so we leave the loop
                    }
                }
                else
                {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "failed to load selected daytable");
                    _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "oldest date id : " + oldest_dayid.Value.ToString() + " was not found in the daytable index , so removeing it from the daytable collection");

                    DayTableCache.RemoveDayTable(oldest_dayid.Value);
                }

            }
            else
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "_DeleteOldestDateInfomation", "No daytables found, cannot delete oldest info");
            }
        }

        /// <summary>
        /// Thin wrapper over DayTableCache.GetDayTable; on failure, daytable is whatever the cache
        /// hands back.
        /// </summary>
        public Boolean LoadDayTable(Int64 id, out DayTable daytable)
        {
            bool success = DayTableCache.GetDayTable(id, out daytable);

            return success;
        }

        /// <summary>
        /// Static: it uses its own Constants instance and reads or changes no handler state.
        /// </summary>
        public static bool ConvertToDataFileInfo(BasicPropertyBag properties, out DatafileInfo dfi)
        {
            Boolean does_exist = false;
            Constants constants = new Constants();
            dfi = new DatafileInfo();

            // The file name has no presence check and becomes empty when its key is absent.
            dfi.Datafilename = properties.Get<String>(constants.DATABASE.VIDEO_BUFFERING.OUTPUT_FILENAME, string.Empty);

            does_exist = properties.ValueExists(constants.DATABASE.VIDEO_BUFFERING.STARTTIME);
            if (does_exist == true)
            {
                // Each optional field is read only when its key exists, so the DateTime.Now
                // fallback is never reached through a missing key.
                dfi.StartTime = properties.Get<DateTime>(constants.DATABASE.VIDEO_BUFFERING.STARTTIME, DateTime.Now);
            }

            does_exist = properties.ValueExists(constants.DATABASE.VIDEO_BUFFERING.ENDTIME);
            if (does_exist == true)
            {
                dfi.EndTime = properties.Get<DateTime>(constants.DATABASE.VIDEO_BUFFERING.ENDTIME, DateTime.Now);
            }

            does_exist = properties.ValueExists(constants.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES);
            if (does_exist == true)
            {
                dfi.TotalFrames = properties.Get<Int32>(constants.DATABASE.VIDEO_BUFFERING.TOTAL_FRAMES, 0);
            }
            does_exist = properties.ValueExists(constants.DATABASE.VIDEO_BUFFERING.RESOLUTION);
            if (does_exist == true)
            {
                dfi.FrameSize = properties.Get<String>(constants.DATABASE.VIDEO_BUFFERING.RESOLUTION, string.Empty);
            }

            does_exist = properties.ValueExists(constants.DATABASE.VIDEO_BUFFERING.CAMERAID);
            if (does_exist == true)
            {
                dfi.CameraNumber = properties.Get<Int32>(constants.DATABASE.VIDEO_BUFFERING.CAMERAID, -1);
            }

            does_exist = properties.ValueExists(constants.DATABASE.VIDEO_BUFFERING.CODEC);
            if (does_exist == true)
            {
                String codec = properties.Get<String>(constants.DATABASE.VIDEO_BUFFERING.CODEC, string.Empty);
                // A present codec defaults to MPEG4 and becomes 1 only when it contains H264 in
                // any letter case; for example, h264 upper-cases to H264 and matches, while hevc
                // stays MPEG4. Without a codec key, the DatafileInfo default is kept.
                dfi.Codec = DatafileCodecs.MPEG4;
                if (codec.ToUpper().Contains("H264"))
                {
                    dfi.Codec = 1;
                }
            }

            dfi.FileSize = properties.Get<long>(constants.DATABASE.VIDEO_BUFFERING.FILESIZE, 0);
            // FileType is always Video, whatever the bag holds.
            dfi.FileType = DatafileTypes.Video;
            // The result reports whether the start time, end time and camera id values were
            // present. Other fields whose keys are absent keep the DatafileInfo defaults, and
            // FileSize falls back to 0.
            return properties.ValueExists(constants.DATABASE.VIDEO_BUFFERING.STARTTIME)
                && properties.ValueExists(constants.DATABASE.VIDEO_BUFFERING.ENDTIME)
                && properties.ValueExists(constants.DATABASE.VIDEO_BUFFERING.CAMERAID);
        }

        /// <summary>
        /// For each date, only the first daytable id listed is loaded. Camera ids are collected
        /// without duplicates in the order first met, and an empty list comes back when the cache
        /// has no collection.
        /// </summary>
        public List<int> GetAllCameraIDs()
        {
            List<int> cameraids = new List<int>();

            DayTableCollection collection = null;
            
            if (DayTableCache.GetDayTableCollection(out collection) == true)
            {
                DateTime[] dates = collection.GetDates();

                foreach (DateTime day in dates)
                {
                    List<long> ids = collection.GetDayTableID(day);
                    DayTable table;
                    if (ids.Count > 0 && LoadDayTable(ids[0], out table) == true)
                    {
                        List<int> id_list = table.GetCameraIDs();

                        foreach (int id in id_list)
                        {
                            if (cameraids.Contains(id) == false)
                                cameraids.Add(id);
                        }
                        
                    }
                }
            }

            return cameraids;
        }

        public IOResult AddToDatabase(BasicPropertyBag image_properties)
        {
            // Goes through Add, so the retry and free-space handling apply.
            IOResult result =  Add(image_properties);

            return result;
        }

        public long AddToVideBufferRecord(BasicPropertyBag image_properties)
        {
            long id = -1;
    
            // The buffer table is created on first use. Until then, the remove, count and
            // next-record methods act on nothing and return their defaults.
            if (_video_buffer_table == null)
            {
                _video_buffer_table = new FileNameIndexedVideoBuffering();
            }

            id = _video_buffer_table.Add(image_properties);

            return id;
        }

        public void RemoveFromVideoBufferRecord(long id)
        {
            if (_video_buffer_table != null)
            {
                _video_buffer_table.Delete(id);
            }
        }

        public long GetVideoBufferRecordCount()
        {
            long count = 0;

            if (_video_buffer_table != null)
            {
                // Stays 0 until AddToVideBufferRecord has created the table in this instance.
                count = _video_buffer_table.GetRecordCount();
            }

            return count;
        }

        public BasicPropertyBag GetNextFromVideoBuffer()
        {
            // Gives an empty bag when the table is absent or has no records; otherwise it gives
            // whatever FindNext returns.
            BasicPropertyBag properties = new BasicPropertyBag();

            if (_video_buffer_table != null && _video_buffer_table.GetRecordCount() > 0)
            {
                properties = _video_buffer_table.FindNext();
            }

            return properties;
        }
    }
}
