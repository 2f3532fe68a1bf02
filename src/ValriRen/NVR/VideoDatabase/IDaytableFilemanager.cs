/*
 * Declares day table file handling for one folder: legacy checks, loading, saving, deleting, and
 * listing day table files and dates.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.Database;

namespace ValriRen.NVR.VideoDatabase
{
    public interface IDaytableFilemanager
    {
        /// <summary>
        /// Returns an IDaytableFilemanager for the given folder, so one instance can produce others
        /// for different folders.
        /// </summary>
        IDaytableFilemanager CreateInstance(string folder);
        bool LegacyExists();
        void RetireLegacy();
        bool LoadDayTableCollection(out DayTableCollection daytable_collection);
        bool LoadDayTable(long id, out DayTable daytable);
        void SaveDayTable(List<DayTable> dt);
        void DeleteDayTable(long? id);
        List<DateTime> GetDayTableDates(string[] dtfiles);
        List<GetFilesInterhop.BasicFileInfo> GetAllDayTableFilesBasic();
        string[] GetAllDayTableFiles();
        string GetDayTableFile(long id);
        string GetDayTableFolder();
    }
}
