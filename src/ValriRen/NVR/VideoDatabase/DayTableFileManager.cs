/*
 * Keeps one index file per day in a root folder, named from a prefix, a numeric id and an
 * eight-digit date, and maps between those names and DayTable objects through an
 * IDayTableReadWrite. The constructor builds the name template and creates the folder. Loading,
 * saving and deleting then find files by id through a wildcard search. LoadDayTableCollection
 * scans every file, deletes small empty ones, renumbers clashing ids and merges files that share a
 * date. A nested legacy reader supplies daytables from an older single-file store, which
 * ConvertFromLegacy feeds into DayTableCache behind a progress dialog before RetireLegacy renames
 * the old file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ValriRen.NVR.Database;
using ValriRen.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
    public partial class DayTableFileManager : LoggingBase, IDaytableFilemanager
    {
        /// <summary>
        /// Does the actual reading, writing and deleting of daytable files, and owns the root
        /// folder name that every path here is built from.
        /// </summary>
        private IDayTableReadWrite _dt_readerwriter = null;
        private LegacyDayTableAccess _legacy_daytable_access = null;

        private string FILEFORMAT_DAYTABLE_PLACEHOLDER_ID = "#ID#";
        private string FILEFORMAT_DAYTABLE_PLACEHOLDER_DATE = "#DATE#";

        private string FILEFORMAT_DAYTABLE_EXTENSION = ".idx";
        private string FILEFORMAT_DAYTABLE_PREFIX = "Daytable";

        private string FILEFORMAT_DAYTABLE_DELIMITER = "_";

        /// <summary>
        /// The constructor fills this in as Daytable_#ID#_#DATE#.idx and the placeholders are
        /// replaced for each daytable. The id and date must not contain the delimiter, because the
        /// name parsers expect exactly three parts.
        /// </summary>
        private string FILEFORMAT_DAYTABLE = "";

        public DayTableFileManager(string folder) : base()
        {
            _dt_readerwriter = new DayTableReaderWriter();
            _dt_readerwriter.SetRootFolder(folder);

            _legacy_daytable_access = new LegacyDayTableAccess(folder);

            FILEFORMAT_DAYTABLE = FILEFORMAT_DAYTABLE_PREFIX + FILEFORMAT_DAYTABLE_DELIMITER + FILEFORMAT_DAYTABLE_PLACEHOLDER_ID + FILEFORMAT_DAYTABLE_DELIMITER + FILEFORMAT_DAYTABLE_PLACEHOLDER_DATE + FILEFORMAT_DAYTABLE_EXTENSION;

            // Any failure to create the folder is ignored, so later file operations run against
            // whatever folder exists.
            try
            {
                Directory.CreateDirectory(_dt_readerwriter.GetFolderName());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds an independent manager for the given folder; no state is shared with this
        /// instance.
        /// </summary>
        public IDaytableFilemanager CreateInstance(string folder)
        {
            IDaytableFilemanager instance = new DayTableFileManager(folder);
            return instance;
        }

        public bool LegacyExists()
        {
            bool result = _legacy_daytable_access.Exists();
            return result;
        }

        public bool ConvertFromLegacy(System.Windows.Window owner)
        {
            bool result = false;
            // The lambda reports progress text through async_cb and returns true if the legacy
            // store held at least one daytable. The method returns whatever ShowDialog yields.
            result = UI.ProgressUI.AsyncProgressDialog.ShowDialog(owner, (state, async_cb) => 
            {
                bool had_changes = false;
                async_cb("Loading legacy daytable index...");
                // Load must run before Daytables is read, because Load is what creates the list.
                _legacy_daytable_access.Load();

                DayTableCollection daytable_collection = new DayTableCollection();

                int i = 0;
                foreach (DayTable daytable in _legacy_daytable_access.Daytables)
                {
                    i++;
                    async_cb("Converting daytable "+i+" of "+_legacy_daytable_access.Daytables.Count+"\r\n"+daytable.ToString());
                    // Each legacy daytable is handed to DayTableCache with the flag true and
                    // recorded in a local collection keyed by DataID, so every legacy daytable
                    // needs a non-null DataID.
                    DayTableCache.SetDayTable(daytable, true);
                    daytable_collection.Add(daytable.DataID.Value, daytable);
                    had_changes = true;
                }
                return had_changes;
            }, null);
            return result;
        }

        /// <summary>
        /// Only renames the legacy file, so call it after ConvertFromLegacy has succeeded. If the
        /// rename worked, LegacyExists then reports false.
        /// </summary>
        public void RetireLegacy()
        {
            _legacy_daytable_access.Remove();
        }

        /// <summary>
        /// Rebuilds the collection from the files on disk and repairs the folder along the way.
        /// Empty files are deleted, a file whose id is already in the collection is moved to a free
        /// id, and a file sharing a date with an earlier file is merged into that file. Returns
        /// true when at least one date was added.
        /// </summary>
        public bool LoadDayTableCollection(out DayTableCollection daytable_collection)
        {
            bool result = false; 
            daytable_collection = new DayTableCollection();
            
            List<GetFilesInterhop.BasicFileInfo> daytable_filelist = GetAllDayTableFilesBasic();
            List<string> daytable_paths = daytable_filelist.Select(d => { return d.Name; }).ToList();
            foreach( var dt_file in daytable_filelist )
            {
                bool file_has_data_inside = true;
                DayTable daytable = null;
                // Only small files are opened to test DayHasData, and larger ones are assumed to
                // hold data. A small file that fails to load counts as empty and is deleted.
                if ( dt_file.Size <= 5000 ) //small file so we shall check if theres actual data inside
                {
                    daytable = _dt_readerwriter.LoadDayTable(dt_file.Name);
                    if(daytable != null)
                    {
                        file_has_data_inside = daytable.DayHasData();
                    }
                    else
                    {
                        file_has_data_inside = false;
                    }
                }
                if ( file_has_data_inside == false )
                {
                    //not daytable data inside, delete file
                    _dt_readerwriter.DeleteDayTable(dt_file.Name);
                }
                if(file_has_data_inside )
                {
                    DateTime? date = GetDateFromDayTableFile(dt_file.Name);
                    long? id = GetIDFromDayTableFile(dt_file.Name);
                    // An id already in the collection means two files claim it, so the file takes
                    // the lowest id from 1 to 60000 not used by any file in the folder. For
                    // example, with ids 1, 2 and 4 on disk the file becomes id 3.
                    if ( id.HasValue && date.HasValue && (daytable_collection.Exists(id.Value)) )
                    {
                        //getting a new empty filename for all of this daytable data that has been named the SAME as an existing_daytable, 
                        //so that the duplicate daytables under the SAME filename will get merged together
                        List<long> tmp_used_id_list = GetIDFromFilenames(GetAllDayTableFiles());
                        List<int> tmp_used_intid_list = tmp_used_id_list.ConvertAll(new Converter<long, int>(i => { return Convert.ToInt32(i); }));
                        long id_new = Enumerable.Range(1, 60000).Except(tmp_used_intid_list).First();
                        string full_filename_new = RenameFileID(id.Value, date.Value, id_new);
                        // An empty name means the move failed. Clearing id skips this file for the
                        // rest of the pass and leaves it on disk under its old name.
                        if (!string.IsNullOrEmpty(full_filename_new))
                        {
                            id = id_new;
                            dt_file.Name = full_filename_new;
                        }
                        else
                        {
                            id = null;
                        }
                    }
                    if (date.HasValue && id.HasValue)
                    {
                        // The first file seen for a date becomes that date's entry. The DayTable
                        // stored is a stub carrying only the date, not the file contents.
                        if (daytable_collection.Exists(date.Value) == false)
                        {
                            daytable = new DayTable();
                            daytable.Date = date;
                            daytable_collection.Add(id.Value, daytable);
                            result = true;
                        }
                        else
                        {
                            //this is daytable has to be merged with an existing daytable
                            long id_master = daytable_collection.GetDayTableID(date.Value)[0];
                            // The first id recorded for the date is the master, and the slave's
                            // entries are added into it and saved under the master's name. The
                            // slave file is deleted only when that save reports success, so a
                            // failed save keeps both files.
                            DayTable merged_daytable = MergeDayTables(id_master, id.Value);
                            if (merged_daytable != null)
                            {
                                merged_daytable.DataID = id_master;
                                if (_dt_readerwriter.SaveDayTable(CreateDayTableFilename(merged_daytable), merged_daytable))
                                {
                                    _dt_readerwriter.DeleteDayTable(dt_file.Name);
                                }
                            }
                        }
                    }
                }
                
            }
            return result;
        }

        /// <summary>
        /// Loads both files by id and adds the slave into the master. Returns the master unchanged
        /// if the slave cannot be loaded, and null if the master cannot.
        /// </summary>
        private DayTable MergeDayTables(long id_master, long id_slave)
        {
            DayTable result = _dt_readerwriter.LoadDayTable(GetDayTableFile(id_master));

            DayTable dt_slave = _dt_readerwriter.LoadDayTable(GetDayTableFile(id_slave));

            if( result != null && dt_slave != null )
            {
                result.Add(dt_slave);
            }
            return result;
        }

        /// <summary>
        /// Moves the file for (id, date) to the name for (new_id, date) in the same folder and
        /// returns the new relative name. Returns an empty string if the move or the following
        /// delete throws.
        /// </summary>
        private string RenameFileID(long id, DateTime date, long new_id)
        {
            DayTable tmp_daytable = new DayTable();
            tmp_daytable.DataID = id;
            tmp_daytable.Date = date;

            string old_filename = CreateDayTableFilename(tmp_daytable);

            tmp_daytable = new DayTable();
            tmp_daytable.DataID = new_id;
            tmp_daytable.Date = date;

            string new_filename = CreateDayTableFilename(tmp_daytable);

            try
            {
                File.Move(Path.Combine(_dt_readerwriter.GetFolderName(), old_filename), Path.Combine(_dt_readerwriter.GetFolderName(), new_filename));
                _dt_readerwriter.DeleteDayTable(old_filename);
            }
            catch(Exception)
            {
                new_filename = string.Empty;
            }
            return new_filename;
        }

        /// <summary>
        /// Collects the numeric second field of each underscore-separated name with at least three
        /// fields; for example, Daytable_12_x.idx yields 12. Names whose second field is not a
        /// number are skipped.
        /// </summary>
        private List<long> GetIDFromFilenames(string[] filenames)
        {
            List<long> list = new List<long>();
             foreach( var f in filenames)
            {
                string[] parts = f.Split(new char[]{'_'});
                if( parts.Length >= 3)
                {
                    long out_value;
                    if( long.TryParse(parts[1], out out_value))
                    {
                        list.Add(out_value);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Resolves the file through GetDayTableFile and returns true only when the reader returned
        /// a daytable. An unmatched id passes an empty path to the reader.
        /// </summary>
        public bool LoadDayTable(long id, out DayTable daytable)
        {
            daytable = null;
            bool result = false;
            if(result == false)
            {
                string full_filename = GetDayTableFile(id);
                daytable = _dt_readerwriter.LoadDayTable(full_filename);
                result = daytable != null;
            }
            return result;
        }

        /// <summary>
        /// Daytables lacking a DataID or a Date get no filename and are skipped. The reader's
        /// success flag is not reported back.
        /// </summary>
        public void SaveDayTable(List<DayTable> dt)
        {
            foreach( var daytable in dt)
            {
                string relative_file = CreateDayTableFilename(daytable);

                if ( string.IsNullOrEmpty(relative_file) == false)
                {
                    bool result = _dt_readerwriter.SaveDayTable(relative_file, daytable);
                }
            }
        }

        public void DeleteDayTable(long? id)
        {
            if (id.HasValue )
            {
                string full_filename = GetDayTableFile(id.Value);
                if (string.IsNullOrEmpty(full_filename) == false)
                {
                    _dt_readerwriter.DeleteDayTable(full_filename);
                }
            }
        }

        /// <summary>
        /// Only the file-name part of each path is parsed. Entries not in the three-part dated form
        /// are left out rather than failing the call.
        /// </summary>
        public List<DateTime> GetDayTableDates(string[] dtfiles)
        {
            List<DateTime> ret_list = new List<DateTime>();

            foreach (var dt in dtfiles)
            {
                DateTime? date = GetDateFromDayTableFile(Path.GetFileName(dt));
                if (date.HasValue)
                {
                    ret_list.Add(date.Value);
                }
            }

            return ret_list;
        }

        public List<GetFilesInterhop.BasicFileInfo> GetAllDayTableFilesBasic()
        {
            // The pattern Daytable_*.idx matches every id and date. The name parsers later drop
            // names that have extra underscores.
            List<GetFilesInterhop.BasicFileInfo> files = GetFilesInterhop.GetFiles(_dt_readerwriter.GetFolderName(), FILEFORMAT_DAYTABLE_PREFIX + "_*" + FILEFORMAT_DAYTABLE_EXTENSION);
            return files;
        }

        public string[] GetAllDayTableFiles()
        {
            List<GetFilesInterhop.BasicFileInfo> files = GetAllDayTableFilesBasic();
            string[] names = files.Select(f => { return f.Name;}).ToArray();
            return names;
        }

        /// <summary>
        /// Searches for Daytable_&lt;id&gt;_*.idx and returns the first path Directory.GetFiles
        /// gives back. Returns an empty string when nothing matches or the search throws, and
        /// callers treat empty as not found.
        /// </summary>
        public string GetDayTableFile(long id)
        {
            string result = string.Empty;

            try
            {
                string[] files = Directory.GetFiles(_dt_readerwriter.GetFolderName(), FILEFORMAT_DAYTABLE_PREFIX + FILEFORMAT_DAYTABLE_DELIMITER + id.ToString() + FILEFORMAT_DAYTABLE_DELIMITER + "*" + FILEFORMAT_DAYTABLE_EXTENSION);
                if (files.Length > 0)
                {
                    result = files[0];
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when the name does not split into exactly three parts or the middle part is
        /// not a number, since TryParse writes 0 on failure.
        /// </summary>
        private long GetIDFromDayTableFile(string filename)
        {
            long id = 0;
            string[] parts = filename.Split(new string[] { FILEFORMAT_DAYTABLE_DELIMITER }, StringSplitOptions.None);
            if (parts.Length == 3)
            {
                long.TryParse(parts[1], out id);
            }
            return id;
        }

        private DateTime? GetDateFromDayTableFile(string filename)
        {
            DateTime? dt = null;
            string[] parts = filename.Split(new string[] { FILEFORMAT_DAYTABLE_DELIMITER }, StringSplitOptions.None);
            if( parts.Length == 3)
            {
                // The third part still carries the extension, which is removed after lower-casing
                // so that .IDX is handled too. For example, Daytable_7_YYYYMMDD.idx leaves
                // YYYYMMDD for _ParseDate.
                dt = _ParseDate(parts[2].ToLower().Replace(FILEFORMAT_DAYTABLE_EXTENSION, string.Empty)); 
            }
            return dt;
        }

        private string CreateDayTableFilename(DayTable daytable)
        {
            string filename=string.Empty; 

            if ( daytable.DataID.HasValue && daytable.Date.HasValue )
            {
                // The date is written as the year, then month and day padded to two digits, so
                // month 3 becomes 03. With a four-digit year this gives the eight-character form
                // _ParseDate accepts.
                filename = FILEFORMAT_DAYTABLE.Replace(FILEFORMAT_DAYTABLE_PLACEHOLDER_ID, daytable.DataID.Value.ToString()).Replace(FILEFORMAT_DAYTABLE_PLACEHOLDER_DATE, daytable.Date.Value.Year.ToString() + daytable.Date.Value.Month.ToString().PadLeft(2, '0') + daytable.Date.Value.Day.ToString().PadLeft(2, '0'));
            }

            return filename;
        }

        private string CreateDayTableFilenameMask(long id)
        {
            string filename = string.Empty; ;
            filename = FILEFORMAT_DAYTABLE.Replace(FILEFORMAT_DAYTABLE_PLACEHOLDER_ID, id.ToString()).Replace(FILEFORMAT_DAYTABLE_PLACEHOLDER_DATE, string.Empty).Replace(FILEFORMAT_DAYTABLE_EXTENSION, "*.*");
            return filename;
        }

        /// <summary>
        /// Accepts only an eight-character yyyyMMdd string after trimming. Returns null if the
        /// length differs or any of the three fields is not numeric.
        /// </summary>
        private DateTime? _ParseDate(string date)
        {
            DateTime? dt = null;
            date = date.Trim();
            if (date.Length == 8)
            {
                string year = date.Substring(0, 4);
                string month = date.Substring(4, 2);
                string day = date.Substring(6, 2);
                int number_year = 0, number_month = 0, number_day = 0;
                if (int.TryParse(year, out number_year))
                {
                    if (int.TryParse(month, out number_month))
                    {
                        if (int.TryParse(day, out number_day))
                        {
                            dt = new DateTime(number_year, number_month, number_day);
                        }
                    }
                }
            }
            return dt;
        }

        public string GetDayTableFolder()
        {
            string folder = _dt_readerwriter.GetFolderName();
            return folder;
        }

    }
}
