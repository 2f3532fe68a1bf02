/*
 * Declares per-date day table access for separate datapaths: reading, updating and removing day
 * tables, listing dates, and periodic processing.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.Database;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.VideoDatabase
{
    public interface IDescreteDatapathDayTableManager
    {
        bool GetDayTable(DateTime date, out DayTable daytable);
        /// <summary>
        /// The datapath list comes from a callback the caller supplies.
        /// </summary>
        void SetGetDatapathsCallback(Func<List<DatapathInformation>> cb);
        void RemoveDatapathDaytable(DateTime date, long? dataid);
        void SetFileManager(IDaytableFilemanager filemanager);
        void UpdateDayTable(long dataid, DatafileInfo dfi);
        void UpdateDayTableBlocking(long dataid, DatafileInfo dfi);
        void Process();
        List<DateTime> GetDates();
    }
}
