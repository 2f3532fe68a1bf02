/*
 * Synchronous front end over two index layers. One is a master index, opened by database ID, that
 * maps datapath IDs to datapath names and keeps each path's last result. The other is the
 * per-datapath indexes, reached through the request group's datapath index request handler. Almost
 * every public method builds a short-lived reader or writer, makes its requests and returns the
 * IOResult, sometimes adding properties such as "datapath" for the caller. Record lookups split a
 * long data id into a datapath id and a record id, resolve the path name through the master index,
 * then query that path. AddData chooses a target path from the master index and feeds the outcome
 * back into it, and the serialized-data helpers are built on AddData, FindData and DeleteData.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.VideoDatabase;
using ValriRen.NVR.Utilities;


namespace ValriRen.NVR.Database
{
    /// <summary>
    /// Apart from the request group and the two settings below, no state is kept between calls.
    /// Readers and writers are created fresh inside each method, so changing RequestTimeout or
    /// TemporaryWorkFolder takes effect on the next call.
    /// </summary>
    public class SynchronousDatabaseHandler : LoggingBase
    {
        /// <summary>
        /// Supplies the database ID used to open master index readers and writers, and the handler
        /// that datapath readers and writers send their requests through. It is set once in the
        /// constructor and not replaced here.
        /// </summary>
        private IORequestGroup _iorequest_group;
        /// <summary>
        /// Used for physical file listings, for the placeholder check in long validation, and for
        /// deleting temporary serialized files.
        /// </summary>
        private FileSystemIO _filesystem_io = new FileSystemIO();
        private Constants _constants = new Constants();

        /// <summary>
        /// Folder where _SaveSerializedData writes its temporary .serialized file before adding it
        /// as a record; it starts as the system temp path.
        /// </summary>
        public string TemporaryWorkFolder { get; set; }

        /// <summary>
        /// Copied onto DataPathReader.RequestTimeout only by the date checks and the datafile
        /// listing methods. System table reads, record lookups by id array, and all writer calls do
        /// not receive it.
        /// </summary>
        public int RequestTimeout { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iogroup"></param>
        public SynchronousDatabaseHandler(IORequestGroup iogroup)
        {
            this.RequestTimeout = 5000; // default read/write/delete request timeout.

            _iorequest_group = iogroup;

            this.TemporaryWorkFolder = Path.GetTempPath();
        }


        /// <summary>
        /// Creates the path sized as a percentage of the location's free space, then registers it
        /// through AddNewDataPath. When creation succeeds, the returned result is AddNewDataPath's,
        /// so a registration failure is reported even though creation worked. The out datapath is
        /// whatever the writer produced, even on failure.
        /// </summary>
        public IOResult CreateDataPath(string location, int percentage_of_freespace, out string datapath)
        {
            string dp = string.Empty;
            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.Create(location, percentage_of_freespace, out dp);
            _WriteToLog(LoggingBase.LogActivityType.Information, "CreateDataPath", "Started create : " + location + ", % of free space to use : " + percentage_of_freespace.ToString()
                + ", result : " + result.IsSuccess.ToString());

            // A creation failure is only logged, and the path is not registered in the master
            // index.
            if (!result.IsSuccess)
            {
                _WriteToLog(LoggingBase.LogActivityType.Information, "CreateDataPath", "Error : " + result.Message);
            }
            else
            {
                result = AddNewDataPath(dp);
            }

            datapath = dp;
            return result;
        }


        /// <summary>
        /// Same flow as the percentage overload, but the size is given as an absolute amount of
        /// space.
        /// </summary>
        public IOResult CreateDataPath(string location, long space_to_use, out string datapath)
        {
            string dp = string.Empty;
            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.Create(location, space_to_use, out dp);
            _WriteToLog(LoggingBase.LogActivityType.Information, "CreateDataPath", "Started create : " + location + ", space to use : " + space_to_use.ToString()
                + ", result : " + result.IsSuccess.ToString());

            if (!result.IsSuccess)
            {
                _WriteToLog(LoggingBase.LogActivityType.Information, "CreateDataPath", "Error : " + result.Message);
            }
            else
            {
                result = AddNewDataPath(dp);
            }

            datapath = dp;
            return result;
        }


        /// <summary>
        /// Grows an existing path. Only if that succeeds does it read back the path's system table
        /// to learn its datapath id and record a Success result for that id in the master index.
        /// </summary>
        public IOResult ExpandDataPath(string datapath_name, long space_to_add)
        {
            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.ExpandDataPath(datapath_name, space_to_add);
            if (result.IsSuccess)
            {//on success (or failure to add) update the masterindex with new path.
                DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
                result = dpr.GetSystemTable(datapath_name);
                if (result.IsSuccess)
                {
                    SystemTable st = result.Properties.Get<SystemTable>("data", null);
                    // The reader can report success without supplying a table. Setting the result
                    // from the null test turns a missing table into a failure, so st is not used
                    // when null; the same guard appears in every system table read below.
                    result.Set(st != null);
                    if (result.IsSuccess)
                    {
                        MasterIndexWriter miw = new MasterIndexWriter(_iorequest_group.DatabaseID);
                        // The outcome of this master index update is not checked; the returned
                        // result still reflects the system table read.
                        miw.SetSelectedDatapathResult(st.DatapathID, new IOResult(IOResult.DatabaseResult.Success, string.Empty));
                    }
                    else
                    {
                        result.Message = "Failed to retreive system table for " + datapath_name;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// add a new datapath.
        /// 
        /// This is adding an entirley 'new' path, they should not have a pre-existing master index.
        /// Not a path that was being used before, e.g imported from another database.
        /// </summary>
        /// <param name="datapath_name"></param>
        /// <returns></returns>
        public IOResult AddNewDataPath(string datapath_name)
        {
            // The master index assigns the final datapath id and returns it as the result's data
            // property. The id is then written back into the path itself, so the path and the
            // master index agree on it.
            MasterIndexWriter miw = new MasterIndexWriter(_iorequest_group.DatabaseID);
            IOResult result = miw.AddNewDataPath(datapath_name);
            _WriteToLog(LoggingBase.LogActivityType.Information, "AddNewDataPath", "Path : " + datapath_name + ", result : " + result.IsSuccess.ToString());
            if (result.IsSuccess)
            {
                //we got final datapath id, this is for mirror paths.
                //finalize drive and system table on path.
                int datapath_id = (int)result.GetDataProperty<int>(0);
                DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
                result = dpw.SetDatapathID(datapath_name, datapath_id);
                //keep trying, system might not be ready quick enough
                int loop = 0;
                // Up to four SetDatapathID calls in all: the first plus at most three retries,
                // each after a two second sleep. A path that never becomes ready blocks the caller
                // for about six seconds before the last failure is returned.
                while (!result.IsSuccess && loop < 3)
                {
                    Thread.Sleep(2000);
                    result = dpw.SetDatapathID(datapath_name, datapath_id);
                    if (!result.IsSuccess)
                    {
                        ++loop;
                    }
                }
            }

            // If the master index add failed, no id is written to the path and that failure is
            // returned.
            return result;
        }


        /// <summary>
        /// Adds a datapath that already exists again, so the master index is updated after an upgrade.
        /// </summary>
        /// <param name="datapath_name"></param>
        /// <returns></returns>
        public IOResult AddExistingDataPath(string datapath_name)
        {
            // Re-registers a path using the id already stored in its own system table instead of
            // asking the master index for a new one. Data ids that embed that datapath id
            // therefore still resolve to this path afterwards.
            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpr.GetSystemTable(datapath_name);
            if (result.IsSuccess)
            {
                DatapathInformation dpi = new DatapathInformation(datapath_name);
                SystemTable st = result.GetDataProperty<SystemTable>(null);
                result.Set(st != null);
                if (result.IsSuccess)
                {
                    dpi.ID = st.DatapathID;
                    // The entry is given a successful last result before it is handed to the
                    // master index.
                    dpi.LastResult.Set(true);

                    MasterIndexWriter miw = new MasterIndexWriter(_iorequest_group.DatabaseID);
                    result = miw.AddExistingDataPath(dpi);
                    if (result.IsSuccess)
                    {
                        DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
                        // Only after the master index accepts the entry is the path's own database
                        // id updated. If this step fails, the master index entry stays and this
                        // failure is returned.
                        result = dpw.UpdateDatabaseID(datapath_name);
                    }
                }
                else
                {
                    result.Message = "Failed to retreive system table for selected path, " + datapath_name;
                    _WriteToLog(LoggingBase.LogActivityType.Error, "ImportDataPath", result.Message);
                }
            }

            return result;
        }


        /// <summary>
        /// Reads the database id recorded in a path's own system table rather than in the master
        /// index; database_id stays empty on any failure.
        /// </summary>
        public IOResult GetDatabaseID(string datapath, out string database_id)
        {
            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpr.GetSystemTable(datapath);
            database_id = string.Empty;
            if (result.IsSuccess)
            {
                SystemTable st = result.GetDataProperty<SystemTable>(null);
                result.Set(st != null);
                if (result.IsSuccess)
                {
                    database_id = st.DatabaseID;
                }
                else
                {
                    result.Message = "Failed to retreive the system table for " + datapath;
                }
            }

            return result;
        }


        public IOResult GetDatapaths(out List<DatapathInformation> datapaths)
        {
            // Thin wrapper over the master index reader, which decides what the out list holds on
            // failure.
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            IOResult result = mir.GetDatapaths(out datapaths);
            return result;
        }


        public IOResult GetDatapathName(int datapath_id, out string datapath)
        {
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            IOResult result = mir.GetDatapathFromID(datapath_id, out datapath);
            return result;
        }


        /// <summary>
        /// Only the datapath part of the data id is used; the record id is unpacked and discarded.
        /// </summary>
        public IOResult GetDatapathName(long data_id, out string datapath)
        {
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            int datapath_id = 0;
            int record_id = 0;
            General.ConvertFromDataID(data_id, out datapath_id, out record_id);
            IOResult result = mir.GetDatapathFromID(datapath_id, out datapath);
            return result;
        }
         

        /// <summary>
        /// delete a data path.
        /// </summary>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public IOResult DeleteDatapath(DatapathInformation dpi)
        {
            // The master index entry is removed first, and its result is ignored, so the returned
            // result reflects only the delete done by the datapath writer. After a failed delete,
            // the path is already gone from the master index.
            MasterIndexWriter mir = new MasterIndexWriter(_iorequest_group.DatabaseID);
            mir.RemoveDataPath(dpi);

            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.DeleteDataPath(dpi.DatapathName);

            return result;
        }


        /// <summary>
        /// remove a datapath, its closed and the master index entry deleted.
        /// </summary>
        /// <param name="dpi"></param>
        /// <returns></returns>
        public IOResult RemoveDatapath(DatapathInformation dpi)
        {
            // Same order as DeleteDatapath, but the path is closed instead of deleted; only the
            // close result is returned.
            MasterIndexWriter mir = new MasterIndexWriter(_iorequest_group.DatabaseID);
            mir.RemoveDataPath(dpi);

            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.CloseDataPath(dpi.DatapathName);

            return result;
        }


        public IOResult UpgradeLegacyDatafile(string datapath, DatafileInfo dfileinfo)
        {
            // Converts one legacy datafile entry on the named path. No master index lookup is made
            // because the path name is passed in directly.
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Upgrading legacy datafile, " + datapath + "\\" + dfileinfo.Datafilename);
            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.UpgradeDataFileFromLegacy(datapath, dfileinfo);
            return result;
        }


        /// <summary>
        /// add data only routes copy to paths that have mode = AcceptData.
        /// </summary>
        /// <param name="dfileinfo"></param>
        /// <returns></returns>
        public IOResult AddData(DatafileInfo dfileinfo)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Adding user data, " + dfileinfo.Datafilename);
            DatapathInformation dpath = null;
            IOResult result = new IOResult();
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            MasterIndexWriter miw = new MasterIndexWriter(_iorequest_group.DatabaseID);
            // Holds the last copy error seen on a failed attempt, so it can be attached to the
            // final result when no path was issued. The placeholder value means no copy error was
            // seen.
            bool retry = false; //2012.9.25, retry on database full.
            string copy_error = "nocopyerror";

            // Each pass asks the master index for a path, tries the add there, and records the
            // outcome against that path. A failure on the destination side loops so the next pass
            // can be given a different path. A copy failure marked "source" ends the loop.
            do
            {
                // Reset at the start of each pass, so a pass that succeeds, or that is given no
                // path, ends the loop.
                retry = false;
                //get datapath entry that meets the specified space needed.
                result = mir.GetNextDatapath(out dpath);//this method tests for insufficient freespace and marks full datapaths
                // IsSuccessOrNotSet lets a result with no explicit outcome through, as long as a
                // path came back with it.
                if (result.IsSuccessOrNotSet && dpath != null)
                {
                    _WriteToLog(LoggingBase.LogActivityType.Information, "AddData", "Datapath issued : " + dpath.ToString() + ", result : " + result.Result.ToString());
                    DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
                    result = dpw.AddDataFile(dpath.DatapathName, dfileinfo);
                    if (result.IsSuccess)
                    {
                        // The data_id combines the path id with dfileinfo.DBRecordID, so later
                        // FindData, Exists and DeleteData calls can find the path from that single
                        // long value.
                        result.Properties.Set("datapathid", dpath.ID);
                        result.Properties.Set("data_id", General.ConvertToDataID(dpath.ID, dfileinfo.DBRecordID));
                        result.Properties.Set("datapath", dpath.DatapathName);
                        _WriteToLog(LoggingBase.LogActivityType.DebugData, "Usable datapath found, id: " + dpath.ToString());
                        _WriteToLog(LoggingBase.LogActivityType.Information, "User data added : recordid : " + result.Properties.Get<long>("data_id", 0).ToString());
                    }
                    else
                    {//look for retryable error, don't retry on copy failure, source.
                        retry = (!result.IsSuccess && (result.Properties.Get<string>("copyerror", string.Empty) != "source"));
                    }

                    // Recording the result against the path is what GetNextDatapath sees on the
                    // next pass. A source copy error is recorded as Success instead, so the path
                    // is not held responsible for a problem with the input file.
                    if (!result.IsSuccess)
                    {//mark datapath depending on error, don't mark on copy error, source.
                        if (result.Properties.Get<string>("copyerror", string.Empty) != "source")
                        {
                            miw.SetSelectedDatapathResult(dpath.ID, result);//only set an error state if its not a local error
                        }
                        else
                        {
                            miw.SetSelectedDatapathResult(dpath.ID, new IOResult(IOResult.DatabaseResult.Success, string.Empty));//local error, set as success so it gets looked at again later.
                        }
                    }
                    else
                    {
                        miw.SetSelectedDatapathResult(dpath.ID, result);
                    }
                }

                _WriteToLog(LoggingBase.LogActivityType.Information, "User data added : " + result.IsSuccess.ToString());

                // Reached on every failed pass, including when no path was issued. A copyerror
                // property is remembered across passes because a later pass may end with a result
                // that has none.
                if (!result.IsSuccess)
                {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "Failed to get next datapath, " + result.Message);
                    if (result.Properties.Exists("copyerror"))
                    {
                        copy_error = result.Properties.Get<string>("copyerror", "nocopyerror");
                    }
                    _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "copyerror : " + copy_error + ", error message : " + result.Message);
                }

            } while (retry);

            // dpath holds whatever the final GetNextDatapath call returned, so null means the last
            // pass was given no path. In that case the result is always given a copyerror
            // property: the remembered one or the placeholder.
            if (dpath == null)
            {
                if (!result.Properties.Exists("copyerror"))
                {
                    result.Properties.Set("copyerror", copy_error);
                }
                _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "Getnextdatapath returned : " + result.Result.ToString() + " and Datapathinfo is null.");
            }

            // These two checks only add log lines for a full database or for all paths failing;
            // the result is returned unchanged.
            if (result.Result == IOResult.DatabaseResult.InsufficientSpace)
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "No datapaths found with free space, database full.");
            }

            if (result.Result == IOResult.DatabaseResult.Error)
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "AddData", "All datapaths are in an error state.");
            }

            return result;
        }


        /// <summary>
        /// Unpacks the data id into datapath and record ids and delegates to the single-record
        /// overload; dfi is null on failure.
        /// </summary>
        public IOResult FindData(long data_id, out DatafileInfo dfi)
        {
            int datapath_id = 0;
            int record_id = 0;
            General.ConvertFromDataID(data_id, out datapath_id, out record_id);
            dfi = null;
            IOResult result = FindData(datapath_id, record_id, out dfi);
            return result;
        }


        /// <summary>
        /// if the data exists
        /// </summary>
        /// <param name="data_id"></param>
        /// <returns></returns>
        public bool Exists(long data_id)
        {
            // Answers from RecordIDCache for the resolved path name, not from the path's index, so
            // no index request is made for the record. An unknown datapath id returns false and is
            // only written to the debug error log.
            bool result = false;

            int datapath_id = 0;
            int record_id = 0;
            General.ConvertFromDataID(data_id, out datapath_id, out record_id);
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            IOResult res;
            string datapath;
            res = mir.GetDatapathFromID(datapath_id, out datapath);
            if (res.IsSuccess)
            {
                result = RecordIDCache.Exists(datapath, record_id);
            }
            else
            {
                res.Message = "Datapath id : " + datapath_id.ToString() + " not found, data id : " + data_id;
                WriteToDebugErrorLog("Exists", res.Message);
            }

            return result;
        }


        public IOResult FindData(int datapath_id, int record_id, out DatafileInfo dfi)
        {
            List<DatafileInfo> dflist = new List<DatafileInfo>();
            dfi = null;
            // The single record id is wrapped in a one-element array, and the first returned entry
            // is taken.
            IOResult result = FindData(datapath_id, new int[] { record_id }, out dflist);//cheeze.
            if (result.IsSuccess)
            {
                dfi = dflist[0];
            }

            return result;
        }


        /// <summary>
        /// Resolves the path name from the master index, then asks that path's index for all listed
        /// record ids in one request. The "datapath" property is added whether or not the lookup
        /// inside the path succeeds, but not when the datapath id is unknown.
        /// </summary>
        public IOResult FindData(int datapath_id, int[] record_id, out List<DatafileInfo> dfi)
        {
            dfi = new List<DatafileInfo>();
            IOResult result = new IOResult();
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            string datapath = string.Empty;

            result = mir.GetDatapathFromID(datapath_id, out datapath);
            if (result.IsSuccess)
            {
                result = dpr.FindDataFile(datapath, record_id);
                if (result.IsSuccess)
                {
                    // An empty list is substituted when the data property is missing.
                    dfi = result.GetDataProperty<List<DatafileInfo>>(new List<DatafileInfo>());
                    result.Properties.Set("datapath", datapath);
                }
                else
                {
                    result.Properties.Set("datapath", datapath);
                    WriteToDebugErrorLog("FindData0", result.Message);
                }
            }
            else
            {
                result.Message = "Datapath id : " + datapath_id.ToString() + " not found.";
                WriteToDebugErrorLog("FindData1", result.Message);
            }

            return result;
        }


        /// <summary>
        /// Lists the four user data kinds (Other, Picture, Sound, Video) but not placeholders. Any
        /// "usedspace" property that BasicDataPathValidation reads from this result comes from the
        /// reader.
        /// </summary>
        public IOResult FindData(int datapath_id, out DatafileInfo[] datafiles)
        {
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            string datapath = string.Empty;
            datafiles = new DatafileInfo[] { };

            IOResult result = mir.GetDatapathFromID(datapath_id, out datapath);
            if (result.IsSuccess)
            {
                DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
                dpr.RequestTimeout = this.RequestTimeout;
                result = dpr.GetDataFiles(datapath, new DatafileTypes[] { DatafileTypes.Other, DatafileTypes.Picture, DatafileTypes.Sound, DatafileTypes.Video });
                if (result.IsSuccess)
                {
                    datafiles = result.GetDataProperty<DatafileInfo[]>(new DatafileInfo[] { });
                    result.Properties.Set("datapath", datapath);
                }
                else
                {
                    WriteToDebugErrorLog("FindData2", result.Message);
                }
            }
            else
            {
                result.Message = "Datapath id : " + datapath_id.ToString() + " not found.";
                WriteToDebugErrorLog("FindData3", result.Message);
            }

            return result;
        }


        /// <summary>
        /// Same listing as the id overload, but takes the path name directly and skips the master
        /// index lookup; failures are not logged here.
        /// </summary>
        public IOResult FindData(string datapath, out DatafileInfo[] datafiles)
        {
            datafiles = new DatafileInfo[] { };
            IOResult result = new IOResult();

            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dpr.RequestTimeout = this.RequestTimeout;
            result = dpr.GetDataFiles(datapath, new DatafileTypes[] { DatafileTypes.Other, DatafileTypes.Picture, DatafileTypes.Sound, DatafileTypes.Video });
            if (result.IsSuccess)
            {
                datafiles = result.GetDataProperty<DatafileInfo[]>(new DatafileInfo[] { });
                result.Properties.Set("datapath", datapath);
            }

            return result;
        }


        /// <summary>
        /// Whenever the index lookup fails, the returned result is the version 2 file scan's
        /// answer. An index error is therefore not reported separately from "date not found".
        /// </summary>
        public IOResult DateExists(string datapath, DateTime date)
        {
            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dpr.RequestTimeout = this.RequestTimeout;
            IOResult result = dpr.DateExistsInDB(datapath, date);
            if (!result.IsSuccess)
            {//BUG 3067 - handles version2 fallback, not all version2 will have daytables so check the datafiles.
                V2DataFileFormat v2dff = new V2DataFileFormat();
                result.Set(v2dff.DateExists(datapath, date));
            }

            return result;
        }


        /// <summary>
        /// this replaces the date exists method in the video database.
        /// </summary>
        /// <date>2012.9.13</date>
        /// <returns></returns>
        public List<DateTime> GetDates()
        {
            // Reads from the shared DayTableCache rather than any datapath index, and returns an
            // empty list when no collection is available.
            List<DateTime> result = new List<DateTime>();
            DayTableCollection dtc;
            if (DayTableCache.GetDayTableCollection(out dtc))
            {
                result = dtc.GetDates().ToList();
            }

            return result;
        }


        /// <summary>
        /// Tries each path from the master index in order, index first and then the version 2 file
        /// scan, and stops at the first path that reports the date. With no paths the result stays
        /// false from Set(false). If the datapath list cannot be read, that failure is returned.
        /// </summary>
        public IOResult DateExists(DateTime date)
        {
            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dpr.RequestTimeout = this.RequestTimeout;
            List<DatapathInformation> alldpi;
            IOResult result = GetDatapaths(out alldpi);
            if (result.IsSuccess)
            {
                result.Set(false);

                foreach (DatapathInformation dp in alldpi)
                {
                    result = dpr.DateExistsInDB(dp.DatapathName, date);
                    if (result.IsSuccess)
                    {
                        break;
                    }
                    else
                    {
                        V2DataFileFormat v2dff = new V2DataFileFormat();
                        result.Set(v2dff.DateExists(dp.DatapathName, date));
                        if (result.IsSuccess)
                        {
                            break;
                        }
                    }
                }                
            }

            return result;
        }


        /// <summary>
        /// Unlike the FindData listings, the legacy listing includes placeholders alongside the
        /// four user data kinds.
        /// </summary>
        public IOResult FindAllDataFromLegacyIndex(string datapath, out DatafileInfo[] datafiles)
        {
            datafiles = new DatafileInfo[] { };
            IOResult result = new IOResult();
            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dpr.RequestTimeout = this.RequestTimeout;

            result = dpr.GetDataFilesFromLegacyIndex(datapath, new DatafileTypes[]{DatafileTypes.Other, DatafileTypes.Picture, DatafileTypes.Sound, DatafileTypes.Video, DatafileTypes.Placeholder});
            if (result.IsSuccess)
            {
                datafiles = result.GetDataProperty<DatafileInfo[]>(new DatafileInfo[] { });
                result.Properties.Set("datapath", datapath);
            }

            return result;
        }


        /// <summary>
        /// Looks up entries by datafile name in the legacy index, returning any matches as an
        /// array.
        /// </summary>
        public IOResult FindByNameFromLegacyIndex(string datapath, string datafile_name, out DatafileInfo[] datafiles)
        {
            datafiles = new DatafileInfo[] { };
            IOResult result = new IOResult();
            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dpr.RequestTimeout = this.RequestTimeout;

            result = dpr.GetDataFileByNameLegacyIndex(datapath, datafile_name);
            if (result.IsSuccess)
            {
                datafiles = result.GetDataProperty<DatafileInfo[]>(new DatafileInfo[] { });
                result.Properties.Set("datapath", datapath);
            }

            return result;
        }


        /// <summary>
        /// Lists only placeholder entries and, unlike FindData, adds no "datapath" property. Any
        /// "freespace" property that BasicDataPathValidation reads from this result comes from the
        /// reader.
        /// </summary>
        public IOResult FindPlaceholders(int datapath_id, out DatafileInfo[] datafiles)
        {
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            string datapath = string.Empty;
            datafiles = new DatafileInfo[] { };

            IOResult result = mir.GetDatapathFromID(datapath_id, out datapath);
            if (result.IsSuccess)
            {
                DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
                dpr.RequestTimeout = this.RequestTimeout;
                result = dpr.GetDataFiles(datapath, new DatafileTypes[]{DatafileTypes.Placeholder});
                if (result.IsSuccess)
                {
                    datafiles = result.GetDataProperty<DatafileInfo[]>(new DatafileInfo[] { });
                }
            }
            else
            {
                result.Message = "Datapath id : " + datapath_id.ToString() + " not found.";
            }

            return result;
        }


        /// <summary>
        /// Same placeholder listing, by path name instead of id.
        /// </summary>
        public IOResult FindPlaceholders(string datapath, out DatafileInfo[] datafiles)
        {
            datafiles = new DatafileInfo[] { };
            IOResult result = new IOResult();

            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            dpr.RequestTimeout = this.RequestTimeout;
            result = dpr.GetDataFiles(datapath, new DatafileTypes[] { DatafileTypes.Placeholder });
            if (result.IsSuccess)
            {
                datafiles = result.GetDataProperty<DatafileInfo[]>(new DatafileInfo[] { });
            }

            return result;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="data_id"></param>
        /// <param name="wait">By default API should wait for the record delete to complete before returning.  but set wait false to return before delete is complete.</param>
        /// <returns></returns>
        public IOResult DeleteData(long data_id, bool wait)
        {
            // For any known datapath id, the master index records Success for that path after the
            // delete attempt, even when the delete itself failed. An unknown id returns the lookup
            // failure and touches nothing.
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            string datapath = string.Empty;
            int datapath_id = 0;
            int record_id = 0;
            General.ConvertFromDataID(data_id, out datapath_id, out record_id);

            IOResult result = mir.GetDatapathFromID(datapath_id, out datapath);
            if (result.IsSuccess)
            {
                DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
                result = dpw.DeleteDataFile(datapath, record_id, wait);
                WriteToDebugLog("DeleteData", string.Format("DELETE: {0}, {1}, dataid:{2}, recordid:{3} ", 
                    (!result.IsSuccess ? "FAILED" : "SUCCESS"), datapath, data_id, record_id));
                // With wait false the delete may still be running, so the writer's result is
                // replaced with success; the debug log line above still records the writer's own
                // outcome.
                if (!wait)
                {
                    result.Set(true);
                }
                MasterIndexWriter miw = new MasterIndexWriter(_iorequest_group.DatabaseID);
                miw.SetSelectedDatapathResult(datapath_id, new IOResult(IOResult.DatabaseResult.Success, string.Empty));
            }

            return result;
        }


        /// <summary>
        /// Reads the id from the path's own system table, not from the master index; id stays 0 on
        /// failure.
        /// </summary>
        public IOResult GetDataPathID(string datapath, out int id)
        {
            id = 0;
            DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpr.GetSystemTable(datapath);
            if (result.IsSuccess)
            {
                SystemTable st = result.GetDataProperty<SystemTable>(null);
                result.Set((st != null));
                if (result.IsSuccess)
                {
                    id = st.DatapathID;
                }
                else
                {
                    result.Message = "Failed to retreive system table for " + datapath;
                }
            }

            return result;
        }


        /// <summary>
        /// Sums MaximumSize, and MaximumSize minus UsedSpace, over every listed path, skipping
        /// paths whose system table cannot be read. Example: paths of 100 and 50 with 30 and 10
        /// used give total 150 and free 110. The returned result is from the last path's read, or
        /// from the list read when there are no paths.
        /// </summary>
        public IOResult GetDatabaseSpaceInformation(out long total_space, out long free_space)
        {
            total_space = 0;
            free_space = 0;
            List<DatapathInformation> datapaths;
            IOResult result = this.GetDatapaths(out datapaths);
            if (datapaths != null)
            {
                DataPathReader dpr = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
                foreach (DatapathInformation dp in datapaths)
                {
                    result = dpr.GetSystemTable(dp.DatapathName);
                    SystemTable st = result.GetDataProperty<SystemTable>(null);
                    if (st != null)
                    {
                        total_space += st.MaximumSize;
                        free_space += st.MaximumSize - st.UsedSpace;
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// quick test on usedspace and freespace which are set on a datapath, 
        /// then count data files in folder and ensure against index.
        /// usefull for gui, need faster response.
        /// </summary>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public IOResult BasicDataPathValidation(string datapath)
        {
            int datapath_id = 0;

            IOResult result = GetDataPathID(datapath, out datapath_id);
            if (result.IsSuccess)
            {
                //read index
                long user_space = 0;
                long place_space = 0;
                int userfilecount = 0;
                int placefilecount = 0;
                DatafileInfo[] datafiles = null;

                result = FindData(datapath_id, out datafiles);
                if (result.IsSuccess)
                {
                    // Missing properties read as 0, so a reader that omits them makes the later
                    // comparisons run against 0.
                    user_space = result.Properties.Get<long>("usedspace", 0);
                    userfilecount = datafiles.Length;
                    // datafiles is reused for the placeholder listing; the user count has already
                    // been taken from it.
                    result = FindPlaceholders(datapath_id, out datafiles);
                    if (result.IsSuccess)
                    {
                        place_space = result.Properties.Get<long>("freespace", 0);
                        placefilecount = datafiles.Length;
                    }
                }

                if (result.IsSuccess)
                {
                    //count physical files, if already open, comes from cache.
                    int file_count = this._filesystem_io.GetPhysicalDataFileList(datapath).Count;
                    result.Set((userfilecount + placefilecount) == file_count);
                    if (!result.IsSuccess)
                    {
                        result.Message = "Datapath failed basic validation, index to physical file count mismatch, " + datapath;
                    }
                    else
                    {
                        DataPathReader system_table_reader = new DataPathReader(_iorequest_group.DatapathIndexRequestHandler);
                        result = system_table_reader.GetSystemTable(datapath);
                        if (result.IsSuccess)
                        {
                            SystemTable st = result.GetDataProperty<SystemTable>(null);
                            result.Set(st != null);
                            if (result.IsSuccess)
                            {
                                // The two space checks stop at the first mismatch, so only one
                                // message is set.
                                if (st.UsedSpace != user_space)
                                {
                                    result.Set(false);
                                    result.Message = "Datapath failed basic validation, Used space mismatch";
                                }
                                if (result.IsSuccess && (st.PlaceHoldersExist != place_space))
                                {
                                    result.Set(false);
                                    result.Message = "Datapath failed basic validation, Free space mismatch";
                                }
                            }
                            else
                            {
                                result.Message = "Datapath failed basic validation, (system table null), error getting system table from " + datapath;
                            }
                        }
                        else
                        {
                            result.Message = "Datapath failed basic validation, error getting system table from " + datapath;
                        }
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// return a list of all physical files in a given data path
        /// </summary>
        /// <date>2008.1.31</date>
        /// <param name="datapath"></param>
        /// <returns></returns>
        public List<string> GetPhysicalDataFileList(string datapath)
        {
            // Passes straight through to FileSystemIO; the same listing supplies the physical file
            // count in both validations.
            List<string> result = this._filesystem_io.GetPhysicalDataFileList(datapath);
            return result;
        }


        /// <summary>
        /// quick compare of datafile sizes against index.
        /// useful with validation process.
        /// </summary>
        /// <date>2008.1.31</date>
        /// <return></return>
        public IOResult LongDataPathValidation(string datapath)
        {           
            // Slower than the basic check because it opens every indexed file. Each user file and
            // placeholder must match its indexed FileSize, and each placeholder must also pass
            // FileSystemIO's placeholder check. Finally, the indexed total must equal the physical
            // file count. An exception while reading a size, such as FileInfo.Length on a missing
            // file, becomes a failed result carrying the exception message.
            int datapath_id = 0;

            IOResult result = GetDataPathID(datapath, out datapath_id);
            if (result.IsSuccess)
            {
                int userfilecount = 0;
                int placefilecount = 0;
                DatafileInfo[] datafiles = null;

                result = FindData(datapath_id, out datafiles);
                if (result.IsSuccess)
                {
                    userfilecount = datafiles.Length;
                    // The user file count is stored on this result and carried into the
                    // placeholder pass's result through the bag below.
                    result.Properties.Set("userdatafiles", userfilecount);
                    try
                    {
                        for (int c = 0; c < datafiles.Length; c++)
                        {
                            FileInfo ud = new FileInfo(Path.Combine(datapath, datafiles[c].Datafilename));
                            result.Set(ud.Length == datafiles[c].FileSize);
                            if (!result.IsSuccess)
                            {
                                result.Message = "User data file size mismatch," + ud.FullName;
                                break;
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        result.Set(false);
                        result.Message = "Userdata validation failure, " + exp.Message;
                    }
                }
                else
                {
                    result.Message += ", Error retreiving userdata file info";
                }

                if (result.IsSuccess)
                {
                    // The placeholder lookup replaces result, so the user pass's properties are
                    // copied aside here and merged back afterwards. Because of this, userdatafiles
                    // survives into the final result even if the placeholder lookup fails.
                    BasicPropertyBag bag = new BasicPropertyBag();
                    bag.Add(result.Properties);
                    result = FindPlaceholders(datapath_id, out datafiles);
                    if (result.IsSuccess)
                    {
                        placefilecount = datafiles.Length;
                        result.Properties.Set("placeholders", placefilecount);
                        try
                        {
                            for (int c = 0; c < datafiles.Length; c++)
                            {
                                FileInfo pl = new FileInfo(Path.Combine(datapath, datafiles[c].Datafilename));
                                result.Set(pl.Length == datafiles[c].FileSize);
                                if (!result.IsSuccess)
                                {
                                    result.Message = "Placeholder file size mismatch, " + pl.FullName;
                                    break;
                                }

                                // A matching size is not enough for a placeholder; the file must
                                // also pass IsDataFilePlaceHolder.
                                result.Set(this._filesystem_io.IsDataFilePlaceHolder(pl.FullName));
                                if (!result.IsSuccess)
                                {
                                    result.Message = "Index describes file as a placeholder, but file failed placeholder verification, " + pl.FullName;
                                    break;
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            result.Set(false);
                            result.Message = "Placeholder validation failuer, " + exp.Message;
                        }
                    }
                    result.Properties.Add(bag);
                }

                if (result.IsSuccess)
                {//file count being stored as a loose value, just for use in messages.
                    int file_count = this._filesystem_io.GetPhysicalDataFileList(datapath).Count;
                    result.Properties.Set("filecount", file_count);
                    // Example: 20 user files and 5 placeholders in the index need exactly 25
                    // physical files.
                    result.Set((userfilecount + placefilecount) == file_count);
                    if (!result.IsSuccess)
                    {
                        result.Message = "Datapath failed long validation, index to physical file count mismatch, " + datapath;
                    }
                }                
            }

            return result;
        }


        /// <summary>
        /// Finds the record's index entry for its file name, resolves the path name again from the
        /// same data id, then reads the object back with the binary serializer. A null from the
        /// serializer is treated as failure, and data stays default(T).
        /// </summary>
        public IOResult LoadSerializedData<T>(long data_id, out T data)
        {
            data = default(T);
            DatafileInfo dfinfo = null;

            IOResult result = FindData(data_id, out dfinfo);
            if (result.IsSuccess)
            {
                string datapath = string.Empty;

                result = GetDatapathName(data_id, out datapath); 
                if (result.IsSuccess)
                {
                    string serializedfile = Path.Combine(datapath, dfinfo.Datafilename);
                    ValriRen.Utilities.XML.Binary.Serialize s = new ValriRen.Utilities.XML.Binary.Serialize();
                    object o = s.FromDisk(serializedfile);

                    result.Set(o != null);
                    if (result.IsSuccess)
                    {
                        data = (T)o;
                    }
                    else
                    {
                        result.Message = "Failed to deserialize from file";
                        _WriteToLog(LoggingBase.LogActivityType.Error, "LoadSerializedData", result.Message);
                    }
                }
                else
                {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "LoadSerializedData", result.Message);
                }
            }
            else
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "LoadSerializedData", result.Message);
            }

            return result;
        }


        /// <summary>
        /// Writes the object to a uniquely named temp file, then adds that file as a new Other
        /// record through AddData, which chooses the path. The temp file is deleted only when the
        /// add succeeds.
        /// </summary>
        private IOResult _SaveSerializedData(object data)
        {
            ValriRen.Utilities.XML.Binary.Serialize s = new ValriRen.Utilities.XML.Binary.Serialize();
            string serializedfile = Path.Combine(this.TemporaryWorkFolder, Guid.NewGuid().ToString() + ".serialized");

            IOResult result = new IOResult();
            result.Set(s.ToDisk(serializedfile, data, true));
            if (result.IsSuccess)
            {
                DatafileInfo dfinfo = new DatafileInfo();
                dfinfo.CameraNumber = -1;//so we cant sort with other user files.
                dfinfo.Datafilename = serializedfile;
                dfinfo.EndTime = DateTime.Now;
                dfinfo.FileType = DatafileTypes.Other;
                dfinfo.StartTime = DateTime.Now;
                dfinfo.FrameSize = "NA";

                result = AddData(dfinfo);
                if (result.IsSuccess)
                {//delete temporary file.
                    _filesystem_io.DeleteFile(serializedfile);
                }
            }
            else
            {
                result.Message = "Failed to serialize data before saving to database";
                _WriteToLog(LoggingBase.LogActivityType.Error, "_SaveSerializedDataToDatabase", result.Message);
            }

            return result;
        }


        public IOResult SaveSerializedData(object data)
        {
            // On success the result carries AddData's data_id property, which later
            // LoadSerializedData, UpdateSerializedData or DeleteData calls need.
            IOResult result = _SaveSerializedData(data);
            return result;
        }


        /// <summary>
        /// Always saves a new record instead of overwriting, so the data gets a new data_id. A null
        /// data_id makes this a plain save. The old record is deleted without waiting, and a
        /// no-wait delete only reports failure when the old datapath id cannot be resolved; that
        /// failure is just logged.
        /// </summary>
        public IOResult UpdateSerializedData(long? data_id, object data)
        {
            IOResult result = new IOResult();

            result = _SaveSerializedData(data);
            if (result.IsSuccess && data_id.HasValue)
            {//save successful, delete old data, but have the record durring save failure.
                if (!DeleteData(data_id.Value, false).IsSuccess)
                {
                    _WriteToLog(LoggingBase.LogActivityType.Error, "UpdateSerializedData", "Failed to delete data_id , " + data_id.Value.ToString());
                }
            }

            return result;
        }


        /// <summary>
        /// adds a datafileinfo to the index without checking on freespace, the calling object should already know where its going.
        /// a DataPathNotifyAdd event is raised when completed.  The Result can then be found and cached for future referece.
        /// on successful completion, IOResult.Properties.DataPath and Data can be used retreived.
        /// </summary>
        /// <param name="datapath_name"></param>
        /// <param name="dfileinfo"></param>
        /// <returns></returns>
        public IOResult AddUncheckedDataFileInfo(string datapath_name, DatafileInfo dfileinfo)
        {
            // Goes straight to the datapath writer. There is no master index path selection and no
            // result recording, and no data_id is computed; instead the datafile info itself is
            // returned as "datapathinfo".
            DataPathWriter dpw = new DataPathWriter(_iorequest_group.DatapathIndexRequestHandler);
            IOResult result = dpw.AddDataFile(datapath_name, dfileinfo);
            if (result.IsSuccess)
            {
                result.Properties.Set("datapathinfo", dfileinfo);
                result.Properties.Set("datapath", datapath_name);
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "Added unchecked datafileinfo , id: " + dfileinfo.DBRecordID.ToString());
            }

            return result;
        }


        public int GetNextDatapathID()
        {
            // 0 is returned when the master index request fails.
            int next_id = 0;
            MasterIndexReader mir = new MasterIndexReader(_iorequest_group.DatabaseID);
            IOResult result = mir.GetNextDatapathID();
            if (result.IsSuccess)
            {
                next_id = (int)result.GetDataProperty<int>(0);
            }

            return next_id;
        }
    }
}
