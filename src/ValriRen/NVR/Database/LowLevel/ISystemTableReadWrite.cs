using System;

namespace ValriRen.NVR.Database.LowLevel
{
    /// <summary>
    /// Storage of the system table kept in each datapath.
    /// </summary>
    public interface ISystemTableReadWrite
    {
        IndexIO.SystemTable Read(string datapath);
        bool Write(string datapath, IndexIO.SystemTable st);
        ISystemTableReadWrite CreateInstance();
        void SetGetNextDatapathIDCallback(Func<int> cb);
        void SetGetDatabaseIDCallback(Func<string> cb);
    }
}
