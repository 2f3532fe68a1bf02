using System;
using System.Collections.Generic;

namespace ValriRen.Utilities
{
    public static class BasicINIFile
    {
        /// <summary>
        /// The key=value lines of an ini file (keys and values trimmed, ';' and '#' lines skipped);
        /// section is the first [section] name. A missing file gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> Read(string filename, out string section)
        {
            section = string.Empty;
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (System.IO.File.Exists(filename))
            {
                foreach (string raw in System.IO.File.ReadAllLines(filename))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        if (section.Length == 0)
                        {
                            section = line.Substring(1, line.Length - 2).Trim();
                        }
                    }
                    else if (line.Length > 0 && !line.StartsWith(";") && !line.StartsWith("#") && line.Contains("="))
                    {
                        int eq = line.IndexOf('=');
                        values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            return values;
        }
    }
}
