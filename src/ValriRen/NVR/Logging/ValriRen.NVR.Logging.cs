/*
 * Writes queued log activity to a per-minute text file under a year\month\day\hour folder tree,
 * and prunes that tree by walking backward in time from a cutoff. Deletion rebuilds the same paths
 * from a DateTime, so the folder and minute-file naming in Write and _DeleteDateFolder must stay
 * identical. _DeleteOutsideTimeSpan repeatedly asks _DeleteDateFolder to remove one folder level
 * or one minute file, and uses the returned DeleteNotFoundResult to decide how far back to move
 * next. The file also holds a table-property lookup that falls back to a default, and a messaging
 * implementation whose members do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.Utilities.StringManipulation;
using System.IO;

namespace ValriRen.NVR.Logging
{
    public class LogFolderStructureWriter : ILogWriter
    {
        /// <summary>
        /// Drains the whole queue into one string before opening the file, so the queue is empty
        /// afterwards even if the write throws. The target path comes from the local clock at call
        /// time, not from the activities' own times.
        /// </summary>
        public void Write(string folder, Queue<LoggingBase.LogActivity> activity)
        {
            DateTime dt = System.DateTime.Now;
            // we create a folder structure like the following:
            // log path\y\m\d\h\Minute yy.txt
            // where y=year
            //       m=month
            //       d=day
            //       h=hour
            //       yy=minute
            string year = System.IO.Path.Combine(folder, dt.Year.ToString());
            string month = System.IO.Path.Combine(year, dt.Month.ToString());
            string day = System.IO.Path.Combine(month, dt.Day.ToString());
            string hour = System.IO.Path.Combine(day, dt.Hour.ToString());
            // CreateDirectory also builds any missing year, month and day levels, so only the
            // deepest path needs checking.
            if (!System.IO.Directory.Exists(hour))
                System.IO.Directory.CreateDirectory(hour);
            // PadLeft(2) pads with a space, not a zero: minute 5 gives "Minute  5.txt" and minute
            // 42 gives "Minute 42.txt". _DeleteDateFolder builds the same name, so both must
            // change together.
            string filename = System.IO.Path.Combine(hour, "Minute " + dt.Minute.ToString().PadLeft(2) + ".txt");
            string message = string.Empty;
            while (activity.Count > 0)
            {
                LoggingBase.LogActivity a = activity.Dequeue();
                message += a.ToString() + Environment.NewLine;
            }
            // FileMode.Append creates the file when it is absent, so every call within the same
            // minute adds to one file.
            using (FileStream fs = new FileStream(filename, FileMode.Append))
            {
                StreamWriter fw = new StreamWriter(fs);
                fw.Write(message);
                fw.Close();
            }
        }

        /// <summary>
        /// Tells the backward walk which path level was missing. MinuteDeleted is also what comes
        /// back when an empty folder was removed or a delete failed, because the default is left
        /// unchanged on those paths.
        /// </summary>
        private enum DeleteNotFoundResult
        {
            YearNotFound = 0,
            MonthNotFound,
            DayNotFound,
            HourNotFound,
            MinuteNotFound,
            MinuteDeleted
        }

        /// <summary>
        /// Walks a cursor back from now minus t, one _DeleteDateFolder call per step, until the
        /// cursor's year is 1980 or earlier. A missing level lets the cursor skip that whole unit,
        /// while a deletion moves it back one minute so the same branch is visited again. error is
        /// reassigned on every step, so the caller sees only the last step's outcome.
        /// </summary>
        private void _DeleteOutsideTimeSpan(string log_folder, TimeSpan t, out string error)
        {
            error = string.Empty;
            DateTime dt, dt_stop;
            dt = DateTime.Now;
            dt_stop = dt.Subtract(t);
            DeleteNotFoundResult r;
            do
            {
                r = _DeleteDateFolder(log_folder, dt_stop, out error);
                switch (r)
                {
                    case DeleteNotFoundResult.YearNotFound:
                        dt_stop = dt_stop.AddYears(-1);
                        // Example: with no folder for the cursor's year, the cursor becomes 23:59
                        // on 31 December of the year before.
                        dt_stop = new DateTime(dt_stop.Year, 12, 31, 23, 59, 0);
                        break;
                    case DeleteNotFoundResult.MonthNotFound:
                        dt_stop = dt_stop.AddMonths(-1);
                        // DaysInMonth supplies the last day, so a missing month moves the cursor
                        // to 23:59 on the final day of the previous month, 28 or 29 for February.
                        dt_stop = new DateTime(dt_stop.Year, dt_stop.Month, DateTime.DaysInMonth(dt_stop.Year, dt_stop.Month), 23, 59, 0);
                        break;
                    case DeleteNotFoundResult.DayNotFound:
                        dt_stop = dt_stop.AddDays(-1);
                        dt_stop = new DateTime(dt_stop.Year, dt_stop.Month, dt_stop.Day, 23, 59, 0);
                        break;
                    case DeleteNotFoundResult.HourNotFound:
                        dt_stop = dt_stop.AddHours(-1);
                        dt_stop = new DateTime(dt_stop.Year, dt_stop.Month, dt_stop.Day, dt_stop.Hour, 59, 0);
                        break;
                    case DeleteNotFoundResult.MinuteNotFound:
                        dt_stop = dt_stop.AddMinutes(-1);
                        break;
                    case DeleteNotFoundResult.MinuteDeleted:
                        dt_stop = dt_stop.AddMinutes(-1);
                        break;
                }
            } while (dt_stop.Year > 1980);
        }
        /// <summary>
        /// Descends the year, month, day and hour folders for delete_date and acts at the first
        /// level it can. A folder with no subfolders (at hour level, no files) is deleted;
        /// otherwise it goes one level deeper, and at the bottom it deletes the minute file. A
        /// missing folder or file returns the matching NotFound value.
        /// </summary>
        private DeleteNotFoundResult _DeleteDateFolder(string log_folder, DateTime delete_date, out string error)
        {
            error = string.Empty;
            DeleteNotFoundResult result = DeleteNotFoundResult.MinuteDeleted;
            string year = Path.Combine(log_folder, delete_date.Year.ToString());
            if (_DirectoryExists(year) == true)
            {
                // _DeleteFolder is non-recursive, so a folder holding files but no subfolders
                // makes the delete fail, and only error is set.
                if (Directory.GetDirectories(year).Length == 0)
                    _DeleteFolder(year, out error);
                else
                {
                    string month = Path.Combine(year, delete_date.Month.ToString());
                    if (_DirectoryExists(month) == true)
                    {
                        if (Directory.GetDirectories(month).Length == 0)
                            _DeleteFolder(month, out error);
                        else
                        {
                            string day = Path.Combine(month, delete_date.Day.ToString());
                            if (_DirectoryExists(day) == true)
                            {
                                if (Directory.GetDirectories(day).Length == 0)
                                    _DeleteFolder(day, out error);
                                else
                                {
                                    string hour = Path.Combine(day, delete_date.Hour.ToString());
                                    if (_DirectoryExists(hour) == true)
                                    {
                                        // The hour level checks files rather than subfolders,
                                        // because the minute logs are files inside it.
                                        if (Directory.GetFiles(hour).Length == 0)
                                            _DeleteFolder(hour, out error);
                                        else
                                        {
                                            // Must match the name built in Write, including the
                                            // space padding.
                                            string minute = Path.Combine(hour, "Minute " + delete_date.Minute.ToString().PadLeft(2) + ".txt");
                                            if (File.Exists(minute) == true)
                                            {
                                                // let's delete it
                                                try
                                                {
                                                    File.Delete(minute);
                                                }
                                                catch (Exception ex)
                                                {
                                                    error = "Failed Delete : " + minute + ", " + ex.Message;
                                                }
                                            }
                                            else
                                                result = DeleteNotFoundResult.MinuteNotFound;
                                        }
                                    }
                                    else
                                        result = DeleteNotFoundResult.HourNotFound;
                                }
                            }
                            else
                                result = DeleteNotFoundResult.DayNotFound;
                        }
                    }
                    else
                        result = DeleteNotFoundResult.MonthNotFound;
                }
            }
            else
                result = DeleteNotFoundResult.YearNotFound;

            return result;
        }
        /// <summary>
        /// Any exception from the delete becomes error text instead of propagating.
        /// </summary>
        static private void _DeleteFolder(string folder, out string error)
        {
            error = string.Empty;
            try
            {
                Directory.Delete(folder);
            }
            catch (Exception ex)
            {
                error = "Failed folder delete : " + folder + ", " + ex.Message;
            }
        }
        static private bool _DirectoryExists(string path)
        {
            bool result = false;
            result = Directory.Exists(path);
            return result;
        }
        public string GetName()
        {
            string result = "FileFolderLogWriterReader";
            return result;
        }
        /// <summary>
        /// Removes logs older than older_than, counted back from the current local time.
        /// </summary>
        public void Delete(string folder, TimeSpan older_than, out string error)
        {
            _DeleteOutsideTimeSpan(folder, older_than, out error);
        }
    }
    public class TableLogAccessDefault : ITableLogAccess
    {
        /// <summary>
        /// Returns default_value when the name is null or empty, or when the lookup fails. The name
        /// is lower-cased before the lookup.
        /// </summary>
        public T GetTableLogProperty<T>(string property_name, T default_value)
        {
            T value = default_value;
            if (string.IsNullOrEmpty(property_name) == false)
            {
                if (Log.StaticTableLog.GetFirst<T>(property_name.ToLower(), out value) == false)
                {
                    // Restores the default because the failed lookup assigned its out argument,
                    // overwriting value.
                    value = default_value;
                }
            }
            return value;
        }
    }
    /// <summary>
    /// Every member is empty, so all messages are discarded, and CancelRequest always returns
    /// false.
    /// </summary>
    public class LogMessagingShim : ILogMessaging
    {
        public void Message(string message)
        {
        }

        public bool CancelRequest()
        {
            bool result = false;
            return result;
        }

        public void Message(LoggingBase.LogActivityType activity_type, string section, string message)
        {
        }

        public void UIMessage(string message)
        {
        }

        public void UIMessage(int deviceid, string message)
        {
        }

        public void Message(LoggingBase.LogActivityType activity_type, string category, string section, string message)
        {
        }
    }
}
