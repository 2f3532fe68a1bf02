/*
 * Runs the Windows systeminfo command, captures its text output, and copies selected "Header:
 * value" lines from it into a SystemInfo container, plus a summary string for each drive.
 * GetSystemInfo drives the flow: it starts the process, reads all standard output, splits it into
 * lines, then calls _ParseLine once per field and _GetDriveInfo for the drives. SystemInfo stores
 * every value as a string in one dictionary keyed by property name. The drive list is joined into
 * a single "; "-separated entry on write and split back into a list on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using ValriRen.Utilities.StringManipulation;

namespace ValriRen.Utilities.SystemTools
{
    public class SystemInformation
    {
        /// <summary>
        /// Returns false with system_info left null only when output is empty, which happens when
        /// Start reports that no process was started.
        /// </summary>
        public bool GetSystemInfo(out SystemInfo system_info)
        {
            system_info = null;

            Process processSystemInfo = new Process();

            processSystemInfo.StartInfo.FileName = @"systeminfo.exe";
            processSystemInfo.EnableRaisingEvents = false;
            // Redirecting standard output requires UseShellExecute to be false.
            processSystemInfo.StartInfo.UseShellExecute = false;

            processSystemInfo.StartInfo.CreateNoWindow = true;
            processSystemInfo.StartInfo.RedirectStandardOutput = true;

            bool processProgramStart = processSystemInfo.Start();

            string output = string.Empty;
            if (processProgramStart)
            {
                var reader = processSystemInfo.StandardOutput;
                // Appending "\r\n" makes output non-empty whenever the process started, so a
                // started process that prints nothing still returns true, with every text field
                // empty.
                output = reader.ReadToEnd() + "\r\n";
                reader.Close();
            }

            if (!string.IsNullOrEmpty(output))
            {
                system_info = new SystemInfo();

                // Blank lines are dropped; any header missing from the output leaves its field as
                // an empty string.
                string[] lines = output.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                system_info.AvailableMemory = _ParseLine("Available Physical Memory", lines);
                system_info.BIOSVersion = _ParseLine("BIOS Version", lines);
                system_info.BootDate = _ParseLine("System Boot Time", lines);
                system_info.InstallDate = _ParseLine("Original Install Date", lines);
                system_info.OSName = _ParseLine("OS Name", lines);
                system_info.OSVersion = _ParseLine("OS Version", lines);
                system_info.PCName = _ParseLine("Host Name", lines);
                system_info.SystemManufacturer = _ParseLine("System Manufacturer", lines);
                system_info.SystemModel = _ParseLine("System Model", lines);
                system_info.SystemType = _ParseLine("System Type", lines);
                system_info.TimeZone = _ParseLine("Time Zone", lines);
                system_info.TotalMemory = _ParseLine("Total Physical Memory", lines);

                // Drive data comes from DriveInfo, not from the systeminfo text.
                system_info.Drives = _GetDriveInfo();
            }

            return !string.IsNullOrEmpty(output);
        }

        #region helper methods
        private List<string> _GetDriveInfo()
        {
            List<string> driveinfo = new List<string>();
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                // A drive that is not ready throws when its label or sizes are read; the catch
                // skips that drive so the remaining drives are still listed.
                try
                {
                    // Each entry is: name, the volume label or "[NO_NAME]" when it is blank, the
                    // drive type, then the sizes formatted by FileSizeToString.
                    driveinfo.Add(string.Format("{0}, {1}, {2}, Size:{3}, Free:{4}", d.Name, string.IsNullOrWhiteSpace(d.VolumeLabel) ? "[NO_NAME]" : d.VolumeLabel,
                                                                                d.DriveType, d.TotalSize.FileSizeToString(), d.AvailableFreeSpace.FileSizeToString()));
                }
                catch (Exception)
                {
                }
            }
            return driveinfo;
        }

        /// <summary>
        /// Matches lines by case-insensitive prefix and returns the trimmed text after the first
        /// colon, so "Time Zone:  (UTC+01:00) X" yields "(UTC+01:00) X". Only the first matching
        /// line is used. A matching line without a colon is returned whole, because IndexOf gives
        /// -1 and the substring starts at 0.
        /// </summary>
        private string _ParseLine(string header, string[] lines)
        {
            string ret = string.Empty;
            List<string> parsed = lines.Where(l => l.StartsWith(header, StringComparison.InvariantCultureIgnoreCase))
                                        .Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).ToList();
            if (parsed.Count > 0)
            {
                ret = parsed[0];
            }
            return ret;
        }
        #endregion

        #region SystemInfo container
        public class SystemInfo
        {
            /// <summary>
            /// Holds every property value under its property name, with the drive list as one
            /// joined string under _key_driveinfo.
            /// </summary>
            Dictionary<string, string> _dict = new Dictionary<string, string>();
            string _key_driveinfo = "DriveInfo";

            #region props
            public string OSName { get { return pget("OSName"); } set { pset("OSName", value); } }
            public string OSVersion { get { return pget("OSVersion"); } set { pset("OSVersion", value); } }
            public string PCName { get { return pget("PCName"); } set { pset("PCName", value); } }
            public string InstallDate { get { return pget("InstallDate"); } set { pset("InstallDate", value); } }
            public string BootDate { get { return pget("BootDate"); } set { pset("BootDate", value); } }
            public string SystemManufacturer { get { return pget("SystemManufacturer"); } set { pset("SystemManufacturer", value); } }
            public string SystemModel { get { return pget("SystemModel"); } set { pset("SystemModel", value); } }
            public string SystemType { get { return pget("SystemType"); } set { pset("SystemType", value); } }
            public string BIOSVersion { get { return pget("BIOSVersion"); } set { pset("BIOSVersion", value); } }
            public string TimeZone { get { return pget("TimeZone"); } set { pset("TimeZone", value); } }
            public string TotalMemory { get { return pget("TotalMemory"); } set { pset("TotalMemory", value); } }
            public string AvailableMemory { get { return pget("AvailableMemory"); } set { pset("AvailableMemory", value); } }

            public List<string> Drives { get { return getdriveinfo(); } set { setdriveinfo(value); } }
            #endregion

            #region methods
            private void pset(string name, string pval)
            {
                _dict[name] = pval;
            }

            /// <summary>
            /// A key that was never set reads back as an empty string instead of throwing.
            /// </summary>
            private string pget(string name)
            {
                string ret = string.Empty;
                if (_dict.ContainsKey(name))
                {
                    ret = _dict[name];
                }
                return ret;
            }

            /// <summary>
            /// Starts from an empty string and puts "; " between entries, so ["A", "B"] is stored
            /// as "A; B".
            /// </summary>
            private void setdriveinfo(List<string> drives)
            {
                _dict[_key_driveinfo] = string.Empty;
                foreach (string linfo in drives)
                {
                    if (!string.IsNullOrEmpty(_dict[_key_driveinfo]))
                    {
                        _dict[_key_driveinfo] += "; ";
                    }
                    _dict[_key_driveinfo] += linfo;
                }
            }

            /// <summary>
            /// Splits on ';' alone, so each entry after the first keeps the leading space from the
            /// separator. A new list is built on every read, so changing the returned list does not
            /// change the stored value.
            /// </summary>
            private List<string> getdriveinfo()
            {
                List<string> ret = new List<string>();
                if (_dict.ContainsKey(_key_driveinfo))
                {
                    ret = _dict[_key_driveinfo].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                return ret;
            }

            /// <summary>
            /// Returns the live dictionary, so edits made through it change what the properties
            /// return.
            /// </summary>
            public Dictionary<string, string> ToDictionary()
            {
                return _dict;
            }

            /// <summary>
            /// Produces one "Key : Value" line per stored entry, with all drives on a single line,
            /// or an empty string when nothing has been set.
            /// </summary>
            public override string ToString()
            {
                string ret = string.Empty;
                if (_dict.Count > 0)
                {
                    var datalist = _dict.Select(d => d.Key + " : " + d.Value).ToList();
                    ret = string.Join("\r\n", datalist);
                }
                return ret;
            }
            #endregion
        }
        #endregion
    }
}
