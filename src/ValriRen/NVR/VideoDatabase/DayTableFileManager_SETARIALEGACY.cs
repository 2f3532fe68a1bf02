/*
 * Reads the older store, where all daytables were entries in one ConfigurationStorage file named
 * main.idx in the daytable folder, so they can be converted into per-day files. Each method
 * configures a fresh ConfigurationStorage the same way, so the folder, application name and file
 * name must stay identical across them. Load fills Daytables and CameraAssigments, while Exists
 * and Remove only check for or rename the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRen.NVR.Database;
using ValriRen.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
    public partial class DayTableFileManager : LoggingBase, IDaytableFilemanager
    {
        private class LegacyDayTableAccess : LoggingBase
        {
            public List<DayTable> Daytables { get; set; }
            public Dictionary<int, int> CameraAssigments { get; set; }

            /// <summary>
            /// These keys hold bookkeeping values rather than daytables and are skipped when the
            /// entries are enumerated.
            /// </summary>
            string STORAGE_KEY_DATESCOLLECTIONID = "datescollection_id";
            string STORAGE_KEY_CAMERANUMBER_ASSIGNMENTS = "camera_assigments";
            string STORAGE_KEY_TABLECOUNT = "table_count";

            string _folder = string.Empty;

            public LegacyDayTableAccess(string folder)
            {
                _folder = folder;
            }

            public void Load()
            {
                ConfigurationStorage s = new ConfigurationStorage();
                s.AllUsers = true;
                s.ApplicationName = "DAYTABLES";
                s.Filename = "main.idx";
                s.AutoSave = true;
                s.BackupOnSave = true;
                s.SetFolderName(_folder);
                s.ErrorMessageLoggingCallBack = WriteToDebugLog;
                this.CameraAssigments = s.GetPrivate<Dictionary<int, int>>(STORAGE_KEY_CAMERANUMBER_ASSIGNMENTS, new Dictionary<int, int>());
                this.Daytables = new List<DayTable>();
                string[] keys = s.GetKeys();
                foreach( var k in keys )
                {
                    // Every other key is read as a DayTable. Entries that come back null under the
                    // null default are dropped.
                    if( k != STORAGE_KEY_DATESCOLLECTIONID && k != STORAGE_KEY_CAMERANUMBER_ASSIGNMENTS && k != STORAGE_KEY_TABLECOUNT )
                    {
                        DayTable dt = s.GetPrivate<DayTable>(k, null);
                        if( dt != null )
                        {
                            this.Daytables.Add(dt);
                        }
                    }
                }
            }

            public void Remove()
            {
                ConfigurationStorage s = new ConfigurationStorage();
                s.AllUsers = true;
                s.ApplicationName = "DAYTABLES";
                s.Filename = "main.idx";
                s.AutoSave = true;
                s.BackupOnSave = true;
                s.SetFolderName(_folder);
                s.ErrorMessageLoggingCallBack = WriteToDebugLog;
                try
                {
                    // The [LEGACY] prefix keeps the file on disk while Exists no longer finds it.
                    // A failed move is ignored.
                    File.Move(Path.Combine(s.GetFolderName(), s.Filename), Path.Combine(s.GetFolderName(), "[LEGACY]" + s.Filename));
                }
                catch (Exception)
                {
                }
            }

            public bool Exists()
            {
                bool result = false;

                ConfigurationStorage s = new ConfigurationStorage();
                s.AllUsers = true;
                s.ApplicationName = "DAYTABLES";
                s.Filename = "main.idx";
                s.AutoSave = true;
                s.BackupOnSave = true;
                s.SetFolderName(_folder);
                s.ErrorMessageLoggingCallBack = WriteToDebugLog;
                try
                {
                    result = File.Exists(Path.Combine(s.GetFolderName(), s.Filename));
                }
                catch (Exception)
                {
                }

                return result;
            }
        }

    }
}
