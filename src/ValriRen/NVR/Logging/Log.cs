/*
 * Buffers log records from the whole process in one static queue and writes them out in batches
 * from a timer. The WriteToLog overloads enqueue records, most of them only when that record type
 * is enabled. Every 100 ms the timer callback copies the queue and the writer list under a single
 * lock, then passes the batch to each enabled writer outside the lock. Every five minutes it also
 * asks each writer to delete logs older than two retention spans. Table and Application records
 * are enabled at start, and the enable calls never switch them off.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ValriRen.Utilities.File;
using ValriRen.Utilities.Logging;
using ValriRen.Utilities;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Logging
{
    public class Log
    {
        /// <summary>
        /// Activity key used when a caller passes none.
        /// </summary>
        private const string KEY_ACTIVITY_GENERAL = "General";
        /// <summary>
        /// Keyed by LogActivityType name; the static constructor fills in every type.
        /// </summary>
        private static ConcurrentDictionary<string, bool> _EnableLogging = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Keyed by writer name; the timer skips any writer that is absent here or set to false.
        /// </summary>
        private static ConcurrentDictionary<string, bool> _enable_writers = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Guarded by _activity_save_sync; the timer works on a copy.
        /// </summary>
        private static List<ILogWriter> _writers = new List<ILogWriter>();

        private static object _sync_logenable = new object();
        /// <summary>
        /// Pending records, guarded by _activity_save_sync.
        /// </summary>
        private static Queue<LoggingBase.LogActivity> _activity_to_save = new Queue<LoggingBase.LogActivity>();

        private static Timer _t_activity_save;
        /// <summary>
        /// 0 or 1, changed through Interlocked so a timer tick that arrives while the previous one
        /// is still running returns at once instead of overlapping it.
        /// </summary>
        private static int _activity_isbusy = 0;
        private static object _activity_save_sync = new object();
        private static DateTime _activity_last_delete = DateTime.Now;
        private static DateTime _app_activity_last_delete = DateTime.Now;
        private static DateTime _activity_last_statedump = DateTime.Now;
        /// <summary>
        /// Milliseconds, used as both the timer's first delay and its period.
        /// </summary>
        private static int _activity_save_interval = 100;

        private static string _folder_debug_logs = string.Empty;
        private static string _folder_app_logs = string.Empty;

        /// <summary>
        /// Debug logs older than 15 minutes are deleted; application logs after 120 days.
        /// </summary>
        private static TimeSpan _activity_save_delete_timespan = new TimeSpan(0, 15, 0);
        private static TimeSpan _app_activity_save_delete_timespan = new TimeSpan(120, 0, 0, 0);
        private static TimeSpan _statedump_timespan = new TimeSpan(0, 0, 5, 0);

        public static ValriRen.NVR.Utilities.TableLog StaticTableLog = new ValriRen.NVR.Utilities.TableLog();
    
        /// <summary>
        /// Runs before first use of the class, so the timer is running before the first record is
        /// queued. Every type is switched off first, then Table and Application are switched on.
        /// </summary>
        static Log()
        {
            Constants constants = new Constants();

            _folder_debug_logs = constants.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER;
            _folder_app_logs = constants.APPLICATION.FOLDERS.APPLICATION_LOGS_FOLDER;

            _t_activity_save = new Timer(_t_file_save_cb);
            _t_activity_save.Change(_activity_save_interval, _activity_save_interval);

            foreach (string log_type in Enum.GetNames(typeof(LoggingBase.LogActivityType)))
            {
                _EnableLogging[log_type] = false;
            }

            _EnableLogging[LoggingBase.LogActivityType.Table.ToString()] = true;
            _EnableLogging[LoggingBase.LogActivityType.Application.ToString()] = true;
        }

        /// <summary>
        /// Copied under the lock so a concurrent SetOldestLogFileArchiveTime cannot be read
        /// half-written. Only days, hours, minutes and seconds are kept, so milliseconds are
        /// dropped.
        /// </summary>
        private static TimeSpan _GetFileActgivityDeleteTimeSpan()
        {
            TimeSpan timespan = new TimeSpan();

            lock (_activity_save_sync)
            {
                timespan = new TimeSpan(_activity_save_delete_timespan.Days, _activity_save_delete_timespan.Hours, _activity_save_delete_timespan.Minutes, _activity_save_delete_timespan.Seconds);
            }

            return timespan;
        }

        private static TimeSpan _GetApplicationFileActgivityDeleteTimeSpan()
        {
            TimeSpan timespan = new TimeSpan();


            lock (_activity_save_sync)
            {
                timespan = new TimeSpan(_app_activity_save_delete_timespan.Days, _app_activity_save_delete_timespan.Hours, _app_activity_save_delete_timespan.Minutes, _app_activity_save_delete_timespan.Seconds);
            }

            return timespan;
        }

        /// <summary>
        /// Timer callback. It takes a snapshot of the queue, writes it, and every five minutes runs
        /// the deletion of old logs.
        /// </summary>
        private static void _t_file_save_cb(object state)
        {
            string err_msg = string.Empty;

            if (Interlocked.CompareExchange(ref _activity_isbusy, 1, 0) == 0)
            {
                Queue<LoggingBase.LogActivity> to_commit = new Queue<LoggingBase.LogActivity>();
                List<ILogWriter> writers = new List<ILogWriter>();

			    lock (_activity_save_sync)
			    {
                    writers = new List<ILogWriter>(_writers);

                    // Once more than 5000 records are pending, the whole backlog is dropped
                    // unwritten, which bounds memory when writers lag or none is enabled.
                    if (_activity_to_save.Count > 5000)
                    {
                        _activity_to_save.Clear();
                    }

                    if (_activity_to_save.Count > 0)
				    {
					    // The queue is copied and emptied under the lock, so callers can keep
					    // enqueueing while the slow writes run outside it.
					    to_commit = new Queue<LoggingBase.LogActivity>(_activity_to_save);	

					    _activity_to_save.Clear();
				    }
			    }

                if (to_commit.Count > 0)
                {
                    foreach (ILogWriter writer in writers)
                    {
                        try
                        {
                            bool writer_enabled;
                            // The snapshot has already left the queue, so a disabled writer simply
                            // never receives these records.
                            if (!_enable_writers.TryGetValue(writer.GetName(), out writer_enabled) || !writer_enabled)
                            {
                                continue;
                            }

                            // Application records go to both folders: the whole batch to the debug
                            // folder and this subset also to the application folder.
                            Queue<LoggingBase.LogActivity> to_commit_app = new Queue<LoggingBase.LogActivity>(to_commit.Where(a => a.ActivityType == LoggingBase.LogActivityType.Application.ToString()));

                            writer.Write(_folder_debug_logs, to_commit);

                            if(to_commit_app.Count > 0)
                            {
                                writer.Write(_folder_app_logs, to_commit_app);
                            }
                        }
                        catch (Exception ex)
                        {
                            err_msg = ex.Message;

                            // The error is queued as an Error record, which is kept only if Error
                            // logging is enabled and is written on a later tick.
                            WriteToLog(writer.GetName(), LoggingBase.LogActivityType.Error, "Logging", err_msg);
                        }
                    }
                }

                // Math.Abs means the deletion also runs if the clock was set back by five minutes
                // or more.
                if (Math.Abs(DateTime.Now.Subtract(_activity_last_delete).TotalMinutes) >= 5)
                {
                    foreach (ILogWriter writer in writers)
                    {
            		    try
            		    {
                            TimeSpan timespan = _GetFileActgivityDeleteTimeSpan();

				            writer.Delete(_folder_debug_logs, timespan, out err_msg);
				
				            if (!string.IsNullOrEmpty(err_msg))
				            {
                                WriteToLog(writer.GetName(), LoggingBase.LogActivityType.Error, "Logging", err_msg);
				            }

                            timespan = _GetApplicationFileActgivityDeleteTimeSpan();

                            writer.Delete(_folder_app_logs, timespan, out err_msg);

                            if (!string.IsNullOrEmpty(err_msg))
                            {
                                WriteToLog(writer.GetName(), LoggingBase.LogActivityType.Error, "Logging", err_msg);
                            }
                        }
                		catch (Exception ex)
                		{
				
                		}
                    }

                    // Updated even when a writer's delete failed, so the next attempt waits
                    // another five minutes.
                    _activity_last_delete = DateTime.Now;
                }
 
                // Released last, so the next tick may start only after both writing and deletion
                // are done.
                Interlocked.Exchange(ref _activity_isbusy, 0);
            }

        }

    	public static void SetOldestLogFileArchiveTime(TimeSpan timespan)
    	{
			lock (_activity_save_sync)
			{
                _activity_save_delete_timespan = timespan;
			}
    	}

        public static void SetOldestApplicationLogFileArchiveTime(TimeSpan timespan)
        {
            lock (_activity_save_sync)
            {
                _app_activity_save_delete_timespan = timespan;
            }
        }
		
        /// <summary>
        /// Requests for Table or Application are ignored, so those two stay enabled.
        /// </summary>
        public static void EnableLog(LoggingBase.LogActivityType log_type, bool enable)
        {
            if (log_type != LoggingBase.LogActivityType.Table && log_type != LoggingBase.LogActivityType.Application)
            {
                _EnableLogging[log_type.ToString()] = enable;
            }
        }

        public static void EnableLog(bool enable)
        {
            foreach(string log_type in Enum.GetNames(typeof(LoggingBase.LogActivityType)))
            {
                if (log_type != LoggingBase.LogActivityType.Table.ToString() && log_type != LoggingBase.LogActivityType.Application.ToString())
                {
                    _EnableLogging[log_type] = enable;
                }
            }
        }

        /// <summary>
        /// Writers are unique by GetName; a second writer with the same name is not added, but its
        /// name is still enabled.
        /// </summary>
        public static void AddWriter(ILogWriter writer)
        {
            lock (_activity_save_sync)
            {
                if (_writers.Where(w => w.GetName() == writer.GetName()).Count() == 0)
                {
                    _writers.Add(writer);
                }
            }

           EnableWriter(writer.GetName(), true);
        }

        public static void EnableWriter(string name, bool enable)
        {
            lock (_activity_save_sync)
            {
               _enable_writers[name] = enable;
            }
        }

        public static bool IsEnabled(LoggingBase.LogActivityType log_type)
        {
            bool enabled = _IsEnabled(log_type);

            return enabled;
        }

        /// <summary>
        /// A type missing from the dictionary counts as disabled.
        /// </summary>
        private static bool _IsEnabled(LoggingBase.LogActivityType log_type)
        {
            bool enabled = false;

            if (_EnableLogging.ContainsKey(log_type.ToString()))
            {
                enabled = _EnableLogging[log_type.ToString()];
            }

            return enabled;
        }

        public static void WriteToApplicationLog(string classname, string category, string message)
        {
            WriteToLog(classname, LoggingBase.LogActivityType.Application, category, message);
        }

        public static void WriteToDebugLog(string classname, string category, string message)
        {
            WriteToLog(classname, LoggingBase.LogActivityType.DebugData, category, message);
        }

        public static void WriteToDebugErrorLog(string classname, string category, string message)
        {
            WriteToLog(classname, LoggingBase.LogActivityType.Error, category, message);
        }

        public static void _WriteToLog(string classname, LoggingBase.LogActivityType log_type, string message)
        {
            WriteToLog(classname, log_type, string.Empty, message);
        }

        /// <summary>
        /// Enqueues with no enabled check, and records the queue length under table "logging",
        /// entry "buffercount_activity".
        /// </summary>
        public static void WriteToLog(LoggingBase.LogActivity activity)
        {
            lock (_activity_save_sync)
            {
                _activity_to_save.Enqueue(activity);

                StaticTableLog.Add("logging", "buffercount_activity", _activity_to_save.Count());
            }
        }

        /// <summary>
        /// Filtered by the type's enable flag; an empty or null key becomes "General".
        /// </summary>
        public static void WriteToLog(string classname, LoggingBase.LogActivityType log_type, string activity_key, string message)
        {
            if (_IsEnabled(log_type))
            {
                if (string.IsNullOrEmpty(activity_key))
                {
                    activity_key = KEY_ACTIVITY_GENERAL;
                }

                LoggingBase.LogActivity activity = new LoggingBase.LogActivity(classname, DateTime.Now, log_type.ToString(), activity_key, message);

                lock (_activity_save_sync)
                {
                    _activity_to_save.Enqueue(activity);
                }
            }
        }

        /// <summary>
        /// Stores the value and the current queue length in the same table.
        /// </summary>
        public static void WriteToTableLog(string table_name, string entry, object data)
        {
            if (_IsEnabled(LoggingBase.LogActivityType.Table))
            {
                StaticTableLog.Add(table_name, entry, data);

                int count = 0;
                lock (_activity_save_sync)
                {
                    count = _activity_to_save.Count();
                }

                StaticTableLog.Add(table_name, "buffercount_logmessages", count);
            }
        }

        public static void ClearTableLog(string table_name)
        {
            if (_IsEnabled(LoggingBase.LogActivityType.Table))
            {
                StaticTableLog.Clear(table_name);
            }
        }

        /// <summary>
        /// Writes straight to AppCrash.txt in the system logs folder, without the queue or the
        /// timer. The folder is created first, and a failure to create it is ignored.
        /// </summary>
        public static void WriteToAppCrashLog(string title, string message)
        {
            Constants constants = new Constants();

            try
            {
                Directory.CreateDirectory(constants.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER);
            }
            catch (Exception ex)
            {

            }

            TextFileLogWriter writer = new TextFileLogWriter();
            writer.FileName = Path.Combine(constants.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER, "AppCrash.txt");

            writer.AddEntry(title, message);           
        }

    }
}
