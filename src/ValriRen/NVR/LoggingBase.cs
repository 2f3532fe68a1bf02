/*
 * Gives each derived class a set of protected logging helpers that pass entries on to the static
 * Log class. The constructor stores the runtime type name in ClassName, and most of the helpers
 * tag each entry with that name and a LogActivityType. LogActivity holds a single entry as a data
 * contract and can format it as one delimited line. LogDataModel adds an auto-incremented SQLite
 * key and a FullText field built from the entry's text fields.
 */
#region Using Directives

using ValriRen.NVR.Logging;

using System;
using System.Runtime.Serialization;

#endregion Using Directives

namespace ValriRen.NVR
{
    [Serializable]
    public class LoggingBase
    {
        // ----------------------------------------------------------------------------------------
        #region Properties

        protected string ClassName { get; set; }

        #endregion Properties
        // ----------------------------------------------------------------------------------------
        #region Constructor

        public LoggingBase()
        {
            // GetType() returns the runtime type, so in a subclass this is the subclass's name
            // rather than LoggingBase, and its log entries are tagged with that name.
            ClassName = GetType().Name;
        }

        #endregion Constructor
        // ----------------------------------------------------------------------------------------
        #region Logging

#pragma warning disable 1591

        /// <summary>
        /// Application type is always shown when logging is enabled, this is the absolute minimum logging you may want to have enabled.
        /// </summary>
        /// <param name="category">Category</param>
        /// <param name="message">Message</param>
        protected void WriteToApplicationLog(string category, string message)
        {
            Log.WriteToLog(ClassName, LogActivityType.Application, category, message);
        }

        /// <summary>
        /// Debugging log entry (only safe to use if logging is reset after use!)
        /// </summary>
        protected void WriteToDebugLog(string category, string message)
        {
            Log.WriteToLog(ClassName, LogActivityType.DebugData, category, message);
        }

        /// <summary>
        /// Debugging log entry (only safe to use if logging is reset after use!)
        /// </summary>
        protected void WriteToDebugErrorLog(string category, string message)
        {
            // Despite the debug name, entries written here use the Error type, so they appear
            // among error entries rather than debug entries.
            Log.WriteToLog(ClassName, LogActivityType.Error, category, message);
        }

        protected void _WriteToLog(LogActivityType log_type, string message)
        {
            // An empty key is passed here, whereas the three-argument overload and the
            // category-based helpers fill that position.
            Log.WriteToLog(ClassName, log_type, string.Empty, message);
        }

        protected void WriteToLog(LogActivity activity)
        {
            // The activity is passed through as built, so its ClassName comes from the caller and
            // not from this instance.
            Log.WriteToLog(activity);
        }

        protected void _WriteToLog(LogActivityType log_type, string activity_key, string message)
        {
            Log.WriteToLog(ClassName, log_type, activity_key, message);
        }

        protected void _WriteToTableLog(string table_name, string entry, object data)
        {
            // The table helpers and the crash-log helper do not pass ClassName, so those entries
            // carry no class tag from this object.
            Log.WriteToTableLog(table_name, entry, data);
        }

        protected void _ClearTableLog(string table_name)
        {
            Log.ClearTableLog(table_name);
        }

        protected void WriteToAppCrashLog(string title, string message)
        {
            Log.WriteToAppCrashLog(title, message);
        }

#pragma warning restore 1591

        #endregion Logging
        // ----------------------------------------------------------------------------------------
        #region Enumerations

        public enum LogActivityType
        {
            Error,

            Information,

            DebugData,

            Initialization,

            Table,

            Application,

            Debug
        }

        #endregion Enumerations
        // ----------------------------------------------------------------------------------------
        #region Classes

        [Serializable]
        [DataContract]
        public class LogActivity
        {
            #region Serialization

            [DataMember]
            public string ClassName { get; set; }

            [DataMember]
            public DateTime ActivityTime { get; set; }

            /// <summary>
            /// The type is held as a string rather than as LogActivityType, so the caller chooses
            /// how it is written.
            /// </summary>
            [DataMember]
            public string ActivityType { get; set; }

            [DataMember]
            public string ActivityKey { get; set; }

            [DataMember]
            public string ActivityMessage { get; set; }

            #endregion Serialization

            public LogActivity(string classname,
                               DateTime time,
                               string type,
                               string key,
                               string message)
            {
                ClassName = classname;
                ActivityTime = time;
                ActivityType = type;
                ActivityKey = key;
                ActivityMessage = message;
            }

            public override string ToString()
            {
                string delimiter = "|";

                // The fields are joined in type, time, class, key, message order. In the format
                // string, '/' and ':' are replaced by the current culture's date and time
                // separators, and "ffff" gives four fractional-second digits. A '|' inside any
                // field makes the line ambiguous when it is split.
                string s = ActivityType +
                           delimiter +
                           ActivityTime.ToString("yyyy/MM/dd HH:mm:ss.ffff") +
                           delimiter +
                           ClassName +
                           delimiter +
                           ActivityKey +
                           delimiter +
                           ActivityMessage;

                return s;
            }
        }

        [Serializable]
        [DataContract]
        public class LogDataModel : LogActivity
        {
            #region Serialization

            /// <summary>
            /// SQLite assigns ID on insert, so its value before insert is the default of 0.
            /// </summary>
            [SQLite.AutoIncrement]
            [DataMember]
            [SQLite.PrimaryKey]
            public int ID { get; set; }

            [DataMember]
            public string FullText { get; set; }

            #endregion Serialization

            /// <summary>
            /// This parameterless constructor lets the object be created without an activity.
            /// ActivityTime starts at the current local time and every string starts empty.
            /// </summary>
            public LogDataModel()
                : base(string.Empty, DateTime.Now, string.Empty, string.Empty, string.Empty)
            {
            }

            /// <summary>
            /// All five entry fields are copied, while ID and FullText keep their defaults until
            /// they are set. A null activity throws before the base constructor runs.
            /// </summary>
            public LogDataModel(LogActivity activity)
                : base(activity.ClassName, activity.ActivityTime, activity.ActivityType, activity.ActivityKey, activity.ActivityMessage)
            {
            }

            public void BuildFullText()
            {
                // FullText is not updated automatically, so call this again after changing any
                // field. The parts are joined with no separator, so key "A", message "B", type
                // "Error" and class "Svc" give "ABErrorSvc", and a null part adds nothing.
                FullText = ActivityKey + ActivityMessage + ActivityType + ClassName;
            }

            /// <summary>
            /// Gets the names of the fields that do not hold a date or time.
            /// </summary>
            /// <returns>List of strings representing the field names</returns>
            public System.Collections.Generic.List<string> GetNonDateTimeFieldNames()
            {
                // A new list is built on each call, so callers can change it without affecting
                // later calls. The names match the four string properties inherited from
                // LogActivity.
                var field_name_list = new System.Collections.Generic.List<string>()
                                             {
                                                 "ActivityKey",
                                                 "ActivityMessage",
                                                 "ActivityType",
                                                 "ClassName"
                                             };

                return field_name_list;
            }
        }

        #endregion Classes
    }
}
