/*
 * Implements IVideoDatabaseAccess over one shared IORequestGroup. Each call builds a new
 * synchronous or video database handler on that group and passes its result straight back.
 */
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.VideoDatabase
{
    public class VideoDatabaseDefaultAccess : IVideoDatabaseAccess
    {
		IORequestGroup _iogroup;

		public VideoDatabaseDefaultAccess(IORequestGroup iogroup)
		{
			_iogroup = iogroup;
		}

		public IOResult FindData(long dataid, out DatafileInfo datafileInfo)
		{
			var db = new SynchronousDatabaseHandler(_iogroup);
			var iores = db.FindData(dataid, out datafileInfo);
			return iores;
		}

		public DayTableCollection GetDayTableCollection()
		{
			var db = new VideoDatabaseHandler(_iogroup);
			var dtc = db.DayTableCollection;
			// A missing collection is replaced by an empty one, so callers never receive null from
			// this method.
			if (dtc == null)
			{
				dtc = new DayTableCollection();
			}
			return dtc;
		}

		public bool LoadDayTable(long id, out DayTable dt)
		{
			var db = new VideoDatabaseHandler(_iogroup);
			var data = db.LoadDayTable(id, out dt);
			return data;
		}
    }
}
