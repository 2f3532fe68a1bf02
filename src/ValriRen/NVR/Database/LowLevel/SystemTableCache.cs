/*
 * Keeps one in-memory system table per datapath folder, loaded lazily on first use and shared by
 * all callers through a static dictionary keyed case-insensitively. Every getter and setter first
 * calls _Init, then reads or edits the cached table under a lock on that dictionary; setters only
 * mark the entry dirty. A timer, or an explicit Commit, copies the dirty tables under the lock and
 * hands the copies to the reader/writer outside it, so disk writes never hold the lock. An entry
 * whose table could not be read stays cached with a null table, and calls on it return defaults
 * until CreateNew replaces the entry or Unload removes it.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

using static ValriRen.NVR.Database.LowLevel.IndexIO;

using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database.LowLevel
{
    public static class SystemTableCache
    {
        /// <summary>
        /// Reader/writer used for every load in _Init and every flush in _t_cb; also the source of
        /// the callbacks and fresh instances handed out below.
        /// </summary>
        static private ISystemTableReadWrite _readwrite = null;

        static private StringComparer comparer = StringComparer.OrdinalIgnoreCase;
        /// <summary>
        /// Cache of tables keyed by datapath. The dictionary object is also the single lock
        /// guarding every entry and its dirty flag.
        /// </summary>
        static private Dictionary<string, STSet> _system_tables = new Dictionary<string, STSet>(comparer);
#region SYSTEM_TABLE_WRITE_WORKER
        static private Timer _t = null;
        /// <summary>
        /// Guard flag for the flush: 0 when idle, 1 while _t_cb is copying and writing. It stops
        /// overlapping timer ticks and Commit calls from running the flush twice.
        /// </summary>
        static private int _is_busy = 0;
        /// <summary>
        /// Cache entry pairing a table with its pending-write flag and with the free-disk floor
        /// that CheckFreeSpace enforces for that datapath.
        /// </summary>
        private class STSet
        {
            public SystemTable ST { get; set; }
            public bool IsDirty { get; set; }
            /// <summary>
            /// Bytes that must stay free on the volume before CheckFreeSpace reports any room; set
            /// once in _Init.
            /// </summary>
            public long MinimumDiskFreeSpace { get; set; }
            public STSet()
            {
                IsDirty = false;
                ST = null;
                MinimumDiskFreeSpace = 0L;
            }
        }
        /// <summary>
        /// Runs before first use of the class. The timer's first flush comes 2000 ms after that,
        /// then one every 2000 ms.
        /// </summary>
        static SystemTableCache()
        {
            _readwrite = new SystemTableReadWriteConfigFile();

            _t = new Timer(_t_cb, null, 2000, 2000);
        }
        /// <summary>
        /// Runs the flush on the calling thread. If a flush is already under way it returns at once
        /// without waiting, and changes made after that flush took its snapshot wait for the next
        /// tick.
        /// </summary>
        static public void Commit()
        {
            _t_cb(null);
        }
        private static void _t_cb(object state)
        {
            // Only the caller that swaps 0 to 1 proceeds; the others skip this pass instead of
            // blocking.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                Dictionary<string, SystemTable> _to_write = new Dictionary<string, SystemTable>();

                lock (_system_tables)
                {
                    foreach (KeyValuePair<string, STSet> kvp in _system_tables)
                    {
                        if (kvp.Value.IsDirty)
                        {
                            // A copy is written so callers can keep editing the cached table while
                            // the write runs. Clearing the flag here means edits made after this
                            // point mark the entry dirty again and go out in the next pass.
                            _to_write[kvp.Key] = kvp.Value.ST.Copy();
                            kvp.Value.IsDirty = false;
                        }
                    }
                }

                // Writes happen outside the lock so slow disk access does not stall getters and
                // setters; the result of Write is not checked.
                foreach (KeyValuePair<string, SystemTable> kvp in _to_write)
                {
                    _readwrite.Write(kvp.Key, kvp.Value);
                }

                // Reopens the guard so the next tick or Commit can flush.
                _is_busy = 0;
            }
        }

        /// <summary>
        /// Number of entries with changes not yet handed to the writer, counted under the lock.
        /// </summary>
        static public int GetDirtySystemTableCount()
        {
            int count = 0;

            lock(_system_tables)
            {
                count = _system_tables.Where(s => s.Value.IsDirty).ToList().Count();
            }

            return count;
        }
#endregion

        /// <summary>
        /// Loads the table for a datapath on first request. Later calls find the key and do
        /// nothing, so the disk read happens once per datapath until Unload.
        /// </summary>
        private static void _Init(string datapath)
        {
            lock (_system_tables)
            {
                if (!_system_tables.ContainsKey(datapath))
                {
                    _system_tables[datapath] = new STSet();
                    // Read may return null and the entry is kept anyway, which is why every caller
                    // checks ST for null.
                    _system_tables[datapath].ST = _readwrite.Read(datapath);

                    FileSystemIO fs = new FileSystemIO();
                    // The free-space floor is 5 percent of the volume, raised to the configured
                    // minimum. A 2,000,000,000,000 byte volume gives 100,000,000,000 bytes unless
                    // the constant is larger.
                    _system_tables[datapath].MinimumDiskFreeSpace = Convert.ToInt64(fs.GetTotalSpace(datapath) * 0.05);
                    Constants C = new Constants();
                    if (_system_tables[datapath].MinimumDiskFreeSpace < C.DATABASE.DATAPATH_MINIMUM_FREE_SPACE)
                    {
                        _system_tables[datapath].MinimumDiskFreeSpace = C.DATABASE.DATAPATH_MINIMUM_FREE_SPACE;
                    }
                }
            }
        }
        /// <summary>
        /// Returns false and changes nothing when the datapath has no table; otherwise the new ID
        /// reaches disk on the next flush.
        /// </summary>
        static public bool ChangeDatabaseID(string datapath, string database_id)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.DatabaseID = database_id;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
            }

            return ret;
        }
        /// <summary>
        /// Empty string when no table is loaded.
        /// </summary>
        static public string GetDatabaseID(string datapath)
        {
            _Init(datapath);

            string ret = string.Empty;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    ret = _system_tables[datapath].ST.DatabaseID;
                }
            }

            return ret;
        }
        /// <summary>
        /// Same contract as ChangeDatabaseID: false without a table, dirty on success.
        /// </summary>
        static public bool ChangeDatapathID(string datapath, int id)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.DatapathID = id;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
            }

            return ret;
        }
        /// <summary>
        /// -1 signals that no table is loaded for the datapath.
        /// </summary>
        static public int GetDataPathID(string datapath)
        {
            _Init(datapath);

            int ret = -1;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    ret = _system_tables[datapath].ST.DatapathID;
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns -1 when no table is loaded, and 0 when the request would exceed MaximumSize or
        /// the volume is below its free-space floor. Otherwise it returns the room left under
        /// MaximumSize. Example: UsedSpace 80, MaximumSize 100 and space_needed 15 give 95 ≤ 100,
        /// so the result is 20 if the disk check passes; space_needed 25 gives 105 and the result
        /// is 0.
        /// </summary>
        static public long CheckFreeSpace(string datapath, long space_needed)
        {
            _Init(datapath);

            long ret = -1;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    ret = 0L;

                    if (_system_tables[datapath].ST.UsedSpace + space_needed <= _system_tables[datapath].ST.MaximumSize)
                    {
                        FileSystemIO fs = new FileSystemIO();
                        if (fs.GetFreeSpace(datapath) >= _system_tables[datapath].MinimumDiskFreeSpace)
                        {
                            ret = _system_tables[datapath].ST.MaximumSize - _system_tables[datapath].ST.UsedSpace;
                            // Clamp for a table whose UsedSpace already exceeds MaximumSize yet
                            // passed the check, e.g. with a negative space_needed.
                            if (ret < 0)
                                ret = 0;
                        }
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// Adds to the recorded usage without checking it against MaximumSize or the disk.
        /// </summary>
        static public bool UsedSpaceIncrease(string datapath, long space_to_add)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.UsedSpace = _system_tables[datapath].ST.UsedSpace + space_to_add;
                    _system_tables[datapath].IsDirty = true;
                }
            }

            return ret;
        }
        /// <summary>
        /// Subtracts and clamps at zero, so removing more than was recorded leaves UsedSpace at 0
        /// rather than negative.
        /// </summary>
        static public bool UsedSpaceDecrease(string datapath, long space_to_takeaway)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.UsedSpace = _system_tables[datapath].ST.UsedSpace - space_to_takeaway;
                    if (_system_tables[datapath].ST.UsedSpace < 0)
                        _system_tables[datapath].ST.UsedSpace = 0;
                    _system_tables[datapath].IsDirty = true;
                }
            }

            return ret;
        }
        
        /// <summary>
        /// The result is rebuilt from the binary form of the cached properties rather than being
        /// the cached bag itself. With no table, an empty bag is returned.
        /// </summary>
        static public BasicPropertyBag GetProperties(string datapath)
        {
            _Init(datapath);

            BasicPropertyBag ret = new BasicPropertyBag();
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    byte[] saturate = _system_tables[datapath].ST.Properties.ToBinary();
                    ret = BasicPropertyBag.FromBinary(saturate);
                }
            }

            return ret;
        }

        /// <summary>
        /// A null bag is ignored. Otherwise a bag rebuilt from the caller's bytes goes to
        /// Properties.Add on the cached bag instead of replacing it, and the entry is marked dirty.
        /// </summary>
        static public void SetProperties(string datapath, BasicPropertyBag bag)
        {
            _Init(datapath);

            if (bag != null)
            {
                lock (_system_tables)
                {
                    if (_system_tables[datapath].ST != null)
                    {
                        byte[] saturate = bag.ToBinary();
                        _system_tables[datapath].ST.Properties.Add(BasicPropertyBag.FromBinary(saturate));
                        _system_tables[datapath].IsDirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy so callers can inspect it outside the lock; null when no table is loaded.
        /// </summary>
        static public SystemTable GetCopy(string datapath)
        {
            _Init(datapath);

            SystemTable ret = null;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    ret = _system_tables[datapath].ST.Copy();
                }
            }

            return ret;
        }

        /// <summary>
        /// Drops the cached entry without flushing, so dirty changes not yet taken by a flush are
        /// not written. The next call for this datapath reads the table from disk again.
        /// </summary>
        static public void Unload(string datapath)
        {
            lock (_system_tables)
            {
                _system_tables.Remove(datapath);
            }
        }
        /// <summary>
        /// Overwrites the limit as given, without the validation the reader applies on load; false
        /// when no table.
        /// </summary>
        static public bool SetMaximumSize(string datapath, long maximum_size)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.MaximumSize = maximum_size;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Grows the limit by add_size, or shrinks it when add_size is negative; false when no
        /// table.
        /// </summary>
        static public bool IncreaseMaximumSize(string datapath, long add_size)
        {
            _Init(datapath);

            bool ret = false;
            lock (_system_tables)
            {
                if (_system_tables[datapath].ST != null)
                {
                    _system_tables[datapath].ST.MaximumSize += add_size;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
            }

            return ret;

        }
        /// <summary>
        /// Creates a blank table for an existing folder, replacing any cached entry, and marks it
        /// dirty so the next flush writes it. Returns false if the folder is missing or the
        /// existence check throws. DatapathID is left at the type's default.
        /// </summary>
        static public bool CreateNew(string datapath, string databaseid)
        {
            bool ret = false;

            try
            {
                ret = System.IO.Directory.Exists(datapath);
            }
            catch (Exception)
            { }

            if (ret)
            {
                SystemTable st = new SystemTable();
                st.DatabaseID = databaseid;
                st.PlaceHoldersExist = 0L;
                st.MaximumSize = 0L;
                st.UsedSpace = 0L;

                lock (_system_tables)
                {
                    _system_tables[datapath] = new STSet();
                    _system_tables[datapath].ST = st;
                    _system_tables[datapath].IsDirty = true;
                    ret = true;
                }
           }

            return ret;

        }
        /// <summary>
        /// Hands out a separate reader/writer, built by the cached one's CreateInstance, so callers
        /// do not share its state.
        /// </summary>
        static public ISystemTableReadWrite GetSystemTableReaderWriter()
        {
            ISystemTableReadWrite rw = _readwrite.CreateInstance();

            return rw;
        }
        /// <summary>
        /// Forwarded to the reader/writer, which calls it when it must rebuild a table for a
        /// datapath with no readable folder or backup copy.
        /// </summary>
        static public void SetGetNextDatapathIDCallback(Func<int> cb)
        {
            _readwrite.SetGetNextDatapathIDCallback(cb);
        }
        /// <summary>
        /// Supplies the database ID used in that same rebuild path.
        /// </summary>
        static public void SetGetDatabaseIDCallback(Func<string> cb)
        {
            _readwrite.SetGetDatabaseIDCallback(cb);
        }
    }
}
