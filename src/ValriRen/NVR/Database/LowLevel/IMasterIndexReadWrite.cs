using System.Collections.Generic;

namespace ValriRen.NVR.Database.LowLevel
{
    /// <summary>
    /// Storage of one database's list of datapaths.
    /// </summary>
    public interface IMasterIndexReadWrite
    {
        bool Load(string database_id, out List<DatapathInformation> datapaths);
        bool Save(string database_id, List<DatapathInformation> datapaths);
    }
}
