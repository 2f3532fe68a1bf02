using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.Logging
{
    /// <summary>
    /// Delete reports failure through the out error string rather than a return value or exception.
    /// Every implementation must assign it before returning. older_than counts back from Now, so 7
    /// days removes content older than Now minus 7 days.
    /// </summary>
    public interface ILogWriter
    {
        /// <summary>
        /// Returns the name of this writer.
        /// </summary>
        string GetName();

        /// <summary>
        /// Writes a batch of LogActivities to a specific named folder.  If
        /// you want to create sub folder partitions in the folder, the code
        /// would do it.  When checking for 'older_than', the expectation
        /// is that if the 'folder' is 'You-dont-have-to-partition-by-date'
        /// then this function would create a folder based on date.  This is
        /// because most 'type' of Logs probably go to the same root folder.
        /// </summary>
        void Write(string folder, Queue<LoggingBase.LogActivity> activity);

        /// <summary>
        /// Delete folder contents, including sub folders, older than 'older_than', relative to Now.
        /// </summary>
        void Delete(string folder, TimeSpan older_than, out string error);
    }

    /// <summary>
    /// Retrieve a specific table rows from the database.
    /// </summary>
    public interface ITableLogAccess
    {
        /// <summary>
        /// T is inferred from default_value, so passing 0 makes the call return int.
        /// </summary>
        T GetTableLogProperty<T>(string property_name, T default_value);
    }
}
