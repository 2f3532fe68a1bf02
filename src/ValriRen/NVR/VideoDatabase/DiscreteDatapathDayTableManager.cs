/*
 * Keeps one collection of per-day tables for each datapath, adding a recorded file's time range to
 * the table of each day it covers and removing single file IDs or whole days. UpdateDayTable and
 * RemoveDatapathDaytable only queue requests; Process then runs one thread-pool pass that drains
 * additions first and removals second. A data ID is mapped to its datapath through the camera
 * number it encodes, using a cache refreshed from the datapaths callback whenever a lookup misses.
 * _filemanager is dereferenced by every operation, so SetFileManager must come first, and without
 * a callback no datapath is ever found, so queued work does nothing.
 */
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Logging;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ValriRen.NVR.VideoDatabase
{
  public class DiscreteDatapathDayTableManager : IDescreteDatapathDayTableManager
  {
    /// <summary>
    /// Case-insensitive cache of each datapath's collection, filled only when a collection was
    /// loaded from file.
    /// </summary>
    private Dictionary<string, DayTableCollection> _datapaths_daytablecollection;
    private IDaytableFilemanager _filemanager;
    private string _classname = "DiscreteDatapathDayTableManager";

    private StringComparer comparer = StringComparer.OrdinalIgnoreCase;

    private object _sync_datapaths = new object();
    private Dictionary<DateTime, List<long>> _daytable_removals = new Dictionary<DateTime, List<long>>();

    /// <summary>
    /// Camera number to datapath name, filled and refreshed by _GetDatapathName.
    /// </summary>
    private Dictionary<int, string> _datapaths = new Dictionary<int, string>();

    private Func<List<DatapathInformation>> _GetDatapathsCallback = null;

    /// <summary>
    /// Pending additions from UpdateDayTable, drained by _Process.
    /// </summary>
    private ConcurrentQueue<KeyValuePair<long, ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo>> _info_to_add = new ConcurrentQueue<KeyValuePair<long, DatafileInfo>>();
    /// <summary>
    /// Pending removals from RemoveDatapathDaytable; a null ID means the whole day.
    /// </summary>
    private ConcurrentQueue<KeyValuePair<DateTime, long?>> _info_to_remove = new ConcurrentQueue<KeyValuePair<DateTime, long?>>();
    /// <summary>
    /// 0 when idle, 1 while a _Process pass runs; switched with Interlocked so only one pass runs
    /// at a time.
    /// </summary>
    private int _is_busy = 0;


    /// <summary>
    /// maintain a daytable per datapath
    /// </summary>
    public DiscreteDatapathDayTableManager()
    {
      _datapaths_daytablecollection = new Dictionary<string,DayTableCollection>(comparer);
    }

    /// <summary>
    /// Splits the data ID into camera and file number and looks the camera up in the cache; on a
    /// miss it reloads every datapath from the callback, overwriting cache entries by ID, and tries
    /// once more. An empty string means the camera has no datapath.
    /// </summary>
    private string _GetDatapathName(long dataid)
    {
      string datapath = string.Empty;
      int camera;
      int file_no;
      General.ConvertFromDataID(dataid, out camera, out file_no);
      if (_datapaths.ContainsKey(camera))
      {
        datapath = _datapaths[camera];
      }

      if (string.IsNullOrEmpty(datapath))//not found, update the datapaths list
      {
        List<DatapathInformation> dpath = _GetDatapaths();
        foreach (DatapathInformation d in dpath)
        {
          _datapaths[d.ID] = d.DatapathName;
        }
        if (_datapaths.ContainsKey(camera))
        {
          datapath = _datapaths[camera];
        }
      }

      return datapath;
    }

    private List<DatapathInformation> _GetDatapaths()
    {
      List<DatapathInformation> list = new List<DatapathInformation>();
      if (_GetDatapathsCallback != null)
      {
        // Copies the callback's list so callers never hold the callback's own list; with no
        // callback the result is empty.
        list = new List<DatapathInformation>(_GetDatapathsCallback());
      }
      return list;
    }

    /// <summary>
    /// Does nothing if the datapath is unknown. Otherwise builds day tables from the file's start
    /// and end times, merges each into the stored table for that date if one exists (taking over
    /// its ID so the stored table is replaced rather than duplicated), gives a new ID to days not
    /// yet stored, registers them in the collection and saves the whole list in one call.
    /// </summary>
    private void _UpdateDayTable(long dataid, ValriRen.NVR.Database.LowLevel.IndexIO.DatafileInfo dfi)
    {
      string datapathname = _GetDatapathName(dataid);
      if (!string.IsNullOrEmpty(datapathname)) //then datapath was found
      {
        lock (_sync_datapaths)
        {
          DayTable dt = new DayTable();
          List<DayTable> remainder;
          // Add hands back in remainder any further DayTable objects it produced; dt is appended
          // so the loop below treats every one alike.
          dt.Add(dfi.CameraNumber, dfi.StartTime, dfi.EndTime, dataid, out remainder);
          remainder.Add(dt); //combine daytable entries into one if they are on the same day.
          IDaytableFilemanager dtf = _filemanager.CreateInstance(datapathname);
          DayTableCollection dtc = _GetDayTableCollection(dtf, datapathname);

          foreach (DayTable d in remainder)
          {
            if (d.Date.HasValue && dtc.Exists(d.Date.Value))//daytable collection has an entree for this day. (sort of)
            {
              //add to that daytable. (which is loaded into the DayTableCollection
              List<long> existing_ids = dtc.GetDayTableID(d.Date.Value);
              if (existing_ids.Count > 0)  //daytable exists. (should be singular)
              {
                DayTable ext;
                if (dtf.LoadDayTable(existing_ids[0], out ext))
                {
                  d.Add(ext);
                  // Reusing the stored ID makes the save overwrite the existing day file.
                  d.DataID = ext.DataID;
                }
              }
            }

            if (d.DayHasData())
            {
              if (!d.DataID.HasValue)//create new daytable if there wasn't one there already.
                d.DataID = dtc.GetNewDaytableID();

              try
              {
                // A failure here is only logged; the table is still part of the list saved below.
                dtc.Add(d.DataID.Value, d); //add the daytable into the DayTableCollection
              }
              catch (Exception exop)
              {
                Log.WriteToDebugErrorLog(_classname, "_UpdateDayTable", exop.Message);
                Log.WriteToDebugErrorLog(_classname, "_UpdateDayTable", string.Format("remainder count:{0}, dataid hasvalue:{1}, date hasvalue:{2}, hasdata:{3}", remainder.Count, d.DataID.HasValue, d.Date.HasValue, d.DayHasData()));
              }
            }
            else
            {
              Log.WriteToDebugErrorLog(_classname, "_UpdateDayTable", "Daytable has no data");
              Log.WriteToDebugErrorLog(_classname, "_UpdateDayTable", string.Format("remainder count:{0}, dataid hasvalue:{1}, date hasvalue:{2}, hasdata:{3}", remainder.Count, d.DataID.HasValue, d.Date.HasValue, d.DayHasData()));
            }
          }
          dtf.SaveDayTable(remainder);//save the daytable back out.
        }
      }
    }

    /// <summary>
    /// With no ID, every datapath from the callback is searched and that day's table is deleted
    /// from disk and from the collection. With an ID, only that ID's datapath is touched; if it
    /// cannot be resolved nothing happens. The ID is removed from the loaded table and the table
    /// rewritten, while the collection entry stays.
    /// </summary>
    private void _RemoveDatapathDaytable(DateTime date, long? dataid)
    {
      string datapathname = dataid.HasValue ? _GetDatapathName(dataid.Value) : string.Empty;
      
      List<string> datapaths_names = new List<string>();

      // datapathname is always empty when dataid is null, so this branch is taken exactly for
      // whole-day requests.
      if (string.IsNullOrEmpty(datapathname) && !dataid.HasValue)
      {
        List<DatapathInformation> dpath = _GetDatapaths();
        datapaths_names.AddRange(dpath.Select(d => d.DatapathName).ToList());
      }
      else
      {
        if (!string.IsNullOrEmpty(datapathname)) //then datapath was found
        {
          datapaths_names.Add(datapathname);
        }
      }

      foreach (string datapath in datapaths_names)
      {
        IDaytableFilemanager dtf = _filemanager.CreateInstance(datapath);
        DayTableCollection dtc = _GetDayTableCollection(dtf, datapath);
        List<long> existing_ids = dtc.GetDayTableID(date);
        if (existing_ids.Count > 0)  //daytable exists. (should be singular)
        {
          if (!dataid.HasValue)//delete the whole day
          {
            dtf.DeleteDayTable(existing_ids[0]);
            dtc.Remove(existing_ids[0]);
          }
          else
          {
            DayTable ext;
            if (dtf.LoadDayTable(existing_ids[0], out ext))
            {
              if (ext.Exists(dataid.Value))
              {
                Log.WriteToDebugLog(_classname, "_RemoveDatapathDaytable", string.Format("[discrete] DELETING datapath : {0}, Dataid : {1}", datapath, dataid.Value));
                Log.WriteToDebugLog(_classname, "_RemoveDatapathDaytable", "[discrete] FROM : " + ext.GetCameraRecord(dataid.Value).ToString());
                ext.Remove(dataid.Value);

                List<DayTable> list = new List<DayTable>();
                list.Add(ext);
                dtf.SaveDayTable(list);
              }
              else
              {
                Log.WriteToDebugLog(_classname, "_RemoveDatapathDaytable", string.Format("[discrete] NOTEXIST datapath : {0}, Dataid : {1}", datapath, dataid.Value));
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Merges the stored table for the date from every datapath into one new table; returns true if
    /// at least one table was loaded, false leaves an empty table.
    /// </summary>
    public bool GetDayTable(DateTime date, out DayTable daytable)
    {
      bool ret = false;
      daytable = new DayTable();
      //get a daytable for the day from all discrete datapaths.
      List<DatapathInformation> dpath = _GetDatapaths();
      foreach (DatapathInformation d in dpath)
      {
        IDaytableFilemanager dtf = _filemanager.CreateInstance(d.DatapathName);
        DayTableCollection dtc = _GetDayTableCollection(dtf, d.DatapathName);

        if (dtc.Exists(date.Date))
        {
          List<long> existing_ids = dtc.GetDayTableID(date);
          if (existing_ids.Count > 0)  //daytable exists. (should be singular)
          {
            DayTable ext;
            if (dtf.LoadDayTable(existing_ids[0], out ext))
            {
              daytable.Add(ext);
              ret = true;
            }
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// A cached collection wins; otherwise one is loaded from file and cached. If loading fails, a
    /// new empty collection is returned without caching, so the next call tries the file again.
    /// </summary>
    private DayTableCollection _GetDayTableCollection(IDaytableFilemanager dtf, string datapath)
    {
      DayTableCollection dtc = null;
      if (_datapaths_daytablecollection.ContainsKey(datapath))
      {
        dtc = _datapaths_daytablecollection[datapath];
      }
      if (dtc == null) //try to get it from the file.
      {
        if (dtf.LoadDayTableCollection(out dtc))
        {
          _datapaths_daytablecollection[datapath] = dtc;
        }
        else //create a new daytable collection.
        {
          dtc = new DayTableCollection();
        }
      }
      return dtc;
    }

    #region IDescreteDatapathDayTableManager Members

    public void SetGetDatapathsCallback(Func<List<DatapathInformation>> cb)
    {
      _GetDatapathsCallback = cb;
    }

    /// <summary>
    /// Takes effect only on the next Process pass.
    /// </summary>
    public void RemoveDatapathDaytable(DateTime date, long? dataid)
    {
      Log.WriteToDebugLog(_classname, "RemoveDatapathDaytable", "[discrete] remove request dataid :" + (dataid.HasValue ? dataid.Value.ToString() : "whole day"));
      _info_to_remove.Enqueue(new KeyValuePair<DateTime, long?>(date, dataid));
    }

    #endregion

    #region IDaytable Members
    public void SetFileManager(IDaytableFilemanager filemanager)
    {
      _filemanager = filemanager;
    }

    /// <summary>
    /// Queued only; UpdateDayTableBlocking does the same work at once on the caller's thread.
    /// </summary>
    public void UpdateDayTable(long dataid, DatafileInfo dfi)
    {
      _info_to_add.Enqueue(new KeyValuePair<long, DatafileInfo>(dataid, dfi));
    }

    public void UpdateDayTableBlocking(long dataid, DatafileInfo dfi)
    {
      _UpdateDayTable(dataid, dfi);
    }

    /// <summary>
    /// Returns at once; the work runs on a thread-pool thread.
    /// </summary>
    public void Process()
    {
      ThreadPool.QueueUserWorkItem(new WaitCallback(_Process));
    }

    private void _Process(object state)
    {
      // If a pass is already running this call does nothing and queued items wait for a later
      // Process.
      if (Interlocked.CompareExchange(ref _is_busy,1,0) == 0)
      {
        try
        {
        // Counts are taken first so items queued during the pass wait for the next one and the
        // loop cannot run forever.
        int count = _info_to_add.Count;
        for (int i = 0; i < count; i++)
        {
          KeyValuePair<long, DatafileInfo> kvp;
          if (_info_to_add.TryDequeue(out kvp))
            _UpdateDayTable(kvp.Key, kvp.Value);
        }
        count = _info_to_remove.Count;
        for (int i = 0; i < count; i++)
        {
          KeyValuePair<DateTime, long?> kvp;
          if (_info_to_remove.TryDequeue(out kvp))
            _RemoveDatapathDaytable(kvp.Key, kvp.Value);
        }
        }
        catch (Exception ex)
        {
          // An exception ends the pass; items not yet dequeued stay queued.
          Log.WriteToDebugErrorLog(_classname, "_Process", ex.Message);
        }
        finally
        {
          _is_busy = 0;
        }
      }
    }

    /// <summary>
    /// Dates from all datapaths are concatenated, so a day stored in two datapaths appears twice.
    /// </summary>
    public List<DateTime> GetDates()
    {
      List<DateTime> datetimes = new List<DateTime>();
      //get the dates from all discrete datapaths.
      List<DatapathInformation> dpath = _GetDatapaths();
      foreach (DatapathInformation d in dpath)
      {
        IDaytableFilemanager dtf = _filemanager.CreateInstance(d.DatapathName);
        DayTableCollection dtc = _GetDayTableCollection(dtf, d.DatapathName);
        datetimes.AddRange(dtc.GetDates());
      }
      return datetimes;
    }

    #endregion
  }
}
