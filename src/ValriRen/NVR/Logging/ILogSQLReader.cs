/*
 * Declares one paged query over log records, returning LogDataModel rows.
 */
using static ValriRen.NVR.LoggingBase;
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.Logging
{
    public interface ILogSQLReader
    {
        /// <summary>
        /// The filter can hold only two keys, true and false, so at most two string lists.
        /// </summary>
        List<LogDataModel> Find(DateTime start_time, DateTime end_time,
                                    string order_direction, string field,
                                    Dictionary<bool, List<string>> filter,
                                    string custom_query, int page_index, int page_size);

    }
}
