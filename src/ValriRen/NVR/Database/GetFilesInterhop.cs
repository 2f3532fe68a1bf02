using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// Lists the files of one folder that match a mask, with their sizes, in one pass.
    /// </summary>
    public static class GetFilesInterhop
    {
        public class BasicFileInfo
        {
            public string Name { get; set; }
            public long Size { get; set; }
        }

        /// <summary>
        /// Bare names, not full paths. A missing or unreadable folder gives an empty list.
        /// </summary>
        public static List<BasicFileInfo> GetFiles(string folder, string mask)
        {
            List<BasicFileInfo> files = new List<BasicFileInfo>();
            try
            {
                foreach (FileInfo fi in new DirectoryInfo(folder).EnumerateFiles(mask))
                {
                    files.Add(new BasicFileInfo() { Name = fi.Name, Size = fi.Length });
                }
            }
            catch (Exception)
            {
            }
            return files;
        }
    }
}
