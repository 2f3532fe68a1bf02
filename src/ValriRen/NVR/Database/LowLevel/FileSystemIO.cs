/*
 * Wraps the file-system work of the database's low-level layer: it sizes and tests fixed-size data
 * files, creates, deletes and copies files and folders, and reads free space through
 * ValriRen.Utilities.Networking. It also generates unique data file and data folder names and
 * finds data folders by a wildcard name plus a required file. Most failures are caught, written to
 * the log inherited from LoggingBase, and reported as false, zero or an empty string rather than
 * thrown. Sizes, name masks and limits come from a Constants instance held per object, while the
 * data file name counter is static and shared by all instances. The nested RedundantSerialize
 * keeps a primary and a backup copy of a serialized object in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRen;
using ValriRen.Utilities;
using ValriRen.Utilities.XML;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;

namespace ValriRen.NVR.Database.LowLevel
{
    public class FileSystemIO : LoggingBase
    {
        /// <summary>
        /// Supplies the data file size, the name masks, the data path prefix and the folder limits
        /// used throughout; each instance makes its own.
        /// </summary>
        private Constants _constants = new Constants();
        public FileSystemIO()
        {

        }
        /// <summary>
        /// Treats a file as an unused placeholder when its length equals the configured data file
        /// size and its first 40 bytes sum to zero; any exception, such as a missing file, is
        /// logged and gives false.
        /// </summary>
        public bool IsDataFilePlaceHolder(string file_name)
        {
            bool retVal = false;
            try
            {
                FileInfo fi = new FileInfo(file_name);
                retVal = fi.Length == _constants.DATABASE.DATA_FILESIZE;
                if(retVal)
                {
                    using(BinaryReader br = new BinaryReader(fi.OpenRead()))
                    {
                        byte[] bytes = new byte[40];
                        // ReadBytes replaces the preallocated array and returns fewer than 40
                        // bytes if the file is shorter than that.
                        bytes=br.ReadBytes(40);
                        // The sum is held in a byte, and in the default unchecked context it wraps
                        // modulo 256, so bytes of 0x80 and 0x80 also give a total of zero.
                        byte total=0x0;
                        for(int i=0;i<bytes.Length;i++)
                        {
                            total += bytes[i];
                        }
                        retVal = total == 0;
                        br.Close();
                    }
                }
            }
            catch(Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error,"IsDataFilePlaceHolder, " + ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Creates the file at the configured data file size, the length IsDataFilePlaceHolder
        /// checks for; a failure is logged here as well as inside CreateEmptyFile.
        /// </summary>
        public bool CreateEmptyDataFile(string file_name)
        {
            bool retVal = this.CreateEmptyFile(file_name,this._constants.DATABASE.DATA_FILESIZE);
            if(!retVal)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "CreateEmptyFile, Failed to create empty datafile.");
            }
            return retVal;
        }
        /// <summary>
        /// FileMode.Create truncates an existing file, then SetLength extends or shortens it to
        /// file_size bytes. Only SystemException is caught, and the finally block closes the stream
        /// again when an exception skipped the first Close.
        /// </summary>
        public bool CreateEmptyFile(string file_name, int file_size)
        {
            bool retVal = false;
            FileStream fs = null;
            try
            {
                fs = File.Open(file_name, FileMode.Create);
                fs.SetLength(file_size);
                fs.Close();
                retVal = true;
            }
            catch (SystemException ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "CreateEmptyFile, " + ex.Message);
                retVal = false;
            }
            finally
            {
                if(fs!=null)
                {
                    fs.Close();
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns the first out value of Networking.GetUNCFreeSpace; its boolean result is not
        /// used, and an exception gives 0.
        /// </summary>
        public long GetFreeSpace(string path)
        {
            long space = 0;
            try
            {
                ValriRen.Utilities.Networking net = new ValriRen.Utilities.Networking();
                long freespace, freespacetouser, space2;
                bool freespaceOK = net.GetUNCFreeSpace(path, out freespace, out freespacetouser, out space2);
                space = freespace;
            }
            catch(Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "GetFreeSpace, " + ex.Message + ", " + path);
            }
            return space;
        }        
        /// <summary>
        /// Returns the second out value, freespacetouser, of the same GetUNCFreeSpace call that
        /// GetFreeSpace uses; an exception gives 0.
        /// </summary>
        public long GetTotalSpace(string path)
        {
            long space = 0;
            try
            {
                ValriRen.Utilities.Networking net = new ValriRen.Utilities.Networking();
                long freespace, freespacetouser, space2;
                bool freespaceOK = net.GetUNCFreeSpace(path, out freespace, out freespacetouser, out space2);
                space = freespacetouser;
            }
            catch (Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "GetTotalSpace, " + ex.Message + ", " + path);
            }
            return space;
        }
        public long CalculateSpaceToUse(string path, int percentage)
        {
            long retVal=0;
            ValriRen.Utilities.Networking net = new ValriRen.Utilities.Networking();
            // A failed free-space query yields 0 here, which the overload below turns into 0 bytes
            // to use.
            long spaceLeft=this.GetFreeSpace(path);
            retVal = this.CalculateSpaceToUse(spaceLeft, percentage);            
            return retVal;
        }
        /// <summary>
        /// Takes percentage as a share of the free bytes and floors it. Zero or negative free space
        /// gives 0, and a negative percentage is clamped to 0.
        /// </summary>
        public long CalculateSpaceToUse(long available_free_space, int percentage)
        {
            long retVal = 0;          
            if(available_free_space>0)
            {                
                // The product is computed in float, about seven significant digits, before
                // Math.Floor; for 1,000,000 bytes and 25 the factor is 0.25f and the result
                // 250,000.
                retVal=(long)Math.Floor(available_free_space * ((float)(percentage/100f)));
                if(retVal<0)
                {
                    retVal = 0;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Returns how many data files of datafile_size fit in space_to_use, or 0 when either value
        /// is zero or negative.
        /// </summary>
        public int CalculateTotalDatafiles(long space_to_use, int datafile_size)
        {
            int retVal = 0;
            if(space_to_use>0 && datafile_size>0)
            {
                // Convert.ToInt32 rounds to the nearest integer with halves to even rather than
                // truncating: 1,050 over 100 is 10.5 and gives 10, 1,150 over 100 is 11.5 and
                // gives 12, and 1,060 over 100 gives 11, one more file than fully fits.
                retVal = Convert.ToInt32(((float)space_to_use/(float)datafile_size));
            }
            return retVal;
        }
        /// <summary>
        /// Deletes the folder and everything under it; a folder that does not exist counts as
        /// success, and only a logged exception gives false.
        /// </summary>
        public bool DeleteFolder(string path)
        {
            bool retVal = false;
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path,true);
                    retVal = true;
                }
                else
                {
                    retVal = true; // if not exists then its ok
                }
            }
            catch(Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "DeleteDataPath, " + ex.Message+ ", " + path);
            }

            return retVal;
        }
        /// <summary>
        /// Shared by every instance and every call without locking; GetNextDataFileName advances it
        /// so it cycles through 11 to 99 and then 10, always two digits.
        /// </summary>
        private static int _file_increment = 10;
        /// <summary>
        /// Without dfi, puts into the mask's "*" the current UTC file time, a three-digit attempt
        /// number and the two-digit counter, for example the ticks followed by 007 and 42, and
        /// probes for a name not present in datapath. With dfi, the name comes from
        /// V2DataFileFormat after a fresh record id is written into dfi, so the caller's object is
        /// changed.
        /// </summary>
        public string GetNextDataFileName(string datapath, IndexIO.DatafileInfo dfi = null)
        {
            string retVal = string.Empty;
            if(dfi==null)
            {
                _file_increment++;
                if(_file_increment>99)
                {
                    _file_increment = 10;
                }
                // DateTime.Now is read again on each try, so the time part can change between
                // attempts; if all 1000 candidates exist, the loop ends and the i = 999 candidate
                // is returned as it stands.
                for(int i=0;i<1000;i++)
                {
                    retVal = this._constants.DATABASE.FILENAMES.DATAFILENAMEMASK.Replace("*", DateTime.Now.ToFileTimeUtc().ToString() + i.ToString().PadLeft(3, '0') + _file_increment.ToString());
                    if(!File.Exists(Path.Combine(datapath, retVal)))
                    {
                        break;
                    }
                }
            }
            else
            {
                V2DataFileFormat v2f = new V2DataFileFormat();


                int dbrecordid = 0;
                // dbrecordid is whatever GetNextRecordID leaves in its out parameter for this
                // datapath.
                RecordIDCache.GetNextRecordID(datapath, out dbrecordid);
                dfi.DBRecordID = dbrecordid;
                retVal = v2f.CreateDatafilename(dfi);
            }

            return retVal;
        }
        /// <summary>
        /// A missing file counts as success; only an exception from File.Delete, which is logged,
        /// gives false.
        /// </summary>
        public bool DeleteFile(string filename)
        {
            bool retVal = false;
            try
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                    retVal = true;
                }
                else
                {
                    retVal=true;
                }
            }
            catch(Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error,"DeleteFile" + ex.Message +", " + filename);
            }

            return retVal;
        }

        /// <summary>
        /// Returns false and logs when the source is missing or the copy throws; with overwrite
        /// false an existing destination makes File.Copy throw, which also ends in false.
        /// </summary>
        public bool CopyFile(string source, string destination, bool overwrite)
        {
            bool retVal = false;
            try
            {
                if (File.Exists(source))
                {
                    File.Copy(source, destination, overwrite);
                    retVal = true;
                }
                else
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Error, "CopyFile failed, source not found, " + source);
                }
            }
            catch(Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error,"CopyFile failed , Error : " + ex.Message);
                this._WriteToLog(LoggingBase.LogActivityType.Error, "Source : " + source);
                this._WriteToLog(LoggingBase.LogActivityType.Error, "Destination : " + destination);
            }
            return retVal;
        }
        /// <summary>
        /// Copies and deletes a file if there is an error.
        /// </summary>
        /// <param name="source_fullpath"></param>
        /// <param name="destination_fullpath"></param>
        /// <returns>0=ok,1=source error,2=destination error</returns>
        public int CopyWithSourceError(string source_fullpath, string destination_fullpath,bool overwrite,out string error_message)
        {
            // Return code 1 means the source could not be opened or read, 2 that the destination
            // could not be created, sized or written; error_message holds the text of the last
            // exception recorded.
            int retVal = 0;
            int buffsize = (1024 * 1024);
            error_message = string.Empty;
            FileStream inputStream = null, outputStream = null;
            // Create replaces an existing destination; CreateNew makes the open fail with code 2
            // when the destination already exists.
            FileMode fm = FileMode.Create;
            if (!overwrite)
            {
                fm = FileMode.CreateNew;
            }
            // The destination is opened before the source, so when both fail the source error runs
            // second and leaves code 1 with the source's message.
            try
            {
                outputStream = new FileStream(destination_fullpath, fm, FileAccess.Write, FileShare.Write);
            }
            catch (Exception ex)
            {
                retVal = 2;
                error_message = ex.Message;
            }
            try
            {
                inputStream = new FileStream(source_fullpath, FileMode.Open, FileAccess.Read);
            }
            catch(Exception ex)
            {
                retVal = 1;
                error_message = ex.Message;
            }            
            if (retVal == 0)
            {
                // Reserves the full source length in the destination before copying, so a failure
                // to grow the file is reported as code 2 before any data is read.
                try
                {
                    outputStream.SetLength(inputStream.Length);
                }
                catch(Exception ex)
                {
                    retVal = 2;
                    error_message = ex.Message;
                }
            }
            if(retVal==0)
            {
                int read = -1;
                // Copies in 1 MiB blocks until Read returns 0 or either side fails; read starts at
                // -1 so a failed first read also ends the loop.
                byte[] buffer = new byte[buffsize];
                do
                {
                    try
                    {
                        read = inputStream.Read(buffer, 0, buffsize);
                    }
                    catch(Exception ex)
                    {
                        retVal = 1;
                        error_message = ex.Message;
                    }
                    if (read > 0 && retVal==0)
                    {
                        try
                        {
                            outputStream.Write(buffer, 0, read);
                        }
                        catch(Exception ex)
                        {
                            retVal = 2;
                            error_message = ex.Message;
                        }
                    }
                } while (read > 0 && retVal==0);
            }
            // Both streams are closed before the delete so the destination is no longer held open.
            // The destination is removed only when this call opened it; when opening failed, as
            // with CreateNew on an existing file, the file on disk is left alone. With overwrite
            // true, a later source error deletes the destination even if it existed before.
            // Cleanup exceptions are swallowed and do not change the code.
            try
            {
                if (outputStream != null)
                {
                    outputStream.Close();
                }
                if (inputStream != null)
                {
                    inputStream.Close();
                }
                if(retVal!=0 && outputStream != null)
                {
                    File.Delete(destination_fullpath);
                }
            }
            catch(Exception)
            {
                
            }
            return retVal;
        }
        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and succeeds when the
        /// folder already exists, so true means the folder is there; false comes only after a
        /// logged exception.
        /// </summary>
        public bool CreateFolder(string path)
        {
            bool retVal = false;
            try
            {
                Directory.CreateDirectory(path);
                retVal = true;
            }
            catch(Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error,"Error creating folder, " + path + " , " + ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Creates and returns the first candidate folder under path that does not exist yet,
        /// trying counts 0 up to MAXIMUMDATAFOLDERCOUNT - 1, each with a fresh timestamp. Returns
        /// an empty string, logged, when path is missing, every candidate exists, or an exception
        /// is thrown.
        /// </summary>
        public string GetNextDataPathName(string path)
        {
            string retVal = string.Empty;            
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                if(di.Exists)
                {
                    // Replaces a relative path with its full form, so the returned folder path is
                    // absolute.
                    path = di.FullName;
                    for (int i = 0; i < this._constants.DATABASE.MAXIMUMDATAFOLDERCOUNT; i++)
                    {
                        string suggested_path = Path.Combine(path,this._CreateDataFolderName(i));
                        if(!Directory.Exists(suggested_path))
                        {
                            Directory.CreateDirectory(suggested_path);
                            retVal = suggested_path;
                            break;
                        }
                    }
                    if(string.IsNullOrEmpty(retVal))
                    {
                        this._WriteToLog(LoggingBase.LogActivityType.Error, "GetNextDataPathName, Error, Surpassed maximum data path count for this path.");
                    }
                }
                else
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Error,"GetNextDataPathName, Path not found");
                }
            }
            catch(Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "GetNextDataPathName, " + ex.Message);
            }
            return retVal;
        }
        /// <summary>
        /// Builds a 17-digit local timestamp that uses the 12-hour hh field, appends count,
        /// left-pads to DATAFILENAMEPADDINGCOUNT with zeros and puts the result in place of the "*"
        /// in DATAFOLDERMASK. Counts 0 to 9 give 18 digits; from 10 on the string is a digit longer
        /// unless the padding width exceeds it, which matters to the length test in
        /// ValidateDatapathName.
        /// </summary>
        private string _CreateDataFolderName(int count)
        {
            string datestring = DateTime.Now.ToString("yyyyMMddhhmmssfff")+count.ToString();
            return this._constants.DATABASE.FILENAMES.DATAFOLDERMASK.Replace("*", datestring.PadLeft(this._constants.DATABASE.FILENAMES.DATAFILENAMEPADDINGCOUNT, '0'));
        }
        /// <summary>
        /// Returns full paths of path and any folder below it whose name is the data path prefix
        /// followed by anything and which holds the data path system file.
        /// </summary>
        public List<string> FindDataPaths(string path)
        {
            List<string> result = this._GetFolders(path, this._constants.DATABASE.FILENAMES.DATAPATH_FOLDER_PREFIX + "*", new string[] { this._constants.DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME },false);
            return result;
        }
        /// <summary>
        /// Same test as FindDataPaths, but only on the direct subfolders of path; path itself is
        /// not tested.
        /// </summary>
        public List<string> FindDataPathsInRootOnly(string path)
        {
            List<string> result = this._GetFoldersFromRootOnly(path, this._constants.DATABASE.FILENAMES.DATAPATH_FOLDER_PREFIX + "*", new string[] { this._constants.DATABASE.FILENAMES.DATAPATH_SYSTEM_FILENAME }, false);
            return result;
        }
        private List<string> _GetFoldersFromRootOnly(string path, string search_pattern, string[] must_contain_file, bool return_name_only)
        {
            List<string> retVal = new List<string>();
            // Listing the root is outside the try, so a missing or unreadable path throws to the
            // caller instead of giving an empty list; errors on single subfolders are logged and
            // skipped.
            string[] paths = Directory.GetDirectories(path);
            foreach (string p in paths)
            {
                try
                {
                    DirectoryInfo di = new DirectoryInfo(p);
                    if (this._StrictMatchPattern(search_pattern, di.Name))
                    {
                        // A folder qualifies only when every file in must_contain_file exists in
                        // it; an empty array lets every name match qualify.
                        int must_contain_count = 0;
                        for (int i = 0; i < must_contain_file.Length; i++)
                        {
                            if (File.Exists(Path.Combine(di.FullName, must_contain_file[i])))
                            {
                                must_contain_count++;
                            }
                        }
                        if (must_contain_count == must_contain_file.Length)
                        {
                            if (return_name_only)
                            {
                                retVal.Add(di.Name);
                            }
                            else
                            {
                                retVal.Add(di.FullName);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Error,"_GetFoldersFromRootOnly[FindDataPaths], " + ex.Message);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Walks the tree depth-first with an explicit stack, testing the start folder as well as
        /// every descendant; a matching folder is still descended into, so nested data folders are
        /// found too. Results come in stack order, unsorted, and a missing path gives an empty
        /// list.
        /// </summary>
        private List<string> _GetFolders(string path, string search_pattern, string[] must_contain_file, bool return_name_only)
        {
            List<string> retVal = new List<string>();
            Stack<string> pathstack = new Stack<string>(20);
            if (Directory.Exists(path))
            {
                pathstack.Push(path);
                while (pathstack.Count > 0)
                {
                    string currentpath = pathstack.Pop();
                    string[] paths;
                    try
                    {
                        // Listing comes first, so a folder that cannot be listed is logged and
                        // skipped together with its whole subtree, even if its own name would
                        // match.
                        paths = Directory.GetDirectories(currentpath);
                        DirectoryInfo di = new DirectoryInfo(currentpath);
                        if (this._StrictMatchPattern(search_pattern, di.Name))
                        {
                            int must_contain_count = 0;
                            for(int i=0;i<must_contain_file.Length;i++)
                            {
                                if (File.Exists(Path.Combine(di.FullName, must_contain_file[i])))
                                {
                                    must_contain_count++;
                                }
                            }
                            if(must_contain_count==must_contain_file.Length)
                            {
                                if (return_name_only)
                                {
                                    retVal.Add(di.Name);
                                }
                                else
                                {
                                    retVal.Add(di.FullName);
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        this._WriteToLog(LoggingBase.LogActivityType.Error, "_GetFolders[FindDataPaths], " + ex.Message);
                        continue;
                    }

                    foreach (string s in paths)
                    {
                        pathstack.Push(s);
                    }
                }
            }
            return retVal;
        }

        #region Pattern Matching
        /// <summary>
        /// Case-insensitive wildcard test of name against expression, run as a set of states
        /// stepped one name character at a time. A null or empty name or expression gives false,
        /// and "*" or "*.*" gives true at once. Besides '*' for any run and '?' for one character,
        /// '&lt;', '&gt;' and '"' have rules tied to '.' in the name; every other character must
        /// match itself.
        /// </summary>
        private bool _StrictMatchPattern(string expression, string name)
        {            
            int currentState;
            char nameChar = '\0';
            char exprChar = '\0';
            int[] previousMatches = new int[16];
            int[] currentMatches = new int[16];
            bool nameFinished = false;
            if ((((name == null) || (name.Length == 0)) || (expression == null)) || (expression.Length == 0))
            {
                return false;
            }
            if (expression.Equals("*") || expression.Equals("*.*"))
            {
                return true;
            }
            // Both sides are upper-cased with the invariant culture, so "ab*" matches "AB12".
            name = name.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            expression = expression.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            // An expression of '*' plus a literal tail is first tried as a suffix compare, e.g.
            // "*.DAT" against "X.DAT"; if that compare fails, the general matcher below still
            // runs, so a tail with '?' or other wildcards is handled there.
            if ((expression[0] == '*') && (expression.IndexOf('*', 1) == -1))
            {
                int suffixLength = expression.Length - 1;
                if ((name.Length >= suffixLength) && (string.Compare(expression, 1, name, name.Length - suffixLength, suffixLength, System.StringComparison.OrdinalIgnoreCase) == 0))
                {
                    return true;
                }
            }
            // A state is twice an offset in expression, with odd values meaning just past a
            // wildcard; maxState, twice the length, means the whole expression is used up.
            // Matching starts in state 0.
            previousMatches[0] = 0;
            int matchesCount = 1;
            int nameOffset = 0;
            int maxState = expression.Length * 2;
            while (!nameFinished)
            {
                // After the last character one more round runs with nameFinished set, letting a
                // trailing '*' reach maxState without consuming input; it is skipped when the
                // highest state already equals maxState.
                if (nameOffset < name.Length)
                {
                    nameChar = name[nameOffset];
                    nameOffset++;
                }
                else
                {
                    nameFinished = true;
                    if (previousMatches[matchesCount - 1] == maxState)
                    {
                        break;
                    }
                }
                int srcCount = 0;
                int destCount = 0;
                int previousDestCount = 0;
                while (srcCount < matchesCount)
                {
                    // (s + 1) / 2 turns a state back into an expression offset, so state 5 resumes
                    // at offset 3, just past a '*' at offset 2.
                    int exprOffset = (previousMatches[srcCount++] + 1) / 2;
                    int step = 0;
                    while (exprOffset != expression.Length)
                    {
                        exprOffset += step;
                        currentState = exprOffset * 2;
                        if (exprOffset == expression.Length)
                        {
                            currentMatches[destCount++] = maxState;
                            break;
                        }
                        exprChar = expression[exprOffset];
                        step = 1;
                        // Each step adds at most two states after this check, so both arrays are
                        // doubled once 14 of the slots are used, and they grow together so the
                        // swap below keeps them the same size.
                        if (destCount >= 14)
                        {
                            int newSize = currentMatches.Length * 2;
                            int[] grown = new int[newSize];
                            Array.Copy(currentMatches, grown, currentMatches.Length);
                            currentMatches = grown;
                            grown = new int[newSize];
                            Array.Copy(previousMatches, grown, previousMatches.Length);
                            previousMatches = grown;
                        }
                        // A '*' both stays on itself (state 2k) to take more characters and moves
                        // past itself (2k + 1), and the loop continues so the next expression
                        // character is tried on the same name character. Example: "AB*" against
                        // "AB1" reaches states 4, 5 and 6 on the '1', and 6 is maxState.
                        if (exprChar == '*')
                        {
                            currentMatches[destCount++] = currentState;
                            currentMatches[destCount++] = currentState + 1;
                            continue;
                        }
                        // '>' keeps both the stay and move-past states at any character other than
                        // '.', at a '.' with another '.' later in the name, and at the end; at the
                        // last '.' in the name it only moves past, without consuming that '.'.
                        if (exprChar == '>')
                        {
                            bool dotFollows = false;
                            if (!nameFinished && (nameChar == '.'))
                            {
                                for (int j = nameOffset; j < name.Length; j++)
                                {
                                    if (name[j] == '.')
                                    {
                                        dotFollows = true;
                                        break;
                                    }
                                }
                            }
                            if (nameFinished || (nameChar != '.') || dotFollows)
                            {
                                currentMatches[destCount++] = currentState;
                                currentMatches[destCount++] = currentState + 1;
                            }
                            else
                            {
                                currentMatches[destCount++] = currentState + 1;
                            }
                            continue;
                        }
                        // From here currentState is the state after consuming this expression
                        // character.
                        currentState += step * 2;
                        // '<' consumes one character other than '.'; at a '.' or at the end it is
                        // skipped and the next expression character is tried.
                        if (exprChar == '<')
                        {
                            if (!nameFinished && (nameChar != '.'))
                            {
                                currentMatches[destCount++] = currentState;
                                break;
                            }
                            continue;
                        }
                        // '"' is skipped at the end of the name and consumes a '.'; at any other
                        // character it falls through to the literal comparison below.
                        if (exprChar == '"')
                        {
                            if (nameFinished)
                            {
                                continue;
                            }
                            if (nameChar == '.')
                            {
                                currentMatches[destCount++] = currentState;
                                break;
                            }
                        }
                        // A literal or '?' can only consume a real character, so on the final
                        // round they add nothing.
                        if (!nameFinished)
                        {
                            if ((exprChar == '?') || (exprChar == nameChar))
                            {
                                currentMatches[destCount++] = currentState;
                            }
                        }
                        break;
                    }
                    // Advances srcCount past the remaining source states that are lower than the
                    // states just added.
                    if ((srcCount < matchesCount) && (previousDestCount < destCount))
                    {
                        while (previousDestCount < destCount)
                        {
                            while ((srcCount < previousMatches.Length) && (previousMatches[srcCount] < currentMatches[previousDestCount]))
                            {
                                srcCount++;
                            }
                            previousDestCount++;
                        }
                    }
                }
                // No surviving state means no way to continue, so the match fails early; for "AB*"
                // against "XAB" this happens on the first character.
                if (destCount == 0)
                {
                    return false;
                }
                // The arrays swap roles instead of being reallocated.
                int[] swap = previousMatches;
                previousMatches = currentMatches;
                currentMatches = swap;
                matchesCount = destCount;
            }
            // The name matches only when the last state recorded is maxState.
            currentState = previousMatches[matchesCount - 1];
            return (currentState == maxState);
        }        
        #endregion
        /// <summary>
        /// Lists only the file names, without folder, of files directly in datapath that match
        /// DATAFILENAMEMASK. A null or empty datapath, a missing folder or a listing exception each
        /// log an error and give an empty list.
        /// </summary>
        public List<string> GetPhysicalDataFileList(string datapath)
        {
            this._WriteToLog(LoggingBase.LogActivityType.Information, "GetPhysicalDataFileList Starting.");
            List<string> retVal = new List<string>();
            if(!string.IsNullOrEmpty(datapath))
            {
                if(Directory.Exists(datapath))
                {
                    string[] files = new string[0];
                    try
                    {
                        files = Directory.GetFiles(datapath, this._constants.DATABASE.FILENAMES.DATAFILENAMEMASK);
                    }
                    catch(Exception ex)
                    {
                        files = new string[0] { };
                        this._WriteToLog(LoggingBase.LogActivityType.Error,"GetPhysicalDataFileList",ex.Message);
                        if(ex.InnerException!=null && !string.IsNullOrEmpty(ex.InnerException.Message))
                        {
                            this._WriteToLog(LoggingBase.LogActivityType.Error,"GetPhysicalDataFileList",ex.InnerException.Message);
                        }
                    }
                    foreach(string f in files)
                    {
                        retVal.Add(Path.GetFileName(f));
                    }
                }
                else
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Error,"GetPhysicalDataFileList,Datapath Not Found, " + datapath);
                }
            }
            else
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error,"GetPhysicalDataFileList, Required parameter Missing. no Datapath name.");                
            }
            return retVal;
        }
        /// <summary>
        /// Returns the bare index file name, not a full path, when that file exists in datapath;
        /// otherwise an empty string.
        /// </summary>
        public string GetDataPathIndexFileName(string datapath)
        {
            string retVal = string.Empty;
            if (System.IO.File.Exists(System.IO.Path.Combine(datapath, this._constants.DATABASE.FILENAMES.DATAFILE_INDEX_FILENAME)))
            {
                retVal = this._constants.DATABASE.FILENAMES.DATAFILE_INDEX_FILENAME;
            }
            return retVal;
        }
        /// <summary>
        /// A folder counts as a data path when it exists, its name starts with the data path prefix
        /// ignoring case in the current culture, and its name is exactly as long as one built now
        /// by _CreateDataFolderName(0); only the length is compared, not the digits.
        /// </summary>
        public bool ValidateDatapathName(string datapath)
        {
            bool retVal = false;
            if (System.IO.Directory.Exists(datapath))
            {
                string str_foldername = (new System.IO.DirectoryInfo(datapath)).Name;
                if (!string.IsNullOrEmpty(str_foldername))
                {
                    if (str_foldername.StartsWith(this._constants.DATABASE.FILENAMES.DATAPATH_FOLDER_PREFIX,System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        retVal = _CreateDataFolderName(0).Length == str_foldername.Length;
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Any exception, including a missing file, gives 0, so 0 does not tell an empty file from
        /// a missing one.
        /// </summary>
        public long GetFileSize(string filename)
        {
            long retVal = 0;
            try
            {
                FileInfo fi = new FileInfo(filename);
                retVal = fi.Length;
            }
            catch(Exception)
            {

            }
            return retVal;
        }


        /// <summary>
        /// Keeps a primary file and a backup file holding the same serialized object, using the
        /// binary serializer from ValriRen.Utilities.XML.Binary and FileSystemIO for folders and
        /// copies.
        /// </summary>
        public class RedundantSerialize
        {
            /// <summary>
            /// Returns true only when the primary write succeeds, and false when the primary's
            /// folder cannot be created; the backup folder's creation result is not checked.
            /// </summary>
            public static bool SaveData(string filename, string backup_filename, object serializable_object)
            {
                bool retVal = false;
                string path = Path.GetDirectoryName(filename);
                string backuppath = Path.GetDirectoryName(backup_filename);
                FileSystemIO fsio = new FileSystemIO();
                if (fsio.CreateFolder(path))
                {
                    if (backuppath != path)
                    {
                        fsio.CreateFolder(backuppath);
                    }

                    ValriRen.Utilities.XML.Binary.Serialize ser = new ValriRen.Utilities.XML.Binary.Serialize();
                    // Before overwriting, the current primary is copied to the backup so the
                    // previous version survives a failed write; on the first save there is no
                    // primary yet and CopyFile just logs and returns false.
                    fsio.CopyFile(filename, backup_filename, true);
                    retVal = ser.ToDisk(filename, serializable_object,true);
                    if (retVal)
                    {
                        // After a good write the new primary is copied over, so both files end up
                        // the same.
                        fsio.CopyFile(filename, backup_filename, true);
                    }
                }
                return retVal;
            }
            /// <summary>
            /// Reads the primary and falls back to the backup only when the primary is missing or
            /// deserializes to null. If the primary yields an object of another type, the backup is
            /// not tried and deserialized_object stays default. An object read from the backup is
            /// copied back over the primary, whatever its type. The result is whether
            /// deserialized_object is non-null.
            /// </summary>
            public static bool LoadData<T>(string filename, string backup_filename, out T deserialized_object)
            {
                deserialized_object = default(T);
                object oMasterIndex = null;
                if (File.Exists(filename))
                {
                    ValriRen.Utilities.XML.Binary.Serialize ser = new ValriRen.Utilities.XML.Binary.Serialize();
                    oMasterIndex = ser.FromDisk(filename);
                    if (oMasterIndex != null)
                    {
                        // The exact runtime type must equal T; a derived type is not accepted.
                        if (oMasterIndex.GetType() == typeof(T))
                        {
                            deserialized_object = (T)oMasterIndex;
                        }
                    }
                }
                if (oMasterIndex == null)
                {
                    if (File.Exists(backup_filename))
                    {
                        ValriRen.Utilities.XML.Binary.Serialize ser = new ValriRen.Utilities.XML.Binary.Serialize();
                        oMasterIndex = ser.FromDisk(backup_filename);
                        if (oMasterIndex != null)
                        {
                            if (oMasterIndex.GetType() == typeof(T))
                            {
                                deserialized_object = (T)oMasterIndex;
                            }
                            if (oMasterIndex != null)
                            {
                                FileSystemIO fileSystem = new FileSystemIO();
                                fileSystem.CopyFile(backup_filename, filename, true);
                            }
                        }
                    }
                }

                return deserialized_object != null;
            }
        }
    }
}
