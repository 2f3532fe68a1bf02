/*
 * Groups file names into a tree in which each folder level stands for one part of a date or time,
 * such as year, month, day, hour or minute. A folder keeps its own number and part, and hands both
 * down to each file added to it. When a file is added, its date part is set one step finer than
 * the folder's, and the digits in its name become its own number. FolderInfo.ToString shows a
 * folder as a year, month name, hour and so on. FileItem shows a file as a clock time only when
 * its part is Minute, using the folder's number as the hour.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.LogReader
{
    // Represents a folder //
    [Serializable]
    public class FolderInfo
    {
        public string Name { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Its meaning depends on DateTimePart. For Month it must be 1–12 and for Hour 0–23, or
        /// ToString throws when it builds a DateTime.
        /// </summary>
        public int DateTimeNumber { get; set; }  // value of time/date - example //

        public DatePart DateTimePart { get; set; } // corresponds with dateimenumber //


        /// <summary>
        /// GetFolders and GetFiles hand out these lists themselves, not copies, so callers can
        /// change a folder's contents directly.
        /// </summary>
        private List<FolderInfo> _folders = new List<FolderInfo>();

        private List<FileItem> _files = new List<FileItem>();


        public FolderInfo()
        {
            DateTimePart = DatePart.Unknown;
        }

        public void AddFolder(FolderInfo folder_info)
        {
            _folders.Add(folder_info);
        }

        public void AddFile(FileItem file)
        {
            // The file is parsed before it is stored, so it already carries its date part and
            // numbers once it is in the list.
            _ParseFileParts(file);

            _files.Add(file);
        }

        /// <summary>
        /// Worked example: a folder with part Hour and number 13 gets the file "05.log". The file
        /// receives FolderDateTimeNumber 13, part Minute and number 5, so FileItem.ToString gives
        /// "1:05 PM" in an English culture.
        /// </summary>
        private void _ParseFileParts(FileItem fileitem)
        {
            fileitem.FolderDateTimeNumber = DateTimeNumber;

            // Milliseconds and Unknown match no case, so the file keeps the part it already had,
            // which the constructor sets to Unknown.
            switch (DateTimePart)
            {
                case DatePart.Year:
                    fileitem.DateTimePartType = DatePart.Month;
                    break;
                case DatePart.Month:
                    fileitem.DateTimePartType = DatePart.Day;
                    break;
                case DatePart.Day:
                    fileitem.DateTimePartType = DatePart.Hour;
                    break;
                case DatePart.Hour:
                    fileitem.DateTimePartType = DatePart.Minute;
                    break;
                case DatePart.Minute:
                    fileitem.DateTimePartType = DatePart.Seconds;
                    break;
                case DatePart.Seconds:
                    fileitem.DateTimePartType = DatePart.Milliseconds;
                    break;
            }

            // Digits are taken from the whole name, extension included, and joined in order. A
            // name with no digits gives an empty string, and a run of digits larger than
            // int.MaxValue makes TryParse fail.
            char[] numbers_only = fileitem.Name.Where(c => char.IsDigit(c)).ToArray();
            string ni = new string(numbers_only);

            int ni_i = 0;

            bool good = int.TryParse(ni, out ni_i);

            if (good)
            {
                fileitem.DateTimeNumber = ni_i;
            }
            else
            {
                // A failed parse leaves DateTimeNumber at 0 and marks the file Unknown, so
                // FileItem.ToString falls back to the plain name.
                fileitem.DateTimePartType = DatePart.Unknown;
            }
        }

        public List<FolderInfo> GetFolders()
        {
            List<FolderInfo> folders = _folders;

            return folders;
        }

        public List<FileItem> GetFiles()
        {
            List<FileItem> files = _files;

            return files;
        }

        public override string ToString()
        {
            string result = Name;  // default to built in string; // file name //

            switch (DateTimePart)
            {
                case DatePart.Year:
                    result = DateTimeNumber.ToString(); // dynamically get the year //
                    break;
                case DatePart.Month:
                    // The fixed year and day only serve to build a valid date. For example, 3
                    // gives "March" in the current culture.
                    result = new DateTime(2014, DateTimeNumber, 1).ToString("MMMM"); // dynamically get the month //
                    break;
                case DatePart.Day:
                    result = DateTimeNumber.ToString(); // dynamically get the day //
                    break;
                case DatePart.Hour:
                    // Hour 13 formats as "1 PM" under "h tt".
                    result = new DateTime(2014, 1, 1, DateTimeNumber, 0, 0).ToString("h tt"); // dynamically get the hour //
                    break;
                case DatePart.Minute:
                    result = DateTimeNumber.ToString(); // dynamically get the minute //
                    break;
                case DatePart.Seconds:
                    result = DateTimeNumber.ToString(); // dynamically get the seconds //
                    break;
                case DatePart.Milliseconds:
                    result = DateTimeNumber.ToString(); // dynamically get the milliseconds //
                    break;

                case DatePart.Unknown:
                default:
                    break;
            }

            return result;
        }
    }




    // Represents a file //
    [Serializable]
    public class FileItem
    {
        public string FullPath { get; set; }

        public string Name { get; set; }

        public DatePart DateTimePartType { get; set; }

        public int DateTimeNumber { get; set; }

        public int FolderDateTimeNumber { get; set; }

        public FileItem()
        {
            DateTimePartType = DatePart.Unknown;
        }

        public override string ToString()
        {
            string result = ToString(string.Empty);

            return result;
        }

        /// <summary>
        /// Only files with part Minute are formatted. FolderDateTimeNumber is used as the hour
        /// (0–23) and DateTimeNumber as the minute (0–59); other values make the DateTime
        /// constructor throw. An empty or whitespace format falls back to "h:mm tt".
        /// </summary>
        public string ToString(string format = "")
        {
            string result = Name;

            if (DateTimePartType == DatePart.Minute)
            {
                DateTime rc = new DateTime(2014, 1, 1, FolderDateTimeNumber, DateTimeNumber, 0);
                result = rc.ToString(string.IsNullOrWhiteSpace(format) ? "h:mm tt" : format);
            }

            return result;
        }
    }
}
