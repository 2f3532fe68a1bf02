/*
 * Lets the video database read a local folder through its LocalDatabaseFolderPlayer: data ids are
 * resolved to V2-format files in the player's folder, and day-table requests are passed on to the
 * player.
 */
using System;
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Utilities;
using System.IO;
using ValriRen.NVR.VideoDatabase;

namespace GarvoDor
{
    public class DatabaseFolderAccessMethod : ValriRen.NVR.VideoDatabase.IVideoDatabaseAccess
    {
        LocalDatabaseFolderPlayer _player;

        public DatabaseFolderAccessMethod(LocalDatabaseFolderPlayer player)
        {
            _player = player;
        }


        public IOResult FindData(long dataid, out DatafileInfo datafileInfo)
        {
            datafileInfo = null;

            IOResult ioResult = new IOResult(IOResult.DatabaseResult.NotSet, string.Empty);
            int hour, subid;
            // Only subid picks the file; the decoded hour is not used.
            General.ConvertFromDataID(dataid, out hour, out subid);

            V2DataFileFormat dataFormat = new V2DataFileFormat();

            string datapath = dataFormat.FindDataFile(_player.Folder, subid);

            // If no file matches, the result stays NotSet and datafileInfo stays null; on a
            // successful parse the full path is stored under "datapath".
            if (!string.IsNullOrEmpty(datapath))
            {
                datapath = Path.Combine(_player.Folder, datapath);

                if (!string.IsNullOrEmpty(datapath))
                {
                    bool parsed = dataFormat.ParseDataFilename(datapath, out datafileInfo, false);
                    ioResult.Set(parsed);

                    if (parsed)
                    {
                        ioResult.Properties.Set("datapath", datapath);
                    }
                }
            }

            return ioResult;
        }

        public DayTableCollection GetDayTableCollection()
        {
            return _player.GetDayTableCollection();
        }

        public bool LoadDayTable(long id, out DayTable dt)
        {
            dt = null;

            DateTime? time = _player.GetDayTableCollection().GetDate(id);

            if( time.HasValue)
            {
                _player.GetDayTable(time.Value.Date, out dt);
            }

            // Reports only whether the id mapped to a date, not whether GetDayTable filled dt.
            return time.HasValue;
        }
    }
}
