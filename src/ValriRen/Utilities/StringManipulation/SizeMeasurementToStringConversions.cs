/*
 * Formats durations and byte counts as short readable strings. SecondsToString shows a duration as
 * its largest whole unit, up to days, plus the remainder in the next smaller unit, and can use
 * unit names supplied by the caller. The FileSizeToString overloads convert their value to double
 * and share _FileSizeToString, which scales bytes from KB up to TB; FileSizeToStringKB always
 * reports kilobytes.
 */
using System;

namespace ValriRen.Utilities.StringManipulation
{
    using Math = System.Math;

    public static class SizeMeasurementToStringConversions
    {
        #region Seconds 2 String

        public static string SecondsToString(int seconds)
        {
            return SecondsToString(seconds, null);
        }

        /// <summary>
        /// descriptors must hold exactly four names, smallest unit first, or the English defaults
        /// are used. Values under 60, including negatives, are shown as is. Otherwise only two
        /// units appear and smaller ones are dropped: 3725 gives 62 r5, then 1 r2, so "1 Hours and
        /// 2 Minutes"; 90000 gives 1500, then 25, then 1 r1, so "1 Days and 1 Hours".
        /// </summary>
        public static string SecondsToString(int seconds, string[] descriptors)
        {
            string result;
            if (descriptors != null)
            {
                if (descriptors.Length != 4)
                {
                    descriptors = null;
                }
            }

            if (descriptors == null)
            {
                descriptors = new string[4];

                descriptors[0] = "Seconds";
                descriptors[1] = "Minutes";
                descriptors[2] = "Hours";
                descriptors[3] = "Days";
            }

            if (seconds < 60)
            {
                result = string.Format("{0} {1}", seconds, descriptors[0]);
            }
            else
            {
                int rem = 0;
                int minutes = seconds;
                string placeholder1 = descriptors[1];
                string placeholder2 = descriptors[0];

                minutes = Math.DivRem(minutes, 60, out rem);

                if (minutes >= 60)
                {
                    minutes = Math.DivRem(minutes, 60, out rem);
                    placeholder1 = descriptors[2];
                    placeholder2 = descriptors[1];

                    if (minutes >= 24)
                    {
                        minutes = Math.DivRem(minutes, 24, out rem);
                        placeholder1 = descriptors[3];
                        placeholder2 = descriptors[2];
                    }
                }

                result = string.Format("{0} {1} and {2} {3}", minutes, placeholder1, rem, placeholder2);
            }

            return result;
        }

        #endregion Seconds 2 String

        #region FileSize 2 String

        public static string FileSizeToStringKB(long fileSize)
        {
            // Rounds up to whole kilobytes with group separators: 1 byte gives "1 KB", and 1536
            // gives "2 KB".
            string result = string.Format("{0:n0} KB", Math.Ceiling(fileSize / 1024d));

            return result;
        }

        /// <summary>
        /// Below 1024 the byte count is printed as is. Above that it divides by 1024 and moves to
        /// the next unit whenever the value reaches 1000, flooring before each further division. It
        /// then truncates to two, one or no decimals for values under 10, under 100 or larger.
        /// Example: 1536 gives "1.50 KB"; 1,024,000 gives 1000 KB, then 0.9765625, shown as "0.97
        /// MB".
        /// </summary>
        private static string _FileSizeToString(double fileSize)
        {
            string result;

            if (fileSize < 1024)
            {
                result = string.Format("{0} bytes", fileSize);
            }
            else
            {
                double len = fileSize;
                string unit = "KB";

                len = len / 1024;

                if (len >= 1000)
                {
                    len = Math.Floor(len);
                    len = len / 1024;
                    unit = "MB";
                }

                if (len >= 1000)
                {
                    len = Math.Floor(len);
                    len = len / 1024;
                    unit = "GB";
                }

                if (len >= 1000)
                {
                    len = Math.Floor(len);
                    len = len / 1024;
                    unit = "TB";
                }

                if (len < 10)
                {
                    len = Math.Floor(len * 100) / 100;
                    result = string.Format("{0:f2} {1}", len, unit);
                }
                else if (len < 100)
                {
                    len = Math.Floor(len * 10) / 10;
                    result = string.Format("{0:f1} {1}", len, unit);
                }
                else
                {
                    len = Math.Floor(len * 1) / 1;
                    result = string.Format("{0:f0} {1}", len, unit);
                }
            }
            return result;
        }

        /// <summary>
        /// Extension form for long values, so a size can be formatted as length.FileSizeToString().
        /// </summary>
        public static string FileSizeToString(this long fileSize)
        {
            string result = _FileSizeToString(fileSize);

            return result;
        }

        public static string FileSizeToString(float fileSize)
        {
            string result = _FileSizeToString(fileSize);

            return result;
        }

        public static string FileSizeToString(double fileSize)
        {
            string result = _FileSizeToString(fileSize);

            return result;
        }

        public static string FileSizeToString(int fileSize)
        {
            string result = _FileSizeToString(fileSize);

            return result;
        }

        #endregion FileSize 2 String
    }
}
