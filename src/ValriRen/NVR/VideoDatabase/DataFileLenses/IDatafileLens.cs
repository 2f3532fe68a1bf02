/*
 * Declares how a player finds the data file holding a camera's video at a given time, and the next
 * file in a play direction; both report success as a bool.
 */
using System;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.VideoDatabase.DataFileLenses
{
    public interface IDatafileLens
    {
        bool GetDatafile(string request_id, int camera_id, DateTime time, out long data_id, out string datafile_name, out DatafileInfo dfi, out VideoFileFrameIndexTable vindex, out int position);
        /// <summary>
        /// attempt_to_read_past_end reports a step beyond the last file in the given direction.
        /// </summary>
        bool GetNextDatafile(string request_id, int camera_id, DateTime time, FramePlayer.PlayDirection direction, out VideoFileFrameIndexTable vindex, out long data_id, out string datafile_name, out DatafileInfo datafile_info, out bool attempt_to_read_past_end);
    }
}
