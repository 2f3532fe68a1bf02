using System;

namespace ValriRen.Utilities.Logging
{
    /// <summary>
    /// Appends timestamped entries to a text file.
    /// </summary>
    public class TextFileLogWriter
    {
        static readonly object _sync = new object();

        public string FileName { get; set; } = string.Empty;

        /// <summary>
        /// Writes "yyyy/MM/dd HH:mm:ss.fff|title|message" as one line; false when the file can't be
        /// written.
        /// </summary>
        public bool AddEntry(string title, string message)
        {
            try
            {
                lock (_sync)
                {
                    System.IO.File.AppendAllText(FileName, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + "|" + title + "|" + message + Environment.NewLine);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
