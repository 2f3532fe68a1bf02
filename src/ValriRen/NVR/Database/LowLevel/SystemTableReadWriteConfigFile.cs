/*
 * Persists a datapath's system table in two places: a storage file inside the datapath folder, and
 * a shared backup dictionary kept through RedundantSerialize in the master record folder and keyed
 * by the upper-cased path. Read tries the folder copy, then the backup, then builds a new table
 * from the data files on disk when both ID callbacks supply usable values. Each loaded table is
 * checked against the volume: used space is recounted from data files when it is negative or
 * cannot fit, and the maximum size is clamped. Write refreshes the backup only when the maximum
 * size or IDs change or the datapath is missing from it, then saves the folder copy.
 */
using System;
using System.Linq;

using datapath_sys = ValriRen.NVR.Database.LowLevel.IndexIO.SystemTable;

using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database.LowLevel
{
    /// <summary>
    /// Read write the system table from a configuration storage file
    /// </summary>
    public class SystemTableReadWriteConfigFile : LoggingBase, ISystemTableReadWrite
    {
        /// <summary>
        /// Key under which the table is stored in the per-folder storage file; Read, Write and
        /// Delete all use it.
        /// </summary>
        string STORAGE_KEY_SYSTEM_TABLE = "System";
        /// <summary>
        /// One storage object is reused for every datapath. The folder is state held by this
        /// object, so each method calls SetFolderName before reading or writing.
        /// </summary>
        ValriRen.Utilities.ConfigurationStorage _system_table_storage = new ValriRen.Utilities.ConfigurationStorage();

        /// <summary>
        /// Both callbacks stay null until set. Read then gets 0 and an empty ID, which stops it
        /// from rebuilding a table.
        /// </summary>
        Func<int> _getnextdatapathid_cb = null;
        Func<string> _getdatabaseid_cb = null;

        public SystemTableReadWriteConfigFile()
        {
            _system_table_storage.AllUsers = true;
            _system_table_storage.ApplicationName = "DATAPATH_SYSTEM_TABLE";
            _system_table_storage.Filename = new Constants().DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME;
            _system_table_storage.AutoSave = true;
            _system_table_storage.BackupOnSave = true;
            _system_table_storage.UseApplicationNameAsSubFolder = false;
            _system_table_storage.ErrorMessageLoggingCallBack = new ValriRen.Utilities.ConfigurationStorage.ErrorMessageLoggingDelegate(WriteToDebugLog);
        }
        /// <summary>
        /// Returns null when the folder does not exist or no copy can be loaded or rebuilt.
        /// Example: a folder whose storage file is unreadable but which has an entry in the backup
        /// gets the backup table, recounted and rewritten to the folder.
        /// </summary>
        public datapath_sys Read(string datapath)
        {
            datapath_sys st = null;

            if (System.IO.Directory.Exists(datapath))
            {
                try
                {
                    _system_table_storage.SetFolderName(datapath);
                    st = _system_table_storage.GetPrivate<datapath_sys>(STORAGE_KEY_SYSTEM_TABLE, null);

                    // A table from the folder copy is validated immediately, which may write it
                    // back.
                    if (st != null)
                    {
                        _ValidateOnLoad(datapath, st);
                    }
                }
                catch (Exception ex)
                {
                    // A read failure is logged and treated as missing, so the fallbacks below
                    // still run.
                    _WriteToLog(LogActivityType.Error, "SystemTable Read, Datapath : " + datapath + ", error : " + ex.Message);
                }

                if (st == null)
                {
                    // Try load the backed up directory
                    // Before creating a new one, patching it, which could end up with the corruption problem all over again.
                    st = _LoadBackupST(datapath);

                    if (st == null)
                    {
                        string database_id =  _getdatabaseid_cb?.Invoke() ?? string.Empty;
                        int datapath_id = _getnextdatapathid_cb?.Invoke() ?? 0;

                        // Rebuilding needs both a non-empty database ID and a positive datapath
                        // ID.
                        if (! string.IsNullOrEmpty(database_id) && datapath_id > 0)
                        {
                            datapath_sys newsystable;
                            if (TakeExisting(datapath, database_id, datapath_id, out newsystable))
                            {
                                st = newsystable;
                            }
                        }

                        if (st == null)
                        {
                            WriteToDebugErrorLog("Read", string.Format("Failed to create new system table, database id : {0}, datapath id : {1}", string.IsNullOrEmpty(database_id) ? "null" : database_id, datapath_id));
                        }
                    }
                    else
                    {
                        //
                        // We loaded a back up.  Validate used space the maximum size and save it if anything has changed
                        //

                        st.UsedSpace = _GetFolderSize(datapath);
                        // Recount plus validation. The stale folder file is deleted before Write
                        // so the backup's values replace it.
                        _ValidateOnLoad(datapath, st);
                        FileSystemIO io = new FileSystemIO();
                        io.DeleteFile(System.IO.Path.Combine(datapath, new Constants().DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME));
                        Write(datapath, st);
                    }

                }
                else
                {
                    // A folder copy missing from the backup gets a fresh usage count and a clamped
                    // maximum. The Write then adds it to the backup, because the datapath is not
                    // yet there.
                    if (!_IsBackedUp(datapath))
                    {
                        st.UsedSpace = _GetFolderSize(datapath);
                        st.MaximumSize = _ValidateMaximumSize(datapath, st.MaximumSize, st.UsedSpace);
                        Write(datapath, st);
                    }
                }
            }

            return st;

        }
        /// <summary>
        /// Checks a loaded table against the volume and fixes it in place. Used-space fixes are
        /// written at once; the maximum-size clamp is left for the caller's next Write.
        /// </summary>
        private void _ValidateOnLoad(string datapath, datapath_sys st)
        {
            //
            // Check for insanity
            //
            FileSystemIO io = new FileSystemIO();
            // Used space plus free space cannot exceed the volume. With total 1000, free 400 and
            // recorded use 700, the sum is 1100, so usage is recounted.
            bool usedspaceinsane = st.UsedSpace + io.GetFreeSpace(datapath) > io.GetTotalSpace(datapath);
            if (usedspaceinsane)
            {
                st.UsedSpace = _GetFolderSize(datapath);
                Write(datapath, st);
            }
            if (st.UsedSpace < 0)
            {
                st.UsedSpace = _GetFolderSize(datapath);
                Write(datapath, st);
            }
            st.MaximumSize = _ValidateMaximumSize(datapath, st.MaximumSize, st.UsedSpace);
        }
        /// <summary>
        /// Sums the sizes of the current and legacy data files found by V2DataFileFormat; other
        /// files in the folder are not counted.
        /// </summary>
        private long _GetFolderSize(string datapath)
        {
            ValriRen.NVR.Database.V2DataFileFormat file_format = new V2DataFileFormat();
            System.Collections.Generic.List<GetFilesInterhop.BasicFileInfo> allfiles = file_format.FindDataFileBFI(datapath);
            allfiles.AddRange(file_format.FindLegacyFilesBFI(datapath));
            long tot = allfiles.Sum(s => s.Size);

            return tot;
        }
        /// <summary>
        /// Item1 is the trimmed, upper-cased datapath used as the backup key, so differing case or
        /// surrounding spaces map to one entry. Item2 and Item3 are the primary and ".Backup" files
        /// in the master record folder, the same for every datapath.
        /// </summary>
        private Tuple<string, string, string> _GetBackupFilenames(string datapath)
        {
            Constants C = new Constants();
            datapath = datapath.ToUpper().Trim();
            string filename = System.IO.Path.Combine(C.DATABASE.FILENAMES.MASTERRECORD_FOLDER, C.DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME);
            string backupfilename = System.IO.Path.Combine(C.DATABASE.FILENAMES.MASTERRECORD_FOLDER, System.IO.Path.GetFileNameWithoutExtension(C.DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME) + ".Backup");

            return new Tuple<string, string, string>(datapath, filename, backupfilename);
        }
        /// <summary>
        /// False both when the datapath has no entry and when neither backup file can be loaded.
        /// </summary>
        private bool _IsBackedUp(string datapath)
        {
            bool is_backed_up = false;

            datapath = _GetBackupFilenames(datapath).Item1;
            string filename = _GetBackupFilenames(datapath).Item2;
            string backupfilename = _GetBackupFilenames(datapath).Item3;

            System.Collections.Generic.Dictionary<string, datapath_sys> backup;
            if (FileSystemIO.RedundantSerialize.LoadData(filename, backupfilename, out backup))
            {
                is_backed_up = backup.ContainsKey(datapath);
                
            }

            return is_backed_up;
        }
        /// <summary>
        /// Read-modify-write of the whole backup dictionary: loads it, starts from an empty one if
        /// neither file loads, replaces this datapath's entry and saves both files.
        /// </summary>
        private void _SaveBackupST(string datapath, datapath_sys st)
        {
            datapath = _GetBackupFilenames(datapath).Item1;
            string filename = _GetBackupFilenames(datapath).Item2;
            string backupfilename = _GetBackupFilenames(datapath).Item3;

            System.Collections.Generic.Dictionary<string, datapath_sys> backup;
            if (! FileSystemIO.RedundantSerialize.LoadData(filename, backupfilename, out backup))
            {
                backup = new System.Collections.Generic.Dictionary<string, datapath_sys>();
            }
            backup[datapath] = st;
            FileSystemIO.RedundantSerialize.SaveData(filename, backupfilename, backup);
        }
        /// <summary>
        /// Null when the backup cannot be loaded or has no entry for this datapath.
        /// </summary>
        private datapath_sys _LoadBackupST(string datapath)
        {
            datapath_sys st = null;

            datapath = _GetBackupFilenames(datapath).Item1;
            string filename = _GetBackupFilenames(datapath).Item2;
            string backupfilename = _GetBackupFilenames(datapath).Item3;

            System.Collections.Generic.Dictionary<string, datapath_sys> backup;
            if (FileSystemIO.RedundantSerialize.LoadData(filename, backupfilename, out backup))
            {
                if (backup.ContainsKey(datapath))
                {
                    st = backup[datapath];
                }
            }

            return st;
        }
        /// <summary>
        /// Returns false when the folder is missing or the storage write throws. When the folder
        /// exists, the backup update runs before the folder write.
        /// </summary>
        public bool Write(string datapath, datapath_sys st)
        {
            bool ret = false;

            if (System.IO.Directory.Exists(datapath))
            {
                string MAXIMUMSIZE = "maximumsize";
                string DATABASEID = "databaseid";
                string DATAPATHID = "datapathid";
                // Values stamped into Properties by the previous backup save; comparing them with
                // the live fields tells whether the backup is stale.
                long saved_maximum_size = st.Properties.Get<long>(MAXIMUMSIZE, 0);
                string saved_databaseid = st.Properties.Get<string>(DATABASEID, string.Empty);
                int saved_datapathid = st.Properties.Get<int>(DATAPATHID, 0);

                // UsedSpace is not compared, so usage changes alone update only the folder copy.
                // For example, a flush after UsedSpaceIncrease leaves the backup as it was if the
                // datapath is already there.
                if (   saved_maximum_size != st.MaximumSize 
                    || saved_databaseid != st.DatabaseID 
                    || saved_datapathid != st.DatapathID
                    || ! _IsBackedUp(datapath))
                {
                    st.Properties.Set(MAXIMUMSIZE, st.MaximumSize);
                    st.Properties.Set(DATABASEID, st.DatabaseID);
                    st.Properties.Set(DATAPATHID, st.DatapathID);
                    _SaveBackupST(datapath, st);
                }

                try
                {
                    _system_table_storage.SetFolderName(datapath);
                    _system_table_storage.SetPrivate(STORAGE_KEY_SYSTEM_TABLE, st);
                    ret = true;
                }
                catch (Exception ex)
                {
                    _WriteToLog(LogActivityType.Error, "SystemTable Write, Datapath : " + datapath + ", error : " + ex.Message);
                }
            }

            return ret;
        }
        /// <summary>
        /// Clamps a maximum size in steps. A non-positive or too-small value becomes used_space. A
        /// result under DATAPATH_MINIMUM_SIZE is raised to that minimum only when the volume has
        /// more free space than it. Finally it is capped at total space minus
        /// DATAPATH_MINIMUM_FREE_SPACE when the total is known. Example: maximum 0 with used 300
        /// becomes 300, then the minimum if 300 is below it and free space allows, then the cap.
        /// </summary>
        private long _ValidateMaximumSize(string datapath, long maximum_size, long used_space)
        {
            FileSystemIO io = new FileSystemIO();

            if (maximum_size <= 0)
            {
                maximum_size = used_space;
            }
            if (maximum_size < used_space)
                maximum_size = used_space;

            if (maximum_size < new Constants().DATABASE.DATAPATH_MINIMUM_SIZE)
            {
                long freespace = io.GetFreeSpace(datapath);

                if (freespace > new Constants().DATABASE.DATAPATH_MINIMUM_SIZE)
                {
                    maximum_size = new Constants().DATABASE.DATAPATH_MINIMUM_SIZE;
                }
            }

            long total_space = io.GetTotalSpace(datapath);
            if (total_space > 0 && maximum_size > total_space - new Constants().DATABASE.DATAPATH_MINIMUM_FREE_SPACE)
            {
                maximum_size = total_space - new Constants().DATABASE.DATAPATH_MINIMUM_FREE_SPACE;
            }

            return maximum_size;
        }
        /// <summary>
        /// Builds a new table from the files already in the folder, sizing the maximum to current
        /// usage before clamping. It tags the table with buildstate "complete", removes the
        /// folder's storage file and saves. st is always set; the return value is Write's result.
        /// </summary>
        public bool TakeExisting(string datapath, string database_id, int datapath_id, out datapath_sys st)
        {
            bool ret = false;

            st = new datapath_sys();
            st.DatabaseID = database_id;
            st.DatapathID = datapath_id;
            st.UsedSpace = _GetFolderSize(datapath);
            st.MaximumSize = st.UsedSpace;

            st.MaximumSize = _ValidateMaximumSize(datapath, st.MaximumSize, st.UsedSpace);
            st.Properties.Set("buildstate", "complete");

            FileSystemIO io = new FileSystemIO();
            io.DeleteFile(System.IO.Path.Combine(datapath, new Constants().DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME));

            ret = Write(datapath, st);

            return ret;
        }
        /// <summary>
        /// Removes only the folder copy's key; the backup entry is left in place, so a later Read
        /// can restore from it.
        /// </summary>
        public bool Delete(string datapath)
        {
            bool ret = false;

            try
            {
                _system_table_storage.SetFolderName(datapath);
                _system_table_storage.Delete(STORAGE_KEY_SYSTEM_TABLE);
                ret = true;
            }
            catch (Exception ex)
            {
                _WriteToLog(LogActivityType.Error, "SystemTable Delete, Datapath : " + datapath + ", error : " + ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Fresh instance with its own storage object and the same callbacks, so its SetFolderName
        /// calls do not affect this one.
        /// </summary>
        public ISystemTableReadWrite CreateInstance()
        {
            SystemTableReadWriteConfigFile ret = new SystemTableReadWriteConfigFile();
            ret.SetGetDatabaseIDCallback(_getdatabaseid_cb);
            ret.SetGetNextDatapathIDCallback(_getnextdatapathid_cb);

            return ret;
        }
        /// <summary>
        /// Stored for Read's rebuild path and copied by CreateInstance.
        /// </summary>
        public void SetGetNextDatapathIDCallback(Func<int> cb)
        {
            _getnextdatapathid_cb = cb;
        }
        public void SetGetDatabaseIDCallback(Func<string> cb)
        {
            _getdatabaseid_cb = cb;
        }
    }
}
