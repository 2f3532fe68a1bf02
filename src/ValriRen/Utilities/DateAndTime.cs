using System;

namespace ValriRen.Utilities
{
    /// <summary>
    /// Copies of a DateTime with the date or the time of day replaced.
    /// </summary>
    public static class DateAndTime
    {
        /// <summary>
        /// Keeps the time of day (and the month and day not given); throws when the day does not
        /// exist in that month.
        /// </summary>
        public static DateTime DateTimeDate(DateTime dt, int year)
        {
            return DateTimeDate(dt, year, dt.Month, dt.Day);
        }

        public static DateTime DateTimeDate(DateTime dt, int year, int month)
        {
            return DateTimeDate(dt, year, month, dt.Day);
        }

        public static DateTime DateTimeDate(DateTime dt, int year, int month, int day)
        {
            return new DateTime(year, month, day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond, dt.Kind);
        }

        /// <summary>
        /// Keeps the date; seconds and milliseconds not given are 0.
        /// </summary>
        public static DateTime DateTimeTime(DateTime dt, int hour, int minute)
        {
            return DateTimeTime(dt, hour, minute, 0, 0);
        }

        public static DateTime DateTimeTime(DateTime dt, int hour, int minute, int second)
        {
            return DateTimeTime(dt, hour, minute, second, 0);
        }

        public static DateTime DateTimeTime(DateTime dt, int hour, int minute, int second, int millisecond)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, second, millisecond, dt.Kind);
        }
    }
}
