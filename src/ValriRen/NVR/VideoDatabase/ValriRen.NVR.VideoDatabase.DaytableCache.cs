/*
 * Keeps an in-memory cache of day tables keyed by id, backed by a file manager for persistence
 * and, optionally, a per-datapath day table manager as a second source. Readers get clones, and
 * writers go through SetDayTable or _SetDayTableNoLock, which store a clone and record the id as
 * dirty. A timer, started lazily and firing every 100 ms, writes dirty tables at most once every 2
 * seconds. The same timer drains a queue that AddDataFileInfo fills, merging each video's info
 * into the day table for its start date or into a new one. A DayTableCollection maps ids to dates
 * and is built lazily. All shared state is guarded by locking the _daytables dictionary, and
 * nested calls re-enter that lock on the same thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using System.Diagnostics;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// Nothing here needs an instance. _init_collection builds nothing until SetCallbacks has
    /// supplied a file manager, so the collection stays null before then.
    /// </summary>
    public static class DayTableCache
    {
        /// <summary>
        /// Created once by _init and never disposed here.
        /// </summary>
        private static Timer _t_save;
        /// <summary>
        /// Replaced only when SetCallbacks is called with overwrite set.
        /// </summary>
        private static IDaytableFilemanager _filemanager;
        /// <summary>
        /// Optional; when null, every step that consults it is skipped.
        /// </summary>
        private static IDescreteDatapathDayTableManager _datapath_daytable_manager;      
        /// <summary>
        /// The datapath manager is set only from a non-null handler. It receives the filemanager
        /// argument even when _filemanager kept an earlier value because overwrite was false.
        /// </summary>
        public static void SetCallbacks(IDescreteDatapathDayTableManager datapath_daytable_handler, 
            Func<List<DatapathInformation>> getdatapaths_cb, IDaytableFilemanager filemanager, 
            bool overwrite = false )
        {            
            lock (_daytables)
            {               
                if (_filemanager == null || overwrite)
                    _filemanager = filemanager;                               
                if( (_datapath_daytable_manager == null || overwrite) && datapath_daytable_handler != null)
                {                                         
                    _datapath_daytable_manager = datapath_daytable_handler;
                    _datapath_daytable_manager.SetFileManager(filemanager);
                    _datapath_daytable_manager.SetGetDatapathsCallback(getdatapaths_cb);
                }
                // With overwrite set, the collection is reloaded from file even if one already
                // exists.
                _init_collection(overwrite);                               
            }
        }

        /// <summary>
        /// Does nothing without a file manager. Otherwise it loads the saved collection, or starts
        /// an empty one if loading fails. It then imports day tables for dates the datapath manager
        /// knows but the collection lacks.
        /// </summary>
        private static void _init_collection( bool overwrite_existing = false)
        {
            lock( _daytables)
            {
                if( _daytable_collection == null || overwrite_existing )
                {                    
                    if( _filemanager != null )
                    {
                        DayTableCollection collection;
                        if( _filemanager.LoadDayTableCollection(out collection))
                        {
                            _daytable_collection = collection.Clone();
                        }                       
                        else
                            _daytable_collection = new DayTableCollection();

                        if( _datapath_daytable_manager != null )
                        {
                            var dates = new List<DateTime>(_daytable_collection.GetDates());
                            var descdates = _datapath_daytable_manager.GetDates();
                            //keep only the dates that are not already in the collection.
                            var descdates_clean = descdates.Except(dates).ToList();

                            foreach( var date in descdates_clean)
                            {
                                DayTable dt;
                                if( _datapath_daytable_manager.GetDayTable(date, out dt ) )
                                {
                                    // Clearing the id makes _SetDayTableNoLock take a fresh one
                                    // from the collection. The table is also marked dirty, so the
                                    // next save writes it to file.
                                    dt.DataID = null;
                                    _SetDayTableNoLock(dt);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entries are stored and handed out as clones, so callers change cached state only through
        /// the set methods. This dictionary is also the lock object for all shared state.
        /// </summary>
        private static Dictionary<long,DayTable> _daytables = new Dictionary<long,DayTable>();
        /// <summary>
        /// Ids changed since the last save; the Contains checks keep each id in the list once.
        /// </summary>
        private static List<long> _isdirty = new List<long>();
        /// <summary>
        /// A 0/1 flag claimed with Interlocked.CompareExchange, so the timer and Commit never run a
        /// save at the same time.
        /// </summary>
        private static int _save_is_busy = 0;
        /// <summary>
        /// Starts at DateTime's default value, so the first save runs at once.
        /// </summary>
        private static DateTime _save_last;
        /// <summary>
        /// The same kind of 0/1 flag as _save_is_busy, for draining _dfi_queue.
        /// </summary>
        private static int _dfiadd_is_busy = 0;
        /// <summary>
        /// Filled by AddDataFileInfo and emptied by _dfi_add_cb.
        /// </summary>
        private static ConcurrentQueue<DataFileInfoPack> _dfi_queue = new ConcurrentQueue<DataFileInfoPack>();
        /// <summary>
        /// Null until _init_collection manages to build it.
        /// </summary>
        private static DayTableCollection _daytable_collection = null;
                       
        
        /// <summary>
        /// Checks the cache first, then loads from file or from the datapath manager. SetDayTable
        /// then stores a clone of the loaded table; since it has an id and isdirty is false, it is
        /// not marked dirty on that path.
        /// </summary>
        public static bool GetDayTable( long id, out DayTable dt )
        {
            bool success = _GetDayTable(id, out dt);
            if ( !success)
            {
                lock (_daytables)
                    success = _LoadDayTable(id, out dt);
                if (success)
                    SetDayTable(dt);
            }
            return success;
        }

        private static bool _GetDayTable(long id, out DayTable dt)
        {
            bool success = false;
            dt = null;
            lock (_daytables)
            {
                if (_daytables.ContainsKey(id))
                {
                    // Success depends on Clone returning a non-null table.
                    dt = _daytables[id].Clone();
                    success = dt != null;
                }
            }
            return success;
        }

        /// <summary>
        /// Searches the cache by calendar day. On a miss it asks the collection for that date's ids
        /// and loads only the first one.
        /// </summary>
        public static bool GetDayTable( DateTime date, out DayTable dt )
        {
            bool success = _GetDayTable(date, out dt);
            if (!success)
            {
                lock (_daytables)
                {
                    _init_collection();
                    List<long> id = _daytable_collection?.GetDayTableID(date);
                    if (id != null && id.Count > 0 )
                        success = _LoadDayTable(id[0], out dt);
                }
            }
            // Also runs on cache hits, storing the table again.
            if( success )
                SetDayTable(dt);
            return success;
        }       

        private static bool _GetDayTable( DateTime date, out DayTable dt)
        {
            bool success = false;
            dt = null;
            lock( _daytables)
            {
                // Compares only the Date part, so tables with any time of day on the same day
                // match.
                dt = _daytables.Values.FirstOrDefault(t => t.Date.Value.Date == date.Date);
                success = dt != null;
            }
            return success;
        }

        /// <summary>
        /// A table without an id gets a new one and counts as dirty whatever isdirty says. For
        /// example, a new table with DataID null, given id 7 by the collection, is cached under 7,
        /// added to _isdirty and mapped to its date. With no collection, the id is 0.
        /// </summary>
        public static void SetDayTable( DayTable dt, bool isdirty = false )
        {
            if( !dt.DataID.HasValue)
            {
                dt.DataID = GetNewDayTableID();
                isdirty = true;
            }
            lock (_daytables)
            {
                _init_collection(); 
                // Any write starts the periodic save timer.
                _init();
                _daytables[dt.DataID.Value] = dt.Clone();
                if(isdirty)
                {
                    if (!_isdirty.Contains(dt.DataID.Value))
                        _isdirty.Add(dt.DataID.Value);
                }
                if (_daytable_collection != null)
                    _daytable_collection.Add(dt.DataID.Value, dt);
            }
        }

        /// <summary>
        /// Removes the table from the cache, the collection, the file store and the datapath
        /// manager. The date must be read before the collection entry is removed. An id left in
        /// _isdirty is dropped at the next save, because _GetDirtyDayTables only selects tables
        /// still cached.
        /// </summary>
        public static void RemoveDayTable( long id)
        {
            lock (_daytables)
            {
                _init_collection();
                _daytables.Remove(id);
                DateTime? date = null;
                if (_daytable_collection != null)
                {
                    date = _daytable_collection.GetDate(id);
                    _daytable_collection.Remove(id);
                }
                _filemanager.DeleteDayTable(id);
                if( date.HasValue && _datapath_daytable_manager != null)
                {
                    _datapath_daytable_manager.RemoveDatapathDaytable(date.Value, null);
                }
            }            
        }

        /// <summary>
        /// Loads the table, removes the data id from it, and stores it as dirty if the day still
        /// has data; otherwise it deletes the whole table. The datapath manager is told about the
        /// removal in both cases.
        /// </summary>
        public static void RemoveDataID(long daytable_id, long data_id )
        {
            lock (_daytables)
                _init_collection();       
            DayTable dt;
            if( GetDayTable(daytable_id, out dt ) )
            {                
                dt.Remove(data_id);
                if( dt.DayHasData())
                    SetDayTable(dt, true);
                else                
                    RemoveDayTable(dt.DataID.Value);                

                if( _datapath_daytable_manager != null )
                {
                    _datapath_daytable_manager.RemoveDatapathDaytable(dt.Date.Value,data_id);
                }
            }            
        }

        /// <summary>
        /// Same as the single-id overload, with one datapath manager call per removed id.
        /// </summary>
        public static void RemoveDataID(long daytable_id, List<long> data_id)
        {
            lock (_daytables)
                _init_collection();
            DayTable dt;
            if (GetDayTable(daytable_id, out dt))
            {
                dt.Remove(data_id);
                if (dt.DayHasData())
                    SetDayTable(dt, true);
                else
                    RemoveDayTable(dt.DataID.Value);

                if (_datapath_daytable_manager != null)
                {
                    foreach( var d in data_id)
                        _datapath_daytable_manager.RemoveDatapathDaytable(dt.Date.Value,d);
                }
            }
        }

        /// <summary>
        /// Returns a clone, so caller changes do not reach the cache. It returns false only when no
        /// collection could be built.
        /// </summary>
        public static bool GetDayTableCollection( out DayTableCollection collection )
        {
            bool success = false;
            collection = null;
            lock (_daytables)
            {
                _init_collection();
                if (_daytable_collection != null)
                {
                    collection = _daytable_collection.Clone();
                    success = true;
                }               
            }
            return success;
        }

        /// <summary>
        /// Replaces the collection wholesale and leaves cached tables and dirty ids as they are.
        /// </summary>
        public static void SetDayTableCollection(DayTableCollection collection)
        {
            lock( _daytables)
            {
                _daytable_collection = collection.Clone();
            }
        }

        /// <summary>
        /// Returns an empty list when no collection exists.
        /// </summary>
        public static List<long> GetDaytableIDs()
        {
            List<long> ids = new List<long>();
            lock( _daytables)
            {
                _init_collection();
                if( _daytable_collection != null)
                {
                    ids = _daytable_collection.GetAllDayTableID();
                }
            }
            return ids;
        }
            

        /// <summary>
        /// Copies the dirty tables and clears the set under one lock. Changes made after that point
        /// are kept for the next save.
        /// </summary>
        private static List<DayTable> _GetDirtyDayTables()
        {
            List<DayTable> dirty_daytables = new List<DayTable>();
            lock ( _daytables)
            {
                dirty_daytables = _daytables.Values.Where(d => _isdirty.Contains(d.DataID.Value)).Select(s => s.Clone()).ToList();
                _isdirty.Clear();
            }
            return dirty_daytables;
        }

        /// <summary>
        /// Counts ids waiting for the next save.
        /// </summary>
        public static int GetDirtyDayTableCount()
        {
            int count = 0;
            lock( _daytables)
            {
                count = _isdirty.Count();
            }
            return count;
        }

        /// <summary>
        /// Due time and period are both 100 ms; the timer is created only once.
        /// </summary>
        private static void _init()
        {
            lock (_daytables)
            {                
                if (_t_save == null)
                {
                    _t_save = new Timer(_t_save_cb);
                    _t_save.Change(100, 100);
                }                  
            }
        }

        /// <summary>
        /// Forces a save and a queue drain now, spinning until any timer run in progress releases
        /// each flag. The save still honours the 2-second throttle, so dirty tables are not written
        /// if the last save ran less than 2 seconds ago.
        /// </summary>
        public static void Commit()
        {
            SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref _save_is_busy, 1, 0) == 0);
            _save_cb();
            _save_is_busy = 0;
            SpinWait.SpinUntil(() => Interlocked.CompareExchange(ref _dfiadd_is_busy, 1, 0) == 0);
            _dfi_add_cb();            
            _dfiadd_is_busy = 0;
            return;            
        }

        private static void _save_cb()
        {
            // Example: 1.4 seconds after the last save, nothing is written and _save_last is left
            // unchanged, so the next tick tries again.
            if (DateTime.Now.Subtract(_save_last).TotalSeconds >= 2)
            {
                if( _filemanager != null)
                    _filemanager.SaveDayTable(_GetDirtyDayTables());                
                _save_last = DateTime.Now;
            }
        }

        private static void _dfi_add_cb()
        {
            // Takes only as many items as were counted, so packs enqueued during the drain wait
            // for the next run. A failed TryDequeue just yields fewer packs.
            int count = _dfi_queue.Count;
            if (count > 0)
            {
                List<DataFileInfoPack> packs = new List<DataFileInfoPack>();
                for (int i = 0; i < count; i++)
                {
                    DataFileInfoPack td;
                    if (_dfi_queue.TryDequeue(out td))
                    {
                        packs.Add(td);
                    }                  

                }
                _AddDataFileInfo(packs);
            }
        }

        /// <summary>
        /// A job whose flag is taken is skipped for this tick rather than awaited. Errors from the
        /// queue drain are logged, and its flag is reset in finally. The datapath manager's Process
        /// runs on every tick.
        /// </summary>
        private static void _t_save_cb(object state)
        {
            if (Interlocked.CompareExchange(ref _save_is_busy, 1, 0) == 0)
            {
                _save_cb();
                _save_is_busy = 0;
            }
            if (Interlocked.CompareExchange(ref _dfiadd_is_busy, 1, 0) == 0)
            {
                try
                {
                _dfi_add_cb();                
                }
                catch (Exception ex)
                {
                    ValriRen.NVR.Logging.Log.WriteToDebugErrorLog("DayTableCache", "_t_save_cb", ex.Message);
                }
                finally
                {
                    _dfiadd_is_busy = 0;
                }
            }
            if( _datapath_daytable_manager != null)
            {
                _datapath_daytable_manager.Process();
            }
        }

        /// <summary>
        /// Returns 0 when no collection exists.
        /// </summary>
        public static long GetNewDayTableID()
        {
            long id = 0;            
            lock (_daytables)
            {
                _init_collection();
                if (_daytable_collection != null)
                    id = _daytable_collection.GetNewDaytableID();
            }
            return id;
        }

        /// <summary>
        /// Counts ids in the collection, including tables not loaded into the cache.
        /// </summary>
        public static int GetDayTableCount()
        {
            int count = 0;
            lock(_daytables)
            {
                _init_collection();
                if (_daytable_collection != null)
                    count = _daytable_collection.GetAllDayTableID().Count;
            }
            return count;
        }

        /// <summary>
        /// Only queues the data; the merge happens later on a timer tick or in Commit. The result
        /// is therefore always true and says nothing about whether the merge works.
        /// </summary>
        public static bool AddDataFileInfo(long data_id, DatafileInfo dfi, string datapath="",  bool create_new_daytable_if_not_exist = true )
        {            
            _init_collection();
            _init();
            _dfi_queue.Enqueue(new DataFileInfoPack(datapath, data_id, create_new_daytable_if_not_exist, dfi));
            return true;
        }

        /// <summary>
        /// Holds the arguments of one AddDataFileInfo call until the queue is drained.
        /// </summary>
        private class DataFileInfoPack
        {
            public string DataPath { get; set; }
            public long DataID { get; set; }
            public bool CreateDayTableIfNotExist { get; set; }
            public DatafileInfo DFI { get; set; }

            public DataFileInfoPack(string datapath, long dataid, bool create_daytable_if_not_exist, DatafileInfo datafileInfo )
            {
                DataPath = datapath;
                DataID = dataid;
                CreateDayTableIfNotExist = create_daytable_if_not_exist;
                DFI = datafileInfo;
            }
        }

        /// <summary>
        /// For each pack it picks a basis table: the stored table for the start date, loaded if
        /// needed, or a new one if creation is allowed. A daytable_id of -1 means a new table. If
        /// the collection is null, no table changes and the pack goes only to the datapath manager.
        /// </summary>
        private static void _AddDataFileInfo( List<DataFileInfoPack> packs )
        {            
            lock (_daytables)
            {
                _init_collection();
                _init();

                foreach( var pack in packs)
                {
                    bool basis_daytable_exist = false;
                    // Holds the pack's data id, which Add below records in the table.
                    long basis_daytable_id = pack.DataID;
                    DatafileInfo dfi = pack.DFI;
                    bool create_new_daytable_if_not_exist = pack.CreateDayTableIfNotExist;
                    long daytable_id = -1;
                    DayTable basis_daytable = null;

                    //check if daytable for this date exist.
                    if( _daytable_collection != null)
                    {
                        //find daytable id via a datetime of the video.
                        if (_daytable_collection.HasDayTableID(dfi.StartTime.Date))
                        {
                            daytable_id = _daytable_collection.GetDayTableID(dfi.StartTime.Date)[0];
                            basis_daytable_exist = true;
                        }
                        else
                            basis_daytable_exist = false;

                        // No table exists for the date but creation is allowed, so the id is set
                        // to -1 and a fresh table is made further down.
                        if( !basis_daytable_exist && create_new_daytable_if_not_exist)
                        {
                            daytable_id = -1;
                            basis_daytable_exist = true;
                        }                        
                    }

                    if( basis_daytable_exist && daytable_id > -1)
                    {
                        if ( !_daytables.ContainsKey(daytable_id))
                        {
                            DayTable dt;
                            if( _LoadDayTable(daytable_id, out dt))
                            {
                                _daytables[daytable_id] = dt;
                            }
                            else
                            {
                                daytable_id = -1;
                                // Without a loaded table, the pack goes on only to a new one.
                                basis_daytable_exist = create_new_daytable_if_not_exist;
                            }
                        }
                        // The basis table is a clone, so the cache changes only when
                        // _SetDayTableNoLock stores the result.
                        if( _daytables.ContainsKey(daytable_id))
                            basis_daytable = _daytables[daytable_id].Clone();                       
                    }

                    if( basis_daytable_exist && daytable_id == -1 && create_new_daytable_if_not_exist)
                    {
                        basis_daytable = new DayTable();                        
                    }

                    // Add returns in split_dt further tables whose dates differ from the basis
                    // table. The basis table is appended so one loop stores them all.
                    if( basis_daytable_exist)
                    {
                        List<DayTable> split_dt;
                        basis_daytable.Add(dfi.CameraNumber, dfi.StartTime, dfi.EndTime, basis_daytable_id, out split_dt);
                        split_dt.Add(basis_daytable);
                        //save the daytables we created.
                        for (int i = 0; i < split_dt.Count; i++)
                        {
                            // A split table whose date already has a stored table takes that
                            // table's contents and id. Saving it then overwrites that table rather
                            // than adding a second one for the same date. Otherwise it keeps its
                            // own id, or gets a new one in _SetDayTableNoLock.
                            if (split_dt[i].Date != basis_daytable.Date)
                            {
                                //find the existing daytable for this date and merge it into the split daytable.
                                var day = _daytable_collection.GetDayTableID(split_dt[i].Date.Value);
                                if (day.Count > 0)
                                {
                                    if (!_daytables.ContainsKey(day[0]))
                                    {
                                        DayTable dta;
                                        if (_LoadDayTable(day[0], out dta))
                                        {
                                            _daytables[day[0]] = dta;
                                        }
                                    }
                                    if (_daytables.ContainsKey(day[0]))
                                    {
                                        DayTable existing_daytable = _daytables[day[0]].Clone();
                                        if (split_dt[i].Date.Value == existing_daytable.Date.Value)
                                        {
                                            split_dt[i].Add(existing_daytable);
                                            split_dt[i].DataID = existing_daytable.DataID.Value;
                                        }
                                    }
                                }
                            }
                            // Every table stored here is marked dirty.
                            _SetDayTableNoLock(split_dt[i]);
                        }
                    }

                    if( _datapath_daytable_manager != null)
                    {
                        // Called for every pack, even when no day table changed.
                        _datapath_daytable_manager.UpdateDayTable(pack.DataID, pack.DFI);                            
                    }                        
                }
            }
        }

        /// <summary>
        /// The caller must hold the lock. The file store is tried first. If it fails, the table is
        /// rebuilt from the datapath manager using the date the collection holds for this id. A
        /// rebuilt table takes the requested id and is cached and marked dirty, so the next save
        /// writes it to file.
        /// </summary>
        private static bool _LoadDayTable( long id, out DayTable dt )
        {
            bool success = _filemanager.LoadDayTable(id, out dt);
            if ( !success && _datapath_daytable_manager != null)
            {
                var date = _daytable_collection.GetDate(id);
                if (date.HasValue)
                {
                    success = _datapath_daytable_manager.GetDayTable(date.Value, out dt);
                    if (success)
                    {
                        dt.DataID = id;
                        _SetDayTableNoLock(dt);
                    }
                }
            }
            return success;
        }        

        /// <summary>
        /// The caller must hold the lock. Tables without a date are ignored. GetNewDayTableID
        /// re-enters the lock on the same thread, and the table is always marked dirty.
        /// </summary>
        private static void _SetDayTableNoLock(DayTable dt)
        {            
            if ( dt.Date.HasValue)
            {
                if (!dt.DataID.HasValue)
                    dt.DataID = GetNewDayTableID();
                _daytables[dt.DataID.Value] = dt.Clone();
                if (!_isdirty.Contains(dt.DataID.Value))
                    _isdirty.Add(dt.DataID.Value);
                if (_daytable_collection != null)
                    _daytable_collection.Add(dt.DataID.Value, dt);
            }
        }
    }
}
