/*
 * Declares loading, saving and deleting a day table by file name under a root folder.
 */
using ValriRen.NVR.Database;

namespace ValriRen.NVR.VideoDatabase
{
    public interface IDayTableReadWrite
    {
        void SetRootFolder(string folder);
        DayTable LoadDayTable(string filename);
        bool SaveDayTable(string filename, DayTable dt);
        void DeleteDayTable(string filename);
        string GetFolderName();
    }
}
