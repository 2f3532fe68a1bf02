using System.Collections.Generic;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Handed to WindowCameraStatistics by the application that opens it.
    /// </summary>
    public interface IChannelStatisticsUIHelper
    {
        /// <summary>
        /// The current statistics of a camera, as category and value.
        /// </summary>
        Dictionary<string, string> GetChannelStatistics(string camera_id);
    }
}
