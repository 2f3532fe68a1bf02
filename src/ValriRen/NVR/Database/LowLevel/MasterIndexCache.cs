/*
 * Holds the datapath list of the currently selected database in a static cache, loaded through a
 * MasterIndexReaderWriter and written back when changed. InitializeIndex switches databases by
 * saving pending changes for the old id and forcing a reload, while most public calls first run
 * _init, which loads only when the list is empty. Edits set a dirty flag that a two-second timer,
 * or Commit, turns into a save. GetNext picks the datapath to write to from each path's last I/O
 * result, and SetSelectedResult feeds results back after each write; _datapaths doubles as the
 * lock object.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using static ValriRen.NVR.Database.LowLevel.FileSystemIO;

namespace ValriRen.NVR.Database.LowLevel
{
    public static class MasterIndexCache
    {
        #region Variables / Constructor

        static List<DatapathInformation> _datapaths = new List<DatapathInformation>();

        static IMasterIndexReadWrite _readwrite;

        /// <summary>
        /// Datapath that GetNext last chose for writing; after a load it is a placeholder with ID 0
        /// and an Error result.
        /// </summary>
        static public DatapathInformation SelectedDatapath { get; set; }


        static bool _isdirty = false;
        static Timer _t;

        /// <summary>
        /// Holds 0 or 1 and is used with Interlocked.CompareExchange, so overlapping timer
        /// callbacks skip instead of queuing on the lock.
        /// </summary>
        static int _is_busy = 0;
        /// <summary>
        /// Upper-cased, trimmed id of the loaded database; it stays empty until InitializeIndex
        /// runs, and the timer never saves while it is empty.
        /// </summary>
        static string _database_id = string.Empty;

        static MasterIndexCache()
        {
            _readwrite = new MasterIndexReaderWriter();
            // Fires every 2000 ms, starting 2000 ms after the class is first used, and flushes
            // dirty changes.
            _t = new Timer(_t_cb, null, 2000, 2000);

        }


        static void _ClearLastResults()
        {
            foreach (var dp in _datapaths)
            {
                dp.LastResult = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
            }
            // The placeholder's Error result, rather than NotSet, makes the next GetNext search
            // the list instead of returning the placeholder.
            SelectedDatapath = new DatapathInformation(string.Empty);
            SelectedDatapath.ID = 0;
            SelectedDatapath.LastResult = new IOResult(IOResult.DatabaseResult.Error, "Unassigned");
        }


        //this should be called when storage is close
        static public void Commit()
        {
            // Runs the timer callback synchronously; if a timer save is already in progress, the
            // call returns without saving.
            _t_cb(null);

        }

        static public void InitializeIndex(string database_id)
        {
            if (!string.IsNullOrEmpty(database_id))
            {
                database_id = database_id.ToUpper().Trim();
                lock (_datapaths)
                {
                    if (_database_id != database_id)
                    {
                        //commit ther active one..
                        if (!string.IsNullOrEmpty(_database_id))
                        {
                            // This must happen before _database_id changes, because saves are
                            // keyed by that id and the reload clears the list.
                            if (_isdirty && _readwrite.Save(_database_id, _datapaths))
                            {
                                _isdirty = false;
                            }
                        }

                        _database_id = database_id;
                        _init(true);
                    }
                }
            }
        }

        #endregion


        #region Private

        static void _init(bool force = false)
        {
            //read..
            lock (_datapaths)
            {
                // Without force, an already filled list is kept, so callers can run this on every
                // call; an empty list is reloaded each time, including for a database that has no
                // datapaths.
                if (force || _datapaths.Count == 0)
                {
                    List<DatapathInformation> data = new List<DatapathInformation>();
                    var res = _readwrite.Load(_database_id, out data);
                    _datapaths.Clear();
                    if (res)
                    {
                        // A failed load leaves _datapaths empty.
                        _datapaths.AddRange(data);
                    }

                    // Runs after both success and failure, so every path starts with a NotSet
                    // result and no path is selected.
                    _ClearLastResults();
                }
            }
        }
        static void _t_cb(object state)
        {
            // _isdirty is checked again inside the lock because another thread may have saved in
            // between.
            if (_isdirty && Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                lock (_datapaths)
                {
                    if (_isdirty && !string.IsNullOrEmpty(_database_id))
                    {
                        if (_readwrite.Save(_database_id, _datapaths))
                        {
                            _isdirty = false;
                        }
                    }
                }
                _is_busy = 0;
            }

        }

        //dpi => datapath to test
        //check_id => flag if we should check ID also or just name
        static bool _DatapathExists(DatapathInformation dpi, bool check_id)
        {
            _init();
            bool result = false;

            lock (_datapaths)
            {
                // Names compare trimmed and case-insensitively, so " D:\Rec " matches "d:\rec".
                // With check_id, a name match counts only when that entry's ID also equals dpi.ID,
                // and without a name match any entry with the same ID counts. A blank name always
                // yields false.
                if (!string.IsNullOrWhiteSpace(dpi.DatapathName))
                {
                    var dpispecific = _datapaths.FirstOrDefault(item => item.DatapathName.Trim().ToLower() == dpi.DatapathName.Trim().ToLower());
                    result = dpispecific != null;

                    if (check_id)
                    {
                        if (!result)
                        {
                            result = _datapaths.Where(item => item.ID == dpi.ID).Count() > 0;
                        }
                        else
                        {
                            result = dpispecific.ID == dpi.ID;
                        }
                    }
                }
            }

            return result;
        }

        #endregion


        #region Public

        /// <summary>
        /// Returns true when a new datapath is accepted, and marks the cache dirty. With keep_id,
        /// the caller's ID is kept and the duplicate check covers name and ID; otherwise a fresh
        /// time-based ID replaces it and only the name is checked. id stays -1 unless the entry is
        /// stored, which needs an ID above 0.
        /// </summary>
        static public bool Add(DatapathInformation dpi, out int id, bool keep_id)
        {
            _init();
            bool result = false;
            id = -1;
            lock (_datapaths)
            {
                if (dpi != null && !_DatapathExists(dpi, keep_id))
                {
                    if (!string.IsNullOrEmpty(dpi.DatapathName))
                    {
                        if (!keep_id)
                        {
                            dpi.ID = _GetNextID();
                        }

                        if (dpi.ID > 0)
                        {

                            id = dpi.ID;

                            _datapaths.Add(dpi);
                        }
                        result = true;

                        _isdirty = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Lets callers that keep their own ID set pass it in; when null, the IDs of the cached
        /// datapaths are used.
        /// </summary>
        static public int GetNextAvailableID(List<int> existing_ids = null)
        {
            int result = _GetNextID(existing_ids);
            return result;
        }


        static int _GetNextID(List<int> existing_ids = null)
        {
            _init();
            int result = 0;
            if (existing_ids == null)
            {
                existing_ids = _datapaths.Select(d => d.ID).ToList();
            }
            // Retries until the time-based ID is unused, sleeping just over one second so the
            // seconds field changes before the next try. _CreateDataPathID cannot give 0, since
            // the month digits make every value at least 100000000.
            do
            {
                result = _CreateDataPathID();
                if (existing_ids.Contains(result))
                {
                    result = 0;
                    System.Threading.Thread.Sleep(1*1010);
                }
            }
            while (result == 0);

            return result;
        }

        static int _CreateDataPathID()
        {
            DateTime dt = DateTime.Now;
            // Digits are month, hour, minute, second and hundredths: 5 March at 14:07:09.42 gives
            // "0314070942", i.e. 314070942, and the largest, 1223595999, fits in an int. The day
            // is left out, so the same time on another day of that month gives the same value.
            int number = Convert.ToInt32(dt.ToString("MMHHmmssff"));

            return number;
        }

        /// <summary>
        /// Returns the current selection while its last result is a success. Otherwise it walks
        /// _datapaths in list order, skipping IDs already tried (including a failed selection), and
        /// selects the first whose result is success or NotSet. Once every entry has been tried,
        /// the tried set is emptied and the scan restarts.
        /// </summary>
        static public IOResult GetNext(out DatapathInformation dpi)
        {
            _init();
            IOResult result = new IOResult();
            dpi = null;

            List<int> usedids = new List<int>();
            lock (_datapaths)
            {
                if (_datapaths.Count > 0)
                {
                    if (!SelectedDatapath.LastResult.IsSuccess)
                    {
                        if (!(SelectedDatapath.LastResult.Result == IOResult.DatabaseResult.NotSet))
                            usedids.Add(SelectedDatapath.ID);

                        bool done = false;
                        do
                        {
                            dpi = null;
                            for (int i = 0; i < _datapaths.Count; i++)
                            {
                                if (!usedids.Contains(_datapaths[i].ID))
                                {
                                    dpi = _datapaths[i];
                                    usedids.Add(_datapaths[i].ID);
                                    break;
                                }
                            }

                            if (dpi != null)
                            {
                                if (dpi.LastResult.IsSuccessOrNotSet)
                                {
                                    SelectedDatapath = dpi;
                                    done = true;
                                    result = dpi.LastResult;
                                    result.Message = "Selected path : " + dpi.DatapathName;
                                }
                                else
                                {
                                    // The loop ends in failure only when no datapath has a success
                                    // or NotSet result; dpi then still refers to the last failing
                                    // path, so callers must check the returned result.
                                    done = !_IsAnyLastResultSuccess();
                                    if (done)
                                    {
                                        result.Result = _IsAnyInsufficientSpace() ? IOResult.DatabaseResult.InsufficientSpace : IOResult.DatabaseResult.Error;
                                        if (result.Result == IOResult.DatabaseResult.InsufficientSpace)
                                        {
                                            result.Message = "Not Enough Free Space.";
                                        }
                                        else
                                        {
                                            result.Message = "Error Writing To Database,";
                                        }

                                        // Every result is reset to NotSet, so the next call tries
                                        // all paths again from the start of the list.
                                        for (int i = 0; i < _datapaths.Count; i++)
                                        {
                                            _datapaths[i].LastResult = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
                                            SelectedDatapath.LastResult = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);

                                        }
                                    }
                                }
                            }
                            else
                            {
                                usedids = new List<int>();
                            }

                        } while (!done);
                    }
                    else
                    {
                        dpi = SelectedDatapath;
                        result = dpi.LastResult;

                    }

                }
                else
                {
                    result.Result = IOResult.DatabaseResult.Error;
                    result.Message = "No Datapaths assigned";
                }
            }
            return result;
        }

        static bool _IsAnyLastResultSuccess()
        {
            bool result = _datapaths.Where(d => d.LastResult.IsSuccessOrNotSet).Count() > 0;
            return result;
        }

        static bool _IsAnyInsufficientSpace()
        {
            bool result = _datapaths.Where(d => d.LastResult.Result== IOResult.DatabaseResult.InsufficientSpace).Count() > 0;
            return result;
        }

        static public void Remove(DatapathInformation dpi)
        {
            _init();
            if (dpi != null)
            {
                lock (_datapaths)
                {
                    int removeindex = -1;
                    // A non-blank name takes precedence; the ID is used only when the name is
                    // blank, and only the first match is removed.
                    if (!string.IsNullOrWhiteSpace(dpi.DatapathName))
                    {
                        removeindex = _datapaths.FindIndex(d => d.DatapathName.Trim().ToLower() == dpi.DatapathName.Trim().ToLower());
                    }
                    else
                    {
                        removeindex = _datapaths.FindIndex(d => d.ID == dpi.ID);
                    }

                    if (removeindex > -1)
                    {
                        _datapaths.RemoveAt(removeindex);
                        _isdirty = true;
                    }
                }
            }
        }


        /// <summary>
        /// Records a write outcome that GetNext reads on its next call to decide whether to keep
        /// the current path or move on.
        /// </summary>
        static public void SetSelectedResult(int ID, IOResult result)
        {
            _init();
            lock (_datapaths)
            {
                if (ID == SelectedDatapath.ID)
                {
                    SelectedDatapath.LastResult = result;
                }

                foreach (var dp in _datapaths)
                {
                    if (dp.ID == ID)
                    {
                        dp.LastResult = result;
                    }
                }
            }
        }

        static public bool GetName(int datapath_id, out string datapath_name)
        {
            _init();
            bool result = false;
            datapath_name = string.Empty;
            lock (_datapaths)
            {
                foreach (var dp in _datapaths)
                {
                    if (dp.ID == datapath_id)
                    {
                        datapath_name = dp.DatapathName;
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a new list built from each entry's Copy() rather than the cached list, so adding
        /// or removing items does not change the cache.
        /// </summary>
        static public List<DatapathInformation> GetDatapaths()
        {
            _init();
            List<DatapathInformation> result = new List<DatapathInformation>();

            lock (_datapaths)
            {
                foreach (var dp in _datapaths)
                {
                    result.Add(dp.Copy());
                }
            }
            return result;
        }

        #endregion
    }

}
