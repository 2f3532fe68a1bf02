/*
 * Builds and parses fixed-width data file names that carry a record ID, start and end times,
 * camera number, file type, codec, resolution and frame count. It also searches a data folder for
 * such names with wildcard masks. CreateDatafilename clamps each value to its field width and puts
 * the 58-character payload in place of the '*' in the configured name mask. The parsers read the
 * same fields back from fixed offsets that start at character 2 of the bare name. The search
 * methods build '?'-masks that pin one field (the ID, the type digit or the start day) and then
 * parse what the file listing returns. Legacy names are recognised by the length of the next name
 * the file-system layer would generate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ValriRen.NVR.Database.LowLevel;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database
{
    public class V2DataFileFormat
    {
        /// <summary>
        /// Always 15 characters (yy MM dd HH mm ss fff); the parsers' Substring(…, 15) calls rely
        /// on that width.
        /// </summary>
        private string DATE_FORMAT = "yyMMddHHmmssfff";

        /// <summary>
        /// Field order and widths are ID 10, start 15, end 15, camera 3, type 1, codec 1,
        /// resolution 8 and frames 5, for 58 characters in total. Each value is clamped so it
        /// cannot widen its field. E.g. ID 42, camera 7, type 1, codec 2, 640x480 and 100 frames
        /// give "0000000042" + start + end + "007" + "1" + "2" + "06400480" + "00100".
        /// </summary>
        public string CreateDatafilename(DatafileInfo dfi)
        {
            Size resolution = General.ParseResolution(dfi.FrameSize, "0000x0000");
            
            // Width and height each get four digits, so anything above 9999 is capped before
            // padding.
            if (resolution.Width > 9999)
            {
                resolution.Width = 9999;
            }
            if (resolution.Height > 9999)
            {
                resolution.Height = 9999;
            }

            // Convert.ToInt32 rounds the double-valued Size dimensions; 640x480 becomes "0640" +
            // "0480".
            string resolution_str= Convert.ToInt32(resolution.Width).ToString().PadLeft(4, '0') + Convert.ToInt32(resolution.Height).ToString().PadLeft(4, '0');

            int cam_number = dfi.CameraNumber;
            // A negative number would add a '-' and overflow the three-digit field, so it is
            // mapped to 999 like a too-large one.
            if (cam_number > 999 || cam_number < 0)
            {
                cam_number = 999;
            }
            byte codec_number = dfi.Codec;
            // Codec and type are single digits, and a byte is never negative, so only the upper
            // bound needs a check.
            if (codec_number > 9)
            {
                codec_number = 9;
            }
            byte type = (byte)dfi.FileType;
            if (type > 9)
            {
                type = 9;
            }
            int totalframes = dfi.TotalFrames;
            // The frame count follows the same clamp-to-field-width rule, up to five digits.
            if (totalframes > 99999)
            {
                totalframes = 99999;
            }
            // Only the '*' in the configured mask is replaced, so any prefix and extension come
            // from the mask. The parsers assume the payload starts at character 2 of the name
            // without extension.
            string df_filename = new Constants().DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", dfi.DBRecordID.ToString().PadLeft(10, '0') + dfi.StartTime.ToString(DATE_FORMAT) + dfi.EndTime.ToString(DATE_FORMAT) + cam_number.ToString().PadLeft(3, '0') + type.ToString() + codec_number.ToString() + resolution_str + totalframes.ToString().PadLeft(5, '0'));
            return df_filename;
        }

        /// <summary>
        /// Fills dfi field by field in layout order and stops at the first field that fails to
        /// parse. Earlier fields stay set and the method returns false. With daytable_info_only, a
        /// valid ID, start, end and camera number are enough for success, and the remaining fields
        /// are not read. Datafilename keeps the name exactly as passed, path and extension
        /// included.
        /// </summary>
        public bool ParseDataFilename(string filename, out DatafileInfo dfi, bool daytable_info_only = false)
        {
            dfi = new DatafileInfo();
            bool success = false;
            dfi.Datafilename = filename;

            // The offsets below are measured on the bare name, so a directory part or an extension
            // cannot shift them.
            filename = Path.GetFileNameWithoutExtension(filename);

            string id = string.Empty;
            string ds = string.Empty;
            string de = string.Empty;
            string cam = string.Empty;
            string type = string.Empty;
            string codec = string.Empty;
            string res = string.Empty;
            string fr = string.Empty;
            // Needs the 2 leading characters plus the 58-character payload; a shorter name returns
            // false with only Datafilename set.
            if (filename.Length >= 2 + 58)
            {
                // Offsets match CreateDatafilename: ID 2–11, start 12–26, end 27–41, camera 42–44,
                // type 45, codec 46, resolution 47–54 and frames 55–59.
                id = filename.Substring(2, 10);
                ds = filename.Substring(12, 15);
                de = filename.Substring(27, 15);
                cam = filename.Substring(42, 3);
                type = filename.Substring(45, 1);
                codec = filename.Substring(46, 1);
                res = filename.Substring(47, 8);
                fr = filename.Substring(55, 5);
                int value = 0;
                if (int.TryParse(id, out value))
                {
                    dfi.DBRecordID = value;
                    
                    DateTime d;
                    // A CultureInfo created with new is writable, so setting TwoDigitYearMax here
                    // affects only this parse. It makes every "yy" read as 20yy.
                    CultureInfo provider = new CultureInfo("en-US");
                    provider.Calendar.TwoDigitYearMax = 2099;
                    if (DateTime.TryParseExact(ds, DATE_FORMAT, provider, DateTimeStyles.None, out d))
                    {
                        dfi.StartTime = d;
                        if (DateTime.TryParseExact(de, DATE_FORMAT, provider, DateTimeStyles.None, out d))
                        {
                            dfi.EndTime = d;
                            if (int.TryParse(cam, out value))
                            {
                                dfi.CameraNumber = value;
                                if (daytable_info_only)
                                {
                                    success = true;
                                }
                                else
                                {
                                    // The digit reads back as the type it was written from.
                                    dfi.FileType = (DatafileTypes)(type[0] - '0');
                                    byte b = 0;
                                    if (byte.TryParse(codec, out b))
                                    {
                                        dfi.Codec = b;
                                        if (int.TryParse(res, out value))
                                        {
                                            // The whole eight-digit field is read as one number
                                            // (e.g. "06400480" gives 6400480) and looked up first.
                                            // FrameSize is then replaced below once the frame
                                            // count also parses.
                                            dfi.FrameSize = General.GetSupportedResolution(value);

                                            if (int.TryParse(fr, out value))
                                            {
                                                dfi.TotalFrames = value;

                                                //Original w=xxxx h=xxxx
                                                string w = res.Substring(0, 4).TrimStart(new char[] { '0' });
                                                // Leading zeros are stripped from each four-digit
                                                // half, so "0640" and "0480" give "640x480"; a half
                                                // of "0000" becomes empty text.
                                                string h = res.Substring(4, 4).TrimStart(new char[] { '0' });
                                                dfi.FrameSize = w + "x" + h;

                                                success = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return (success);
        }

        /// <summary>
        /// Exposes the 15-character timestamp format used inside the names.
        /// </summary>
        public string DataFileDateFormat()
        {
            string date_format = DATE_FORMAT;
            return (date_format);
        }

        /// <summary>
        /// Returns the ID at offset 2, so "0000000042" gives 42. It returns -1 when the bare name
        /// is shorter than 49 characters or the field is not a number.
        /// </summary>
        public int ParseID(string filename)
        {
            filename = Path.GetFileNameWithoutExtension(filename);
            int index = -1;
            if (filename.Length >= 49)
            {
                string id;
                id = filename.Substring(2, 10);
                if (!int.TryParse(id, out index))
                {
                    index = -1;
                }
            }
            return (index);
        }

        /// <summary>
        /// Returns (ID, start time), or (-1, default DateTime) when the name is too short or the ID
        /// does not parse. A valid ID with an unparseable start time also yields -1.
        /// </summary>
        public KeyValuePair<int, DateTime> ParseIDStartDate(string filename)
        {
            KeyValuePair<int, DateTime> kp = new KeyValuePair<int, DateTime>(-1, new DateTime());
            filename = Path.GetFileNameWithoutExtension(filename);
            int index = -1;
            if (filename.Length >= 49)
            {
                //Datf ID
                string id = filename.Substring(2, 10);
                if (!int.TryParse(id, out index))
                {
                    index = -1;
                }

                if (index != -1)
                {
                    string ds = filename.Substring(12, 15);
                    DateTime d;
                    CultureInfo provider = new CultureInfo("en-US");
                    provider.Calendar.TwoDigitYearMax = 2099;
                    if (DateTime.TryParseExact(ds, DATE_FORMAT, provider, DateTimeStyles.None, out d))
                    {
                        kp = new KeyValuePair<int, DateTime>(index, d);
                    }
                }
            }
            return (kp);
        }

        /// <summary>
        /// Every field is fixed width after clamping and padding, so the sample values only need to
        /// fit their fields. The resulting length serves as the reference length for recognising
        /// data file names.
        /// </summary>
        public int DataFileLength(bool include_ext)
        {
            DatafileInfo dfi = new DatafileInfo();
            dfi.CameraNumber = 1;
            dfi.Codec = DatafileCodecs.MPEG4;
            dfi.DBRecordID = 1;
            dfi.EndTime = DateTime.Now;
            dfi.FileType = DatafileTypes.Video;
            dfi.FrameSize = "640x480";
            dfi.StartTime = DateTime.Now;
            dfi.TotalFrames = 100;
            string sample_df = CreateDatafilename(dfi);
            if (!include_ext)
            {
                sample_df = Path.GetFileNameWithoutExtension(sample_df);
            }
            int data_file_length = sample_df.Length;
            return (data_file_length);
        }

        public bool IsV2DataFile(string filename)
        {
            int id = -1;
            bool is_v2_data_file = IsV2DataFile(filename, out id);
            return (is_v2_data_file);
        }

        /// <summary>
        /// A file name, with its directory stripped, counts when it is at least as long as the
        /// sample name with extension and its ID field parses. id is -1 otherwise, including for
        /// null or empty input.
        /// </summary>
        public bool IsV2DataFile(string filename, out int id)
        {
            bool is_v2_data_file = false;
            id = -1;
            if (!string.IsNullOrEmpty(filename))
            {
                is_v2_data_file = Path.GetFileName(filename).Length >= DataFileLength(true);
                if (is_v2_data_file)
                {
                    id = ParseID(filename);
                    is_v2_data_file = id != -1;
                }
            }
            return (is_v2_data_file);
        }

        public string FindDataFile(string datapath, int datafile_id)
        {
            string df_filename = string.Empty;
            // The zero-padded ID pins the first ten payload characters and '*' leaves the rest
            // open. If several files share the ID, only the first entry returned is used.
            string search_pattern = new Constants().DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", datafile_id.ToString().PadLeft(10, '0') + "*");
            List<GetFilesInterhop.BasicFileInfo> files = GetFilesInterhop.GetFiles(datapath, search_pattern);
            if (files.Count > 0)
            {
                df_filename = files[0].Name;
            }
            return (df_filename);
        }

        public bool DataFileExists(string datapath, int datafile_id)
        {
            // An empty string is the not-found value from FindDataFile.
            bool exists = FindDataFile(datapath, datafile_id) != string.Empty;
            return (exists);
        }

        public GetFilesInterhop.BasicFileInfo FindDataFileBFI(string datapath, int datafile_id)
        {
            GetFilesInterhop.BasicFileInfo df_filename = null;
            string search_pattern = new Constants().DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", datafile_id.ToString().PadLeft(10, '0') + "*");
            List<GetFilesInterhop.BasicFileInfo> files = GetFilesInterhop.GetFiles(datapath, search_pattern);
            if (files.Count > 0)
            {
                df_filename = files[0];
            }
            return (df_filename);
        }

        public List<GetFilesInterhop.BasicFileInfo> FindDataFileBFI(string datapath)
        {
            // Fifty-eight '?' cover the payload width, and the listing is then narrowed to names
            // of at least 65 characters.
            string file_mask = new Constants().DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", new string('?', 58));
            List<GetFilesInterhop.BasicFileInfo> files = GetFilesInterhop.GetFiles(datapath, file_mask);
            List<GetFilesInterhop.BasicFileInfo> results = files.Where(f => f.Name.Length >= 65).ToList();
            return (results);
        }

        public List<GetFilesInterhop.BasicFileInfo> FindDataFileBFI(string datapath, DatafileTypes datafiletype)
        {
            List<GetFilesInterhop.BasicFileInfo> result_as_list = new List<GetFilesInterhop.BasicFileInfo>();
            string search_pattern = _GetMaskForDatafileType(datafiletype);
            if (!string.IsNullOrEmpty(search_pattern))
            {
                result_as_list = GetFilesInterhop.GetFiles(datapath, search_pattern);
            }
            return (result_as_list);
        }

        /// <summary>
        /// The type digit follows the ID, start, end and camera (10+15+15+3 = 43 characters). It is
        /// followed by codec, resolution and frames (1+8+5 = 14), so the mask pins only that digit.
        /// Types above 9 get an empty mask, which the callers treat as no match.
        /// </summary>
        private string _GetMaskForDatafileType(DatafileTypes datafiletype)
        {
            string file_mask = string.Empty;
            if ((byte)datafiletype >= 0 && (byte)datafiletype <= 9)
            {
                file_mask = new Constants().DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", new string('?', 43) + ((byte)datafiletype).ToString() + new string('?', 14));
            }
            return (file_mask);
        }

        /// <summary>
        /// Pins the first six start-time characters (yyMMdd) after the 10-character ID. The other 9
        /// start-time characters plus end, camera, type, codec, resolution and frames
        /// (9+15+3+1+1+8+5) make up the 42 trailing '?'.
        /// </summary>
        private string _GetMaskForDatafileStartDate(DateTime date)
        {
            string file_mask = string.Empty;
            file_mask = new Constants().DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", new string('?', 10) + date.ToString("yyMMdd") + new string('?', 42));
            return (file_mask);
        }

        /// <summary>
        /// True when any file matching the day mask has exactly the reference name length. A folder
        /// that cannot be listed is treated as having no files.
        /// </summary>
        public bool DateExists(string datapath, DateTime date)
        {
            bool date_exists = false;
            string date_search_pattern = _GetMaskForDatafileStartDate(date);
            IEnumerable<string> file_names = new List<string>();
            try
            {
                file_names = Directory.EnumerateFiles(datapath, date_search_pattern);
            }
            catch (Exception)
            {
            }
            foreach (string filename in file_names)
            {
                if (Path.GetFileName(filename).Length == DataFileLength(true))
                {
                    date_exists = true;
                    break;
                }
            }
            return (date_exists);
        }

        public string[] FindDataFile(string datapath)
        {
            string[] df_filenames_as_array = new string[] { };
            List<GetFilesInterhop.BasicFileInfo> files = FindDataFileBFI(datapath);
            df_filenames_as_array = files.Select(f => f.Name).ToArray();
            return (df_filenames_as_array);
        }

        /// <summary>
        /// A name whose ID field does not parse shows up as a -1 entry.
        /// </summary>
        public List<int> FindDataFileID(string datapath)
        {
            List<int> df_filenames_as_array = new List<int>();
            List<GetFilesInterhop.BasicFileInfo> files = FindDataFileBFI(datapath);
            df_filenames_as_array = files.Select((s, r) => (ParseID(s.Name))).ToList();
            return (df_filenames_as_array);
        }

        public List<KeyValuePair<int, DateTime>> FindDataFileIDStartDate(string datapath)
        {
            List<KeyValuePair<int, DateTime>> df_ids = new List<KeyValuePair<int, DateTime>>();
            List<GetFilesInterhop.BasicFileInfo> files = FindDataFileBFI(datapath);
            df_ids = files.Select((s, r) => (ParseIDStartDate(s.Name))).ToList();
            return (df_ids);
        }

        /// <summary>
        /// IDs for each requested type are appended in the order given, so repeating a type repeats
        /// its IDs.
        /// </summary>
        public List<int> FindDataFileID(string datapath, DatafileTypes[] datafiletype)
        {
            List<int> ids = new List<int>();
            foreach(var type in datafiletype)
            {
                List<GetFilesInterhop.BasicFileInfo> files = FindDataFileBFI(datapath, type);
                List<int> temp = files.Select((s, r) => (ParseID(s.Name))).ToList();
                ids.AddRange(temp);
            }
            return (ids);
        }

        public string[] FindDataFile(string datapath, DatafileTypes datafiletype)
        {
            string[] df_filenames_as_array = new string[] { };
            List<GetFilesInterhop.BasicFileInfo> files = FindDataFileBFI(datapath, datafiletype);
            if (files.Count > 0)
            {
                df_filenames_as_array = files.Select(f => f.Name).ToArray();
            }
            return (df_filenames_as_array);
        }

        /// <summary>
        /// Finds the file by ID, then parses its name and adds the size from the listing. Returns
        /// false when no file has the ID or its name does not fully parse; in the second case dfi
        /// may hold a partly filled result.
        /// </summary>
        public bool FindDataFile(string datapath, int datafile_id, out DatafileInfo dfi)
        {
            dfi = null;
            GetFilesInterhop.BasicFileInfo df = FindDataFileBFI(datapath, datafile_id);
            bool success = df != null;
            if (success)
            {
                success = false;
                if (ParseDataFilename(df.Name, out dfi))
                {
                    dfi.FileSize = df.Size;
                    success = true;
                }
            }
            return (success);
        }

        /// <summary>
        /// Names are parsed in parallel into a ConcurrentBag, so the output order is not tied to
        /// the listing order. Each listed file adds an entry, whether or not its name parsed fully.
        /// </summary>
        public void FindDataFile(string datapath, DatafileTypes[] datafiletype, out DatafileInfo[] dfi)
        {
            ConcurrentBag<DatafileInfo> dfi_bag = new ConcurrentBag<DatafileInfo>();
            foreach(DatafileTypes value in datafiletype)
            {
                List<GetFilesInterhop.BasicFileInfo> files = FindDataFileBFI(datapath, value);
                Parallel.ForEach(files, new Action<GetFilesInterhop.BasicFileInfo>((GetFilesInterhop.BasicFileInfo file) =>
                {
                    DatafileInfo file_dfi;
                    this.ParseDataFilename(file.Name, out file_dfi);
                    file_dfi.FileSize = file.Size;
                    dfi_bag.Add(file_dfi);
                }));
            }
            dfi = dfi_bag.ToArray<DatafileInfo>();
        }

        /// <summary>
        /// The next name FileSystemIO would generate sets the length to look for, taken without
        /// extension. The mask gets two fewer '?' than that length, and each listed name must match
        /// it exactly; e.g. a 20-character legacy name gives an 18-'?' mask.
        /// </summary>
        public bool LegacyDataFileExists(string datapath)
        {
            bool exists = false;
            FileSystemIO fs = new FileSystemIO();
            int legacy_file_length = Path.GetFileNameWithoutExtension(fs.GetNextDataFileName(datapath, null)).Length;
            string file_mask = new string('?', (legacy_file_length - 2));
            string search_pattern = new Constants().DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", file_mask);
            IEnumerable<string> file_names = new List<string>();
            try
            {
                file_names = Directory.EnumerateFiles(datapath, search_pattern);
            }
            catch (Exception)
            {
            }
            foreach (string filename in file_names)
            {
                if (Path.GetFileNameWithoutExtension(filename).Length == legacy_file_length)
                {
                    exists = true;
                    break;
                }
            }
            return (exists);
        }

        public List<GetFilesInterhop.BasicFileInfo> FindLegacyFilesBFI(string datapath)
        {
            List<GetFilesInterhop.BasicFileInfo> legacy_filenames = new List<GetFilesInterhop.BasicFileInfo>();
            // The list itself comes from the same mask without the exact-length check that
            // LegacyDataFileExists applies.
            if (LegacyDataFileExists(datapath))
            {
                FileSystemIO fs = new FileSystemIO();
                int legacy_file_length = Path.GetFileNameWithoutExtension(fs.GetNextDataFileName(datapath, null)).Length;
                string file_mask = new Constants().DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", new string('?', (legacy_file_length - 2)));
                legacy_filenames = GetFilesInterhop.GetFiles(datapath, file_mask);
            }
            return (legacy_filenames);
        }

        public string[] FindLegacyFiles(string datapath)
        {
            string[] df_filenames_as_array = new string[] { };
            List<GetFilesInterhop.BasicFileInfo> files = FindLegacyFilesBFI(datapath);
            if (files.Count > 0)
            {
                df_filenames_as_array = files.Select(n => n.Name).ToArray();
            }
            return (df_filenames_as_array);
        }

        public bool GetFirstPlaceholderDataFile(string datapath, out DatafileInfo datafile_info)
        {
            bool found_datafile = false;
            datafile_info = null;
            found_datafile = GetFirstDataFile(datapath, DatafileTypes.Placeholder, out datafile_info);
            return (found_datafile);
        }

        /// <summary>
        /// Walks the type mask's matches in enumeration order and skips names found in skip,
        /// compared case-insensitively. Returns the first match whose name fully parses and that
        /// the listing still finds, with its size filled in. On false, datafile_info may still hold
        /// the last partly parsed name.
        /// </summary>
        public bool GetFirstDataFile(string datapath, DatafileTypes datafile_type, out DatafileInfo datafile_info, List<string> skip = null)
        {
            bool found_datafile = false;
            datafile_info = null;
            string search_pattern = _GetMaskForDatafileType(datafile_type);
            IEnumerable<string> file_names = new List<string>();
            try
            {
                file_names = Directory.EnumerateFiles(datapath, search_pattern);
            }
            catch (Exception)
            {
            }
            foreach (string filename_full in file_names)
            {
                string filename = Path.GetFileName(filename_full);
                if (skip == null || !skip.Contains(filename, StringComparer.CurrentCultureIgnoreCase))
                {
                    if (ParseDataFilename(filename, out datafile_info))
                    {
                        // The file name is used as its own search pattern to fetch the size. A
                        // file removed since enumeration gives an empty list, and the loop moves
                        // on.
                        List<GetFilesInterhop.BasicFileInfo> file = GetFilesInterhop.GetFiles(datapath, filename);
                        if (file.Count > 0)
                        {
                            datafile_info.FileSize = file[0].Size;
                            found_datafile = true;
                            break;
                        }
                    }
                }
            }
            return (found_datafile);
        }

        /// <summary>
        /// Collects the distinct calendar days on which video files start, parsing only the
        /// day-table fields. success is true whenever the listing is not null, even if no date was
        /// found, and dates keeps no particular order.
        /// </summary>
        public bool GetDistinctDates(string datapath, out List<DateTime> dates)
        {
            bool success = false;
            dates = new List<DateTime>();
            ConcurrentBag<DateTime> dates_bag = new ConcurrentBag<DateTime>();
            List<GetFilesInterhop.BasicFileInfo> files = FindDataFileBFI(datapath, DatafileTypes.Video);
            if (files != null)
            {
                // ConcurrentBag takes the parallel adds; duplicate days are removed after the
                // loop.
                Parallel.ForEach(files, new Action<GetFilesInterhop.BasicFileInfo>((GetFilesInterhop.BasicFileInfo file) =>
                    {
                        DatafileInfo dfi;
                        if (this.ParseDataFilename(file.Name, out dfi, true))
                        {
                            dates_bag.Add(dfi.StartTime.Date);
                        }
                    })
                );
                success = true;
                if (dates_bag.Count > 0)
                {
                    dates = dates_bag.Distinct().ToList();
                }
            }
            return (success);
        }
    }
}
