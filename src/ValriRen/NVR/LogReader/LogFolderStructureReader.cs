/*
 * Builds a tree of FolderInfo nodes from year-numbered log folders and parses the pipe-delimited
 * log files in them into LogActivity records. A root path is probed for year subfolders. Each one
 * is walked recursively into FolderInfo and FileItem nodes, and each node gets a DatePart inferred
 * from how many numeric segments its full path contains. The debug and application variants wrap
 * that tree under one titled node. Chosen FileItem entries are then read line by line, and an
 * unreadable or empty file is reported as a synthetic error entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace ValriRen.NVR.LogReader
{
    public class LogFolderStructureReader : ILogFolderStructureReader
    {
        /// <summary>
        /// Counts every all-numeric segment in the path, including any in the root part, and maps
        /// that count to a DatePart. d receives the deepest numeric segment, because the scan runs
        /// from the end and keeps only its first hit; with no numeric segment d stays -1.
        /// </summary>
        private DatePart _TryParsePath(string path , out int d )
        {
            DatePart dp = DatePart.Unknown;

            d = -1;

            string[] ps = path.Split('\\', '/');
            int c = 0;

            for( int i = ps.Length - 1; i >= 0; --i )
            {
                int v = 0;
                if( int.TryParse( ps[i], out v ) )
                {
                    c++;

                    if( d == -1 )
                    {
                        d = v;
                    }
                }
            }

            // Only counts 1 to 4 give a DatePart; 0 or more than 4 stay Unknown. For Logs\x\12\3
            // the count is 2, so the result is Month, and d is 3.
            if( c == 4 ) { dp = DatePart.Hour; }
            if( c == 3 ) { dp = DatePart.Day; }
            if( c == 2 ) { dp = DatePart.Month; }
            if( c == 1 ) { dp = DatePart.Year; }

            return dp;
        }

        /// <summary>
        /// Probes root_path for subfolders named 2000 through 2049 and returns the existing ones in
        /// ascending year order. Folders with other names are ignored, and an exception while
        /// probing one year just skips that year.
        /// </summary>
        public List<string> GetYearSubFolders( string root_path)
        {
            List<string> subfolder_list = new List<string>();

            for (int i = 2000; i < 2050; ++i)
            {
                string path = Path.Combine( root_path, i.ToString());
                try
                {
                    if( Directory.Exists( path ) == true )
                    {
                        subfolder_list.Add(path);
                    }
                }
                catch( Exception ) { }
            }

            return subfolder_list;
        }

        /// <summary>
        /// Same pipeline as the application variant but rooted at the system logs folder from
        /// Constants. It returns a one-element list holding the titled branch.
        /// </summary>
        public List<FolderInfo> GetDebugLogFolderInfo()
        {
            string title = "Debug Logs";
            Constants c = new Constants();

            List<string> fls = GetYearSubFolders(c.APPLICATION.FOLDERS.SYSTEM_LOGS_FOLDER);

            List<FolderInfo> folder_nodes = GetFolderNode(fls);

            List<FolderInfo> lst = _CreateTitleBranch(title, folder_nodes);

            return lst;
        }

        public List<FolderInfo> GetApplicationLogFolderInfo()
        {
            string title = "Application Logs";
            Constants c = new Constants();

            List<string> fls = GetYearSubFolders(c.APPLICATION.FOLDERS.APPLICATION_LOGS_FOLDER);

            List<FolderInfo> folder_nodes = GetFolderNode(fls);

            List<FolderInfo> lst = _CreateTitleBranch(title, folder_nodes);

            return lst;
        }

        /// <summary>
        /// Puts all nodes under a single parent so callers get one root entry. No Path is set on
        /// the parent, its DatePart is Unknown, and it is returned even when folder_nodes is empty.
        /// </summary>
        private List<FolderInfo> _CreateTitleBranch( string title , List<FolderInfo> folder_nodes )
        {
            List<FolderInfo> lst = new List<FolderInfo>();

            FolderInfo fi = new FolderInfo();
            fi.Name = title;
            fi.DateTimePart = DatePart.Unknown;

            lst.Add(fi);

            foreach( var fn in folder_nodes )
            {
                fi.AddFolder(fn);
            }

            return lst;
        }

        /// <summary>
        /// Same walk as the titled variants but without the wrapper, so it yields one node per
        /// existing year folder.
        /// </summary>
        public List<FolderInfo> GetFolderRootNode( string root_path )
        {
            List<string> subfolder_paths = GetYearSubFolders(root_path);
            List<FolderInfo> folder_nodes = GetFolderNode(subfolder_paths);

            return folder_nodes;
        }

        public FolderInfo GetFolderNode( string path)
        {
            FolderInfo fi = GetFolderNode(new DirectoryInfo(path));
            return fi;
        }

        public List<FolderInfo> GetFolderNode(List<string> paths )
        {
            List<FolderInfo> lst = new List<FolderInfo>();
            foreach( string p in paths )
            {
                lst.Add(GetFolderNode(new DirectoryInfo(p)));
            }

            return lst;
        }

        /// <summary>
        /// Recursively mirrors the directory, adding child folders first and then files, with each
        /// file as a FileItem carrying its name and full path. Exceptions from GetDirectories or
        /// GetFiles are not caught here, so one such failure ends the whole walk.
        /// </summary>
        public FolderInfo GetFolderNode(DirectoryInfo directory)
        {
            FolderInfo fi = new FolderInfo();
            fi.Name = directory.Name;
            fi.Path = directory.FullName;

            int df;
            fi.DateTimePart = this._TryParsePath(fi.Path, out df);
            fi.DateTimeNumber = df;

            foreach (var subdir in directory.GetDirectories())
            {
                fi.AddFolder(GetFolderNode(subdir));
            }

            foreach (var file in directory.GetFiles())
            {
                FileItem fli = new FileItem();
                fli.FullPath = file.FullName;
                fli.Name = file.Name;
                fi.AddFile(fli);
            }

            return fi;
        }

        /// <summary>
        /// Turns each non-blank line with at least five '|'-separated fields into a LogActivity.
        /// The split limit of 5 keeps any further pipes inside the last field, so a|b|c|d|e|f gives
        /// e|f as the fifth field. Lines with fewer fields are skipped. Field 1 goes through
        /// DateTime.Parse, so an unparseable value there throws out of this method.
        /// </summary>
        public List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename)
        {
            List<LoggingBase.LogActivity> lal = new List<LoggingBase.LogActivity>();

            string errmsg = string.Empty;

            string[] lines = new string[0];
            // A read failure is kept in errmsg rather than thrown, which leaves lines empty so the
            // fallback below reports it.
            try
            {
                lines = File.ReadAllLines(full_filename);
            } catch( Exception exe )
            {
                errmsg = exe.Message;
            }

            for( int i = 0; i < lines.Length; ++i )
            {
                if( string.IsNullOrWhiteSpace( lines[i] ) == false )
                {
                    string[] cols = lines[i].Split(new[] { '|' }, 5);
                    if( cols.Length >= 5 )
                    {
                        // Fields go to the constructor out of file order: field 2 first, then the
                        // parsed field 1, then fields 0, 3 and 4.
                        LoggingBase.LogActivity la = new LoggingBase.LogActivity(cols[2], DateTime.Parse(cols[1]), cols[0], cols[3], cols[4]);

                        lal.Add(la);
                    }
                } 
            }

            // Runs both when reading failed and when the file exists but has no lines, in which
            // case errmsg is empty. A file of only blank lines still has lines, so it yields an
            // empty list instead.
            if( lines.Length == 0 )
            {
                LoggingBase.LogActivity la = new LoggingBase.LogActivity("LogFolderReader", DateTime.Now, "Error", "LogViewer", "Failed to read log file for this minute : " + Path.GetFileName(full_filename) + ", Error : " + errmsg);
                lal.Add(la);

            }

            return lal;
        }

        /// <summary>
        /// Concatenates each file's entries in list order. Every unreadable file adds its own error
        /// entry, so one bad file does not stop the rest.
        /// </summary>
        public List<LoggingBase.LogActivity> ReadParseLogFile(List<FileItem> file_items)
        {
            List<LoggingBase.LogActivity> lal = new List<LoggingBase.LogActivity>();

            foreach (FileItem file_item in file_items)
            {
                lal.AddRange(ReadParseLogFile(file_item.FullPath));
            }

            return lal;
        }
    }
}
