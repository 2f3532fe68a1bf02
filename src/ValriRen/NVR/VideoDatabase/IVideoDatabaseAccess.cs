/*
 * Declares the reads VideoCatalogBuilder and VideoDatabaseBackup are given: a data file's info by
 * id, and day tables.
 */
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.VideoDatabase
{
    public interface IVideoDatabaseAccess
    {
        IOResult FindData(long dataid, out DatafileInfo datafileInfo);
        DayTableCollection GetDayTableCollection();
        bool LoadDayTable(long id, out DayTable dt);
    }
}
