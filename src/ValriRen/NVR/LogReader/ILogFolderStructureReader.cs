using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ValriRen.NVR.LogReader
{
    /// <summary>
    /// Members run from coarsest (Year = 0) to finest (Milliseconds = 6), with Unknown = 7.
    /// default(DatePart) is therefore Year, not Unknown, so an unset field silently means Year.
    /// </summary>
    public enum DatePart
    {
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Seconds,
        Milliseconds,

        Unknown,
    }

    /// <summary>
    /// The two ReadParseLogFile overloads differ only in parameter type, both reference types. A bare null
    /// argument is therefore ambiguous between string and List&lt;FileItem&gt; and must be cast to
    /// choose one.
    /// </summary>
    public interface ILogFolderStructureReader
    {
        /// <summary>
        /// Reads the Debug folder structure, constructs a list of type FolderInfo.  FolderInfo contains
        /// all the log and rotation files in the folder structure that can be read.  This structure 
        /// is created once, because the collection of log and rotation files could exist in the 
        /// collection several hundred thousand times.  Process them separtely, as they come in as
        /// requested.
        /// </summary>
        List<FolderInfo> GetDebugLogFolderInfo();

        /// <summary>
        /// Reads the Application folder structure, constructs a list of type FolderInfo.  FolderInfo contains
        /// all the log and rotation files in the folder structure that can be read.  This structure 
        /// is created once, because the collection of log and rotation files could exist in the 
        /// collection several hundred thousand times.  Process them separtely, as they come in as
        /// requested.
        /// </summary>
        List<FolderInfo> GetApplicationLogFolderInfo();

        /// <summary>
        /// Reads the full log file that is about to be read into the list.  These files are only
        /// read when the Log Viewer is opened either directly from the menu, or if it is 
        /// auto open at the time the log file is about to message.  Open the log file in read only
        /// exclusive mode.  This causes a 'Cannot access file' exception to be thrown if the log file
        /// is still in use.  The log file will be 'in use', in reality the task that is writting to 
        /// the file has loste processor time, jumped the processor to another process, and cannot
        /// do anything writing to the file at this point.  So the message in the Trace Log about not
        /// being able to access the file may be Warning: 0 : Can't read access file C:\ValriRenNVR\Log\Application\Log_20210622-19.30.16.200.txt
        /// If that happens, the file must be processed at a later time.  Wait about 150 milliseconds 
        /// before trying again.  If this happens more than one time, stop for this tap, and pick it
        /// up at the next tap.  
        /// </summary>
        List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename);

        /// <summary>
        /// Passed in List<FileItems> are all the files that have a DateTime Range that are of interest 
        /// to the LogReader.  This function cycles thru the list of FileItem and builds a single list
        /// of parsed log entries that fit inside the time range specified in the File Items.
        /// </summary>
        List<LoggingBase.LogActivity> ReadParseLogFile(List<FileItem> file_items);
    }
}
