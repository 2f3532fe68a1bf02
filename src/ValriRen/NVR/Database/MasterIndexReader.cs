/*
 * Reads data path entries for one database through the static MasterIndexCache, wrapping each
 * answer in an IOResult. The constructor initializes the cache for database_id, and since the
 * cache is static, every reader and writer shares that state.
 */
using System.Collections.Generic;
using ValriRen.NVR.Database.LowLevel;
namespace ValriRen.NVR.Database
{
    public class MasterIndexReader : LoggingBase
    {
        public MasterIndexReader(string database_id)
        {
            MasterIndexCache.InitializeIndex(database_id);
        }
        public IOResult GetNextDatapath(out DatapathInformation dpi)
        {
            IOResult iores = new IOResult();
            iores=MasterIndexCache.GetNext(out dpi);
            // Only a failed result is logged; success or an unset result is returned as is.
            if(!iores.IsSuccessOrNotSet)
            {
                WriteToDebugErrorLog("GetNextDatapath", "Failure message : " + iores.Message);
            }
            return iores;
        }
        public IOResult GetDatapathFromID(int id, out string datapath)
        {
            IOResult iores = new IOResult();
            iores.Set(MasterIndexCache.GetName(id, out datapath));
            return iores;
        }
        public IOResult GetDatapaths(out List<DatapathInformation> datapaths)
        {
            IOResult iores = new IOResult();
            datapaths = MasterIndexCache.GetDatapaths();
            // An empty list is logged but still returned as success.
            if(datapaths.Count==0)
            {
                WriteToDebugLog("GetDatapaths", "No Datapaths found");
            }
            iores.Set(true);
            return iores;
        }
        public IOResult GetNextDatapathID()
        {
            IOResult iores = new IOResult();
            iores.Set(true);
            // The next free id goes in the data property, and the result is always marked
            // successful.
            iores.SetDataProperty(MasterIndexCache.GetNextAvailableID(null));
            return iores;
        }
    }
}
