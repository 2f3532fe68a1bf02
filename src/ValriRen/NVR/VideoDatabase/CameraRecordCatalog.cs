/*
 * Pairs a data ID with a day-table camera record; the constructor leaves the data file path and
 * file information unset for callers to fill in later.
 */
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.VideoDatabase
{
	public class CameraRecordCatalog
	{
		public long DataID { get; set; }

		public ValriRen.NVR.Database.DayTable.CameraRecord CameraRecord { get; set; }

		public string DataFilePath { get; set; }

		public DatafileInfo DataFileInformation { get; set; }

		public CameraRecordCatalog(long dataid, ValriRen.NVR.Database.DayTable.CameraRecord camerarecord)
		{
			DataID = dataid;
			CameraRecord = camerarecord;
		}
	}
}
