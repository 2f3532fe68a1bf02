/*
 * Keeps crash-recovery markers for video database writes as small .state files written through
 * ConfigurationStorage. NotifyAddState records, per id, how far a write got;
 * IsAnyAddStateIncomlete lists the files whose stage is not yet WrittenToDaytable, and
 * ClearAllStates deletes every .state file in that folder. A separate AppStartStop.state file
 * holds Start and Stop timestamps: calling NotifyApplicationStartStop(true) at launch and (false)
 * at shutdown lets DidApplicationExitCleanly report whether the last run recorded a stop.
 */
namespace ValriRen.NVR.VideoDatabase
{
    using System;
    using System.Collections.Generic;
    using ValriRen.Utilities;
    using System.IO;

    public class VideoDatabaseWriteStateNotification : LoggingBase
    {
        Constants _constants = new Constants();
        string ADDSTATE_STATE = "state";
        string ADDSTATE_DATA = "data";
        string APPLICATION_NAME = "DATA_WRITE_STATE";

        /// <summary>
        /// Both the per-id files and AppStartStop.state end in this extension, so the "*.state"
        /// searches below also find AppStartStop.state.
        /// </summary>
        string CONFIG_EXTENSION = ".state";

        /// <summary>
        /// Stages in the order a write passes them; only WrittenToDaytable counts as finished in
        /// IsAnyAddStateIncomlete.
        /// </summary>
        public enum DatabaseWriteDataState
        {
            Starting,
            WrittenToDB,
            WrittenToDaytable,
        }

        /// <summary>
        /// Writes the stage for one id into its own file, e.g. id 42 goes to "42.state"; a later
        /// call for the same id sets the same key again. Storage errors are logged and not thrown.
        /// </summary>
        public void NotifyAddState(int id, DatabaseWriteDataState add_state, object data)
        {
            ConfigurationStorage cstorage = new ConfigurationStorage();
            cstorage.AllUsers = true;
            cstorage.ApplicationName = APPLICATION_NAME;
            cstorage.Filename = id.ToString() + CONFIG_EXTENSION;
            cstorage.AutoSave = true;
            cstorage.BackupOnSave = false;
            cstorage.SetFolderName(_constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER);
            
            try
            {
                cstorage.Set(ADDSTATE_STATE, add_state.ToString());
                cstorage.SetPrivate(ADDSTATE_DATA, data);
            }
            catch (Exception ex)
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "NotifyAddState", "Set ADDSTATE_STATE or ADDSTATE_DATA failed");
                _WriteToLog(LoggingBase.LogActivityType.Error, "NotifyAddState", ex.Message);
            }
        }

        /// <summary>
        /// Returns file names such as "42.state", not bare ids; any error, including a missing
        /// folder, ends the scan and returns what was gathered so far.
        /// </summary>
        public List<string> IsAnyAddStateIncomlete()
        {
            List<string> idlist = new List<string>();

            try
            {
                string[] filenames = Directory.GetFiles(Path.Combine(_constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER, APPLICATION_NAME), "*" + CONFIG_EXTENSION);

                for (int i = 0; i < filenames.Length; ++i)
                {
                    ConfigurationStorage cstorage = new ConfigurationStorage();
                    cstorage.AllUsers = true;
                    cstorage.ApplicationName = APPLICATION_NAME;
                    cstorage.Filename = Path.GetFileName(filenames[i]);
                    cstorage.AutoSave = true;
                    cstorage.BackupOnSave = false;
                    cstorage.SetFolderName(_constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER);
                    // Files without a state key, such as AppStartStop.state with only Start and
                    // Stop, are skipped.
                    if (cstorage.Exists(ADDSTATE_STATE))
                    {
                        string state = cstorage.Get(ADDSTATE_STATE, string.Empty);
                        // Compared as enum names, so both Starting and WrittenToDB count as
                        // incomplete.
                        if (state != DatabaseWriteDataState.WrittenToDaytable.ToString())
                        {
                            idlist.Add(Path.GetFileName(filenames[i]));
                        }
                    }
                }
            }
            catch (Exception ex) { }

            return idlist;
        }

        /// <summary>
        /// A listing failure leaves an empty list, and a failed delete is ignored so the remaining
        /// files are still tried; AppStartStop.state matches the pattern and is deleted too.
        /// </summary>
        public void ClearAllStates()
        {
            string[] filenames = new string[0];
            try
            {
                filenames = Directory.GetFiles(Path.Combine(_constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER, APPLICATION_NAME), "*" + CONFIG_EXTENSION);
            }
            catch (Exception ex)
            {
                filenames = new string[0];
            }

            for (int i = 0; i < filenames.Length; ++i)
            {
                try
                {
                    File.Delete(filenames[i]);
                }
                catch (Exception ex)
                {
                }
            }
        }

        public void NotifyApplicationStartStop(bool start)
        {
            ConfigurationStorage cstorage = new ConfigurationStorage();
            cstorage.AllUsers = true;
            cstorage.ApplicationName = APPLICATION_NAME;
            cstorage.Filename = "AppStartStop" + CONFIG_EXTENSION;
            cstorage.AutoSave = true;
            cstorage.BackupOnSave = false;
            cstorage.SetFolderName(_constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER);

            try
            {
                cstorage.Set(start ? "Start" : "Stop", DateTime.Now);
                if (start)
                {
                    // Removing Stop on start means DidApplicationExitCleanly stays false until a
                    // matching stop call writes Stop again.
                    cstorage.Delete("Stop");
                }

                ValriRen.NVR.Logging.Log.WriteToAppCrashLog("NotifyApplicationStartStop", "Application " + (start ? "Start" : "Stop"));
                _WriteToLog(LoggingBase.LogActivityType.Information, "NotifyApplicationStartStop", "Application " + (start ? "Start" : "Stop"));

            }
            catch (Exception ex)
            {
                ValriRen.NVR.Logging.Log.WriteToAppCrashLog("NotifyApplicationStartUp", "Set " + (start ? "Start" : "Stop") + " Failed");
                _WriteToLog(LoggingBase.LogActivityType.Error, "NotifyApplicationStartUp", "Set " + (start ? "Start" : "Stop") + " Failed");
                _WriteToLog(LoggingBase.LogActivityType.Error, "NotifyApplicationStartUp", ex.Message);
            }
        }

        /// <summary>
        /// True only when the Stop key exists, so a run that started but never called
        /// NotifyApplicationStartStop(false) reads as unclean.
        /// </summary>
        public bool DidApplicationExitCleanly()
        {
            ConfigurationStorage cstorage = new ConfigurationStorage();
            cstorage.AllUsers = true;
            cstorage.ApplicationName = APPLICATION_NAME;
            cstorage.Filename = "AppStartStop" + CONFIG_EXTENSION;
            cstorage.AutoSave = true;
            cstorage.BackupOnSave = false;
            cstorage.SetFolderName(_constants.DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER);

            return cstorage.Exists("Stop");
        }
    }
}
