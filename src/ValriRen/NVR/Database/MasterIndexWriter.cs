/*
 * Changes the data path list for one database through the static MasterIndexCache, which the
 * constructor initializes for database_id. Add, remove and selection calls go straight to the
 * cache, and Commit is static, so it needs no instance.
 */
using System.Collections.Generic;
using ValriRen.NVR.Database.LowLevel;

namespace ValriRen.NVR.Database
{
    public class MasterIndexWriter : LoggingBase
    {
        public MasterIndexWriter(string database_id)
        {
            MasterIndexCache.InitializeIndex(database_id);
        }
        public IOResult AddNewDataPath(string datapath)
        {
            IOResult iores = new IOResult();
            DatapathInformation dpi = new DatapathInformation(datapath);
            int datapath_id;
            // Only the path is supplied here and the cache is called with false, while
            // AddExistingDataPath passes a complete DatapathInformation with true.
            iores.Set(MasterIndexCache.Add(dpi, out datapath_id, false)); // new datapath
            // On success the id assigned by the cache is returned in the data property; on failure
            // no id is set.
            if(iores.IsSuccess)
            {
                iores.SetDataProperty(datapath_id);
            }
            this._WriteToLog(LogActivityType.DebugData, "AddNewDataPath", "Result : " + iores.IsSuccess.ToString());
            return iores;
        }
        public IOResult AddExistingDataPath(DatapathInformation dpi)
        {
            IOResult iores = new IOResult();
            int datapath_id;
            iores.Set(MasterIndexCache.Add(dpi, out datapath_id, true));
            if (iores.IsSuccess)
            {
                iores.SetDataProperty(datapath_id);
            }
            this._WriteToLog(LogActivityType.DebugData, "AddExistingDataPath", "Result : " + iores.IsSuccess.ToString());
            return iores;
        }
        public void RemoveDataPath(DatapathInformation dpi)
        {
            MasterIndexCache.Remove(dpi);
            // The log shows "null" for the path when the datapath name is null or empty.
            this._WriteToLog(LogActivityType.DebugData, "RemoveDataPath", "Result : " + string.Format("Removing datapath id:{0}, path:{1}", dpi.ID, (!string.IsNullOrEmpty(dpi.DatapathName) ? dpi.DatapathName : "null")));
        }
        public void SetSelectedDatapathResult(int datapath_id, IOResult result)
        {
            MasterIndexCache.SetSelectedResult(datapath_id, result);
        }
        public static void Commit()
        {
            MasterIndexCache.Commit();
        }
    }
}
