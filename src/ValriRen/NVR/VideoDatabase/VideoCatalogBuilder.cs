/*
 * Turns a camera and a time range into CameraRecordCatalog entries keyed by data ID, then looks up
 * the data file for each entry. CreateCatalogIndex walks the range one day at a time, loads that
 * day's DayTable through DatabaseAccessMethod and pages through the camera's records in batches.
 * GetFileInformation then fills the file paths of the collected catalogs, and SortAscending or
 * SortDescending order them by record start time. Both long-running methods raise CatalogProgress
 * and stop early through a cancel flag guarded by a lock, which either Cancel or a handler setting
 * Cancel on the event arguments can raise. DatabaseAccessMethod must be set before either method
 * runs.
 */
namespace ValriRen.NVR.VideoDatabase
{
    #region Using Directives

    using ValriRen.NVR;
    using ValriRen.NVR.Database;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    #endregion Using Directives

    public class VideoCatalogBuilder: LoggingBase
    {
        #region Properties

        public string ID { get; set; }
        public bool StartDateMustExist { get; set; }
        public string ProgressMessagePrefix { get; set; }
        public string ProgressMessageSuffix { get; set; }

        /// <summary>
        /// The constructor supplies this when it gets an IORequestGroup; otherwise it must be
        /// assigned before cataloging, since both query methods call it without a null check.
        /// </summary>
        public IVideoDatabaseAccess DatabaseAccessMethod { get; set; } 

       #endregion Properties

        #region Events

        /// <summary>
        /// Raised synchronously on the thread that runs CreateCatalogIndex or GetFileInformation,
        /// both during the run and once at its end. A handler can set Cancel on the arguments to
        /// stop the run.
        /// </summary>
        public event EventHandler<CatalogProgressEventArgs> CatalogProgress;

        public class CatalogProgressEventArgs: NVR.Utilities.ProgressEventArgs
        {
            public string ID { get; set; }
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public DateTime CurrentTime { get; set; }
            public bool Completed { get; set; }
            public bool Success { get; set; }
            public bool Cancel { get; set; }

            /// <summary>
            /// The defaults describe a successful step that is not yet complete and has not asked
            /// to cancel.
            /// </summary>
            public CatalogProgressEventArgs()
            {
                Completed = false;
                Success = true;
                Cancel = false;
            }
        }

        #endregion Events

        #region Fields

        private Constants _constants = new Constants();
        /// <summary>
        /// Cancel sets this flag and _Cancelled reads it, both under _sync_cancel, so another
        /// thread can stop a run. CreateCatalogIndex clears it on entry but GetFileInformation does
        /// not, so a flag still set from an earlier cancel makes GetFileInformation stop at once.
        /// </summary>
        private bool _cancel = false;
        private object _sync_cancel = new object();

        #endregion Fields
 

	    #region Constructors, Destructors


	    /// <summary>
	    /// A null iorequest_group leaves DatabaseAccessMethod null. StartDateMustExist defaults to
	    /// true, so by default the exact-time query on the start day must return IDs for that day
	    /// to succeed.
	    /// </summary>
	    public VideoCatalogBuilder( string reference_id, IORequestGroup iorequest_group  )
        {
            if(iorequest_group != null)
            {
                DatabaseAccessMethod = new VideoDatabaseDefaultAccess( iorequest_group );
            }
            ID = reference_id;
            StartDateMustExist = true;
            ProgressMessagePrefix = string.Empty;
            ProgressMessageSuffix = string.Empty;            
        }

        #endregion Constructors, Destructors

        #region Public Methods

        /// <summary>
        /// Can be called from a progress handler or from another thread. The running method stops
        /// at its next _Cancelled check, which comes once per day, per batch and per catalog or
        /// file lookup.
        /// </summary>
        public void Cancel()
        {
            lock(_sync_cancel)
            {
                _cancel = true;
            }
        }

        /// <summary>
        /// Returns true only when at least one batch of records was cataloged and the run was not
        /// cancelled, and the out dictionary holds whatever was cataloged even when the result is
        /// false. The local success tracks the last day table's load or start-time query and only
        /// steers the final message and log level.
        /// </summary>
        public bool CreateCatalogIndex( int camera_id, DateTime start, DateTime end, out Dictionary<long, CameraRecordCatalog> dataid_catalog )
        {
            _WriteToLog( LogActivityType.Information, "CreateCatalogIndex", "Starting, CameraID:" + camera_id.ToString() + ", start :" + start.ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) + ", end : " + end.ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) );
            _cancel = false;
            bool success = false;

            bool catalogs_found = false;

            dataid_catalog = new Dictionary<long, CameraRecordCatalog>();

            DateTime current_date = start;
            // Each pass of this loop handles one calendar day: the first pass starts at the exact
            // start time and later passes start at midnight. For example, a start of day 1 10:30
            // and an end of day 3 08:00 gives passes at day 1 10:30, day 2 00:00 and day 3 00:00.
            while(current_date <= end.AddMilliseconds(1) && !_Cancelled())
            {
                //report progress
                if(CatalogProgress != null)
                {
                    CatalogProgressEventArgs eventargs = new CatalogProgressEventArgs();
                    eventargs.Completed = false;
                    eventargs.CurrentTime = current_date;
                    eventargs.EndTime = end;
                    eventargs.ID = ID;
                    eventargs.StartTime = start;
                    eventargs.Success = true;
                    eventargs.Message = ProgressMessagePrefix + "Building catalog from date range." + ProgressMessageSuffix;
                    eventargs.Percentage = NVR.Utilities.General.CalculateTimePercentage( start, end, current_date );

                    CatalogProgress( this, eventargs );
                    if(eventargs.Cancel)
                    {
                        Cancel();
                    }
                }

                // table_matched is declared inside the loop, so it is false on every pass.
                // Together with the date test, this means only the pass for the start day uses the
                // exact-time query.
                bool table_matched = false;
                DateTime day_date = current_date.Date;

                // Only the first day table ID returned for the date is used.
                DayTableCollection collection = DatabaseAccessMethod.GetDayTableCollection();
                List<long> daytable_ids = collection.GetDayTableID( current_date );
                _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", "daytable ids found " + daytable_ids.Count.ToString() + " for " + current_date.ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) );

                if(daytable_ids.Count > 0)
                {
                    long daytable_id = daytable_ids[0];
                    DayTable dt;

                    success = DatabaseAccessMethod.LoadDayTable( daytable_id, out dt );

                    if(success)
                    {
                        //query the daytable
                        List<long> data_ids = new List<long>();
                        //daytable queried using the specific start point
                        bool use_specific_query = false;
                        // Only the start day is first queried at the exact time in current_date.
                        if(current_date.Date == start.Date)
                        {
                            use_specific_query = !table_matched;
                            table_matched = true;
                        }

                        if(use_specific_query)
                        {
                            data_ids = dt.GetDataIDs( camera_id, current_date.Hour, current_date.Minute, current_date.Second, current_date.Millisecond );

                            // With StartDateMustExist, an empty exact-time result fails the pass
                            // and leaves data_ids empty, so nothing is cataloged for that day.
                            // Without it, the query falls back to the next records after the start
                            // time.
                            if(StartDateMustExist)
                            {
                                success = data_ids.Count > 0;
                            }
                            else
                            {
                                //continue querying for queries after the provided date until the query is fulfilled
                                if(data_ids.Count == 0)
                                {
                                    data_ids = dt.GetNextDataID( camera_id, current_date );
                                    success = data_ids.Count > 0;
                                }
                            }
                        }
                        else
                        {
                            // Later days query forward from midnight, and success keeps the true
                            // value from the day table load.
                            data_ids = dt.GetNextDataID( camera_id, current_date );
                        }

                        if(!success)
                        {
                            _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", "NO data ids found for camera id : " + camera_id.ToString() + ", date  " + current_date.ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) );

                        }
                        else
                        {
                            _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", data_ids.Count.ToString() + " data ids found for camera id : " + camera_id.ToString() + ", date  " + current_date.ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) );
                        }

                        _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", "Starting daytable query" );
                        // Pages through the day table. Each batch is cataloged, then current_date
                        // moves to the latest EndTime in the batch and the next batch is fetched
                        // from there. Paging stops when a batch is empty, when a batch starts
                        // after end, or when a cancel arrives.
                        while(data_ids.Count > 0 && !_Cancelled())
                        {
                            _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", "DT Query Start time " + GetLowestDate( dt, data_ids ).ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) );
                            _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", "DT Query End time " + GetHighestDate( dt, data_ids ).ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) );

                            //if the end time is before the date being querting go to the next daytable
                            if(dt.GetCameraRecord( data_ids[data_ids.Count - 1] ).StartTime <= end.AddMilliseconds( 1 ))
                            {
                                DateTime last_query_time = GetLowestDate( dt, data_ids );
                                catalogs_found = true;
                                //make new catalogs 
                                for(int i = 0; i < data_ids.Count; i++)
                                {
                                    _WriteToLog( LogActivityType.Information, "CreateCatalogIndex", "Adding catalog for id : " + data_ids[i].ToString() + " start time : " + dt.GetCameraRecord( data_ids[i] ).StartTime.ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) );


                                    CameraRecordCatalog catalog = new CameraRecordCatalog( data_ids[i], dt.GetCameraRecord( data_ids[i] ) );
                                    // Keyed by data ID, so an ID returned again in a later batch
                                    // or on a later day overwrites its earlier catalog instead of
                                    // adding a duplicate.
                                    dataid_catalog[data_ids[i]] = catalog;

                                    if(_Cancelled())
                                    {
                                        break;
                                    }

                                }


                                // GetHighestDate uses record EndTime, so the next query resumes
                                // after the end of the latest recording in the batch; records
                                // ending at 10:05 and 10:12 move the query point to 10:12.
                                current_date = GetHighestDate( dt, data_ids );
                                bool success_get_nextdata = false;
                                while(!success_get_nextdata)
                                {
                                    data_ids = dt.GetNextDataID( camera_id, current_date );
                                    //verify that the get next data method is moving up the list by checking if the first returned id has a lower respective date than the last queried set
                                    if(data_ids.Count > 0)
                                    {
                                        DateTime ldt = GetLowestDate( dt, data_ids );

                                        // A new batch that starts at the same time as the previous
                                        // one means GetNextDataID made no progress. The IDs are
                                        // logged and dropped and the query point moves on by one
                                        // second, and the inner loop repeats until a different or
                                        // empty batch comes back.
                                        if(ldt == last_query_time)
                                        {
                                            _WriteToLog( LogActivityType.Error, "CreateCatalogIndex", "Daytable query GetNextDataID retreived the same data ids as last call. Error logged but processing will continue. Data may be missing" );
                                            _WriteToLog( LogActivityType.Error, "CreateCatalogIndex", "current time : " + current_date.ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) );
                                            _WriteToLog( LogActivityType.Error, "CreateCatalogIndex", "start time : " + ldt.ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) + ", last start time retreived : " + last_query_time.ToString( _constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING ) );
                                            _WriteToLog( LogActivityType.Error, "CreateCatalogIndex", "number of data ids found : " + data_ids.Count.ToString() );
                                            foreach(long id in data_ids)
                                            {
                                                _WriteToLog( LogActivityType.Error, "CreateCatalogIndex", "data id found : " + id.ToString() );
                                            }

                                            data_ids.Clear();
                                            current_date = current_date.AddSeconds( 1 );
                                        }
                                        else
                                        {
                                            success_get_nextdata = true;
                                        }

                                    }
                                    else
                                    {
                                        success_get_nextdata = true;
                                    }
                                }

                            }
                            else
                            {
                                data_ids.Clear();
                                _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", "Daytable query terminating, end time passed.");
                            }

                        }
                        _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", "Finished daytable query" );
                    }
                    else
                    {
                        success = false;
                        _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", "Failed to load daytable for id " + daytable_id.ToString() );
                    }
                }

                // Advances from this pass's own midnight, not from the current_date moved by
                // paging, so the next pass always begins at the following midnight.
                current_date = day_date.AddDays( 1 );
            }

            //result should be true if at least one daytable query contained data/catalogs
            if(catalogs_found)
            {
                // A cancel after cataloging turns the result false even though the dictionary
                // already holds entries.
                catalogs_found = !_Cancelled();
            }

            if(CatalogProgress != null)
            {
                CatalogProgressEventArgs eventargs = new CatalogProgressEventArgs();
                eventargs.Completed = true;
                eventargs.CurrentTime = end;
                eventargs.EndTime = end;
                eventargs.ID = ID;
                eventargs.StartTime = start;
                eventargs.Success = catalogs_found;
                // The message checks for a cancel first and then the last success value. A range
                // whose final day has no day table still reports success if an earlier day set
                // success to true.
                eventargs.Message = _Cancelled() ? "Catalog Process Cancelled" : success ? "Cataloging Completed Successfully" : "Cataloging Failed. Verify date range exists.";
                eventargs.Percentage = 100;

                CatalogProgress( this, eventargs );
                _WriteToLog( success ? LogActivityType.Information : LogActivityType.Error, "CreateCatalogIndex", eventargs.Message);
            }

            _WriteToLog( LogActivityType.DebugData, "CreateCatalogIndex", "Method exsiting with result : " + catalogs_found.ToString() );
            return catalogs_found;
        }

        /// <summary>
        /// Returns the earliest StartTime among the batch's records. A single ID skips the sort. An
        /// empty list would throw ArgumentOutOfRangeException on dates[0], but the callers here
        /// only pass non-empty lists.
        /// </summary>
        public DateTime GetLowestDate( DayTable dt, List<long> data_id )
        {
            List<DateTime> dates = new List<DateTime>();
            for(int i = 0; i < data_id.Count; i++)
            {
                dates.Add( dt.GetCameraRecord( data_id[i] ).StartTime );
            }

            DateTime ret;
            if(dates.Count == 1)
            {
                ret = dates[0];
            }
            else
            {
                dates = _SortAscending( dates );
                ret = dates[0];
            }

            return ret;
        }

        /// <summary>
        /// Returns the latest EndTime, not StartTime, among the records, which is the point that
        /// paging resumes from.
        /// </summary>
        public DateTime GetHighestDate( DayTable dt, List<long> data_id )
        {
            List<DateTime> dates = new List<DateTime>();
            for(int i = 0; i < data_id.Count; i++)
            {
                dates.Add( dt.GetCameraRecord( data_id[i] ).EndTime );
            }

            DateTime ret;
            if(dates.Count == 1)
            {
                ret = dates[0];
            }
            else
            {
                dates = _SortDescending( dates );
                ret = dates[0];
            }

            return ret;
        }

        /// <summary>
        /// Fills DataFilePath and DataFileInformation for each catalog in dictionary order. It
        /// stops at the first entry whose lookup fails twice, which leaves the later entries
        /// unfilled. An empty catalog leaves success false, so it returns false and reports
        /// failure.
        /// </summary>
        public bool GetFileInformation( Dictionary<long, CameraRecordCatalog> catalog )
        {
            bool success = false;

            // The key in FindData's result properties whose value is the folder that Datafilename
            // is joined to.
            string datapath = "datapath";

            _WriteToLog( LogActivityType.Information, "GetFileInformation", "Searching database index for file information" );
            ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo datafile_info;


            int i = 0;
            foreach(long id in catalog.Keys)
            {
                if( _Cancelled())
                {
                    break;
                }

                Database.IOResult result = DatabaseAccessMethod.FindData( catalog[id].DataID, out datafile_info );
                success = result.IsSuccess;
                if(!success)
                {
                    //one try on failing
                    System.Threading.Thread.Sleep( 1000 );
                    result = DatabaseAccessMethod.FindData( catalog[id].DataID, out datafile_info );

                    success = result.IsSuccess;
                }


                if(success)
                {
                    catalog[id].DataFilePath = result.Properties.Get<string>( datapath, string.Empty );
                    catalog[id].DataFileInformation = datafile_info;
                    // An empty or whitespace path is left as returned instead of being combined.
                    // Otherwise a folder of "data" and a file of "x.dat" give "data\x.dat" on
                    // Windows.
                    if( !string.IsNullOrWhiteSpace( catalog[id].DataFilePath) )
                    {
                        catalog[id].DataFilePath = Path.Combine( catalog[id].DataFilePath, catalog[id].DataFileInformation.Datafilename );
                    }
                }
                if( !success)
                {
                    break;
                }

                ++i;

                //report progress
                EventHandler<CatalogProgressEventArgs> progress = CatalogProgress;
                if(progress != null)
                {
                    CatalogProgressEventArgs eventargs = new CatalogProgressEventArgs();
                    eventargs.Completed = false;
                    eventargs.ID = ID;
                    eventargs.Success = true;
                    eventargs.Message = "Getting file information for the catalog.";
                    // i counts the entries processed so far, for example 3 of 12 after the third
                    // lookup.
                    eventargs.Percentage = ValriRen.Utilities.Math.Percentage.CalculatePercentage( catalog.Count, i );

                    progress( this, eventargs );
                    if(eventargs.Cancel)
                    {
                        Cancel();
                    }
                }
            }

            if(success)
            {
                // As in CreateCatalogIndex, a cancel turns the result false even if every lookup
                // so far succeeded.
                success = !_Cancelled();
            }

            EventHandler<CatalogProgressEventArgs> temp = CatalogProgress;
            if(temp != null)
            {
                CatalogProgressEventArgs eventargs = new CatalogProgressEventArgs();
                eventargs.Completed = true;
                eventargs.ID = ID;
                eventargs.Success = success;
                eventargs.Message = _Cancelled() ? "Get File Information Process Cancelled" : success ? "Get File Information Process Completed Successfully" : "Get File Information Process Failed";
                eventargs.Percentage = 100;

                temp( this, eventargs );
                _WriteToLog( success ? LogActivityType.Information : LogActivityType.Error, "GetFileInformation", eventargs.Message ) ;

            }

            return success;
        }

        /// <summary>
        /// Returns a new list and leaves the dictionary unchanged.
        /// </summary>
        public List<CameraRecordCatalog> SortAscending( Dictionary<long, CameraRecordCatalog> dataid_catalog )
        {
            List<CameraRecordCatalog> list = _Sort( dataid_catalog, true );
           
            return list;
        }

        public List<CameraRecordCatalog> SortDescending( Dictionary<long, CameraRecordCatalog> dataid_catalog )
        {
            List<CameraRecordCatalog> list = _Sort( dataid_catalog, false );
            
            return list;
        }

        #endregion Public Methods

        #region Private Methods

        private bool _Cancelled()
        {
            bool cancelled = false;
            lock(_sync_cancel)
            {
                cancelled = _cancel;
            }
            return cancelled;
        }

        /// <summary>
        /// Sorts the start times, then maps each time back to the first catalog found with an equal
        /// StartTime. When catalogs share a StartTime, each of those slots receives the same
        /// first-found catalog, so that catalog repeats and the others sharing its time are left
        /// out.
        /// </summary>
        private List<CameraRecordCatalog> _Sort( Dictionary<long, CameraRecordCatalog> dataid_catalog, bool ascending )
        {
            List<CameraRecordCatalog> ret = new List<CameraRecordCatalog>();

            List<DateTime> dates = new List<DateTime>();
            foreach(var item in dataid_catalog.Values)
            {
                dates.Add( item.CameraRecord.StartTime );
            }

            if(ascending)
            {
                dates = _SortAscending( dates );
            }
            else
            {
                dates = _SortDescending( dates );
            }

            //match the sorted dates with the catalogs they came from
            for(int i = 0; i < dates.Count; i++)
            {
                foreach(var item in dataid_catalog.Values)
                {
                    if(dates[i] == item.CameraRecord.StartTime)
                    {
                        ret.Add( item );
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// List.Sort reorders the given list in place and the same list is returned, so the
        /// caller's list is reordered as well.
        /// </summary>
        private List<DateTime> _SortAscending( List<DateTime> list )
        {
            list.Sort( ( a, b ) => a.CompareTo( b ) );
            return list;
        }

        private List<DateTime> _SortDescending( List<DateTime> list )
        {
            list.Sort( ( a, b ) => b.CompareTo( a ) );
            return list;
        }

        #endregion Private Methods
    }

}
